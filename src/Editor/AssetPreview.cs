/*
 * Previews an asset source and, on SendAsset, turns it into an AssetItem on a case, plus one text
 * item per bubble field of the source, each linked to the asset. The new asset then becomes the
 * current selection.
 */
using PELVOTIX.Navigation;
using PELVOTIX.Serialization;
using PELVOTIX.Utilities;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Editor
{
    public class AssetPreview : MonoBehaviour
    {
        private AssetData asset;
        /// <summary>
        /// Null when the id is missing from the dictionary, and cleared once its bubble texts have
        /// been sent.
        /// </summary>
        private AssetSourceData source;

        [SerializeField]
        private Image icon;

        private void Awake()
        {
            asset = new AssetData();
        }

        public void SetContent(Guid id, Texture2D tex)
        {
            // Each call starts from a fresh AssetData, so nothing from an earlier asset carries
            // over.
            asset = new AssetData();
            asset.sourceId = id;
            AssetManager.instance.localAssetsDictionary.TryGetValue(id, out source);
            icon.rectTransform.rect.Set(0, 0, tex.width, tex.height);
            icon.sprite = source.Sprite; ;
            icon.preserveAspect = true;
        }

        public void SendAsset(CaseContent receiver)
        {


            Vector3 previewPosition = this.transform.position;

            #region Case2023

            TransformData transformData = new TransformData(this.transform);

            AssetItem assetItem = ItemWrapperFactory.GetAssetItem();

            asset.transform = transformData;

            assetItem.SetContent(asset);

            receiver.receiveAsset(assetItem);
            // Placed at the preview's world position before SetParent, which keeps that position;
            // the scale is then reset to one.
            assetItem.transform.position = previewPosition;
            assetItem.transform.SetParent(receiver.GetContentParent());
            assetItem.transform.localScale = Vector3.one;
            assetItem.gameObject.SetActive(true);

            // The previous item is deselected before the new asset becomes current.
            CaseSelector.Instance.CurrentItem?.Select(false);
            CaseSelector.Instance.CurrentItem = assetItem;
            assetItem.Select(true);

            if (source != null)
            {
                if (source.bubbleData != null)
                {
                    if (source.bubbleData.fields != null)
                    {
                        foreach (TextArea textItem in source.bubbleData.fields)
                        {
                            TextItem ti = ItemWrapperFactory.GetTextItem();
                            TextData td = new TextData(TextItem.Preset);
                            td.area = new TextArea(textItem);
                            ti.SetContent(td);
                            receiver.receiveText(ti);
                            ti.FitTextToArea(assetItem);
                            ti.transform.SetParent(receiver.GetContentParent());
                            ti.transform.localScale = Vector3.one;
                            ti.gameObject.SetActive(true);

                            // Linking lets each text follow the asset's transform changes and be
                            // included when the asset is copied.
                            assetItem.AddLinkedItem(ti);
                        }

                        // Cleared so a later SendAsset from this preview adds the asset without
                        // repeating its texts.
                        source = null;
                    }
                }
            }
            #endregion

            ActionStack.Push(null, null, true);
        }
    }
}
