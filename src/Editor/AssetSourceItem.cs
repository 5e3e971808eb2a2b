/*
 * Makes an asset list entry draggable and reports its selection, dragging and deletion through
 * static events. A left-button drag in edition mode shows a preview object, moves it with the
 * pointer, and on release hands the asset to the CaseContent that GetAssetReceiver finds under the
 * pointer, then hides the preview. Edit opens the asset editor in a full-screen modal whose close
 * callback ends the edition. Delete unselects the item, notifies listeners and then removes the
 * local asset.
 */
namespace PELVOTIX.Editor
{
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.EventSystems;
    using UnityEngine.Events;
    using TMPro;


    using PELVOTIX.Utilities;
    using PELVOTIX.Mobile.Edition;
    using PELVOTIX.Editor.Disposition;
    using PELVOTIX.Navigation;
    using PELVOTIX.Serialization;

    public class AssetSourceItem : AssetListItem, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        #region Events

        /// <summary>
        /// These are static, so one listener registered here receives events from every
        /// AssetSourceItem, with the item passed as the argument.
        /// </summary>
        public static AssetSourceDelegate OnAssetSelected;
        public static AssetSourceDelegate OnAssetUnSelected;
        public static AssetSourceDelegate OnAssetDragged;
        public static AssetSourceDelegate OnAssetDeleted;

        public delegate void AssetSourceDelegate(AssetSourceItem asset);

        #endregion

        #region IDragHandler methodes

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Focus is dropped before the button check, so even a right-button or middle-button
            // drag clears the case selection.
            CaseSelector.Instance.LooseFocus(true);
            if (eventData.button != PointerEventData.InputButton.Left)
                return;

            if (editionMode)
            {
                // The preview is created on the first drag and reused by later drags of this item;
                // OnDrag and OnEndDrag use it without creating it.
                if (preview == null)
                {
                    preview = GameObject.Instantiate(assetPreviewPrefab).GetComponent<AssetPreview>();
                }

                preview.gameObject.SetActive(true);

                preview.transform.SetParent(ModalManager.instance.transform);
                preview.SetContent(this.sourceId, this.assetImage.sprite.texture);
                preview.transform.position = eventData.position;

                OnAssetDragged?.Invoke(this);

                // On mobile the bar also switches to its dragging state.
                if (GameManager.IsMobileVersion)
                {
                   Bar.Instance.SetState(Bar.BarState.DRAGGING);           
                }
                    
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;

            if (editionMode)
            {
                preview.transform.position = eventData.position;
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;

            if (editionMode)
            {
                // A null receiver means the drop landed on no case; the preview is hidden either
                // way.
                CaseContent content = GetAssetReceiver(eventData);
                if (content != null)
                {
                    preview.SendAsset(content);
                }

                preview.gameObject.SetActive(false);
            }
        }

        #endregion

        // AssetSourceItem
        // --- unity and list callbacks

        public override void Select()
        {
            base.Select();

            OnAssetSelected?.Invoke(this);
        }

        public override void UnSelect()
        {
            base.UnSelect();

            OnAssetUnSelected?.Invoke(this);
        }

        // --- edition methodes
        public void Edit()
        {
            assetEditor.gameObject.SetActive(true);

            // The editor is initialised only when the source id is among the local assets, but it
            // is shown and the modal is opened in both cases.
            if (AssetManager.instance.localAssetsDictionary.TryGetValue(sourceId, out AssetSourceData data))
            {
                assetEditor.Initialise(sourceId);
            }
            else
            {
                Debug.Log("asset not founded");
            }

            ModalManager.SlideFullScreenModal(assetEditor.gameObject, () =>
            {
                assetEditor.QuitAssetEdition();
                assetEditor.gameObject.SetActive(false);
            });
        }

        public void Delete()
        {
            // Unselecting first raises OnAssetUnSelected before OnAssetDeleted, so listeners see
            // the item unselected before it is reported deleted and removed from the manager.
            UnSelect();
            OnAssetDeleted?.Invoke(this);
            AssetManager.instance.RemoveLocalAsset(sourceId);
        }
    }
}
