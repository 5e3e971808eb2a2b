/*
 * Base UI row for an asset: it fits a sprite into a square box, tracks a selected state toggled by
 * pointer clicks, and broadcasts selection changes through static delegates that any listener can
 * hook. One preview object and one editor reference are shared by every row through static fields,
 * created or fetched by whichever row initializes first. The row's asset data is found by looking
 * up its source id in the asset manager's local dictionary. GetAssetReceiver finds the case
 * content under a pointer without dispatching the event.
 */
using System;
using System.Collections.Generic;
using PELVOTIX.Drawings;
using PELVOTIX.Navigation;
using PELVOTIX.Serialization;
using PELVOTIX.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace PELVOTIX.Editor
{
    public class AssetListItem : MonoBehaviour, IPointerClickHandler
    {
        public delegate void AssetListItemDelegate(AssetListItem asset);
        /// <summary>
        /// Static, so every row in the scene fires the same delegates; listeners receive the row
        /// itself.
        /// </summary>
        public static AssetListItemDelegate OnAssetSelected;
        public static AssetListItemDelegate OnAssetUnSelected;

        [SerializeField]
        public bool editionMode = true;

        #region SerializeField Variables

        [SerializeField]
        protected Image assetImage;
        [SerializeField]
        protected Sprite spriteToDisplay;
        [SerializeField]
        protected GameObject assetPreviewPrefab;
        [SerializeField]
        protected GameObject assetPreviewPrefabMobile;
        [SerializeField]
        protected CanvasGroup selectionDisplay;

        #endregion

        #region Protected Variables

        public Guid sourceId { get; private set; }
        
        public float displayConstraint = 85;

        protected static AssetEditorManager assetEditor;
        /// <summary>
        /// Shared by all rows; built once in Awake from the mobile or desktop prefab and kept
        /// hidden.
        /// </summary>
        protected static AssetPreview preview;
        [SerializeField]
        protected bool isSelected;

        #endregion


        private void Awake()
        {
            if (preview == null)
            {
                if (GameManager.IsMobileVersion)
                {
                    preview = Instantiate(assetPreviewPrefabMobile).GetComponent<AssetPreview>();
                }
                else
                {
                    preview = Instantiate(assetPreviewPrefab).GetComponent<AssetPreview>();
                }
                preview.gameObject.SetActive(false);
            }
            // Every new row starts unselected, which hides its selection overlay and also raises
            // OnAssetUnSelected for it.
            UnSelect();
        }

        private void Start()
        {
            if (assetEditor == null)
            {
                assetEditor = AssetEditorManager.Instance;

            }
        }

        /// <summary>
        /// add a sprite the source asset item
        /// </summary>
        /// <param name="s"></param>
        public void SetImage(string name,Sprite s)
        {
            spriteToDisplay = s;
            // Renames the sprite object itself, so anything else holding this sprite sees the new
            // name.
            spriteToDisplay.name = name;
            // Fits the sprite into a displayConstraint square and keeps its aspect: a 200x100
            // texture gives ratio 2 and a size of 85 by 42.5, while a 100x200 texture gives 0.5
            // and a size of 42.5 by 85.
            float ratio = (float)s.texture.width / (float)s.texture.height;
            if (ratio > 1)
            {
                assetImage.rectTransform.sizeDelta = new Vector2(displayConstraint,displayConstraint / ratio);
            }
            else
                assetImage.rectTransform.sizeDelta = new Vector2(displayConstraint * ratio,displayConstraint);
            assetImage.sprite = spriteToDisplay;
            assetImage.preserveAspect = true;
        }

        /// <summary>
        /// set the source id for the next,used when looking for an asset
        /// </summary>
        /// <param name="newId"></param>
        public void SetSourceId(Guid newId)
        {
            sourceId = newId;
        }

        /// <summary>
        /// user action on the item in the case
        /// </summary>
        /// <param name="eventData"></param>
        public void OnPointerClick(PointerEventData eventData)
        {
            UserClick();
        }

        protected virtual void UserClick()
        {
            // Outside edition mode a click changes nothing here.
            if (editionMode)
            {
                if (isSelected)
                {
                    UnSelect();
                }
                else
                {
                    Select();
                }
            }
        }


        public virtual void Select()
        {
            isSelected = true;
            DisplaySelection(isSelected);

            OnAssetSelected?.Invoke(this);
        }
        public virtual void UnSelect()
        {
            isSelected = false;
            DisplaySelection(isSelected);
            OnAssetUnSelected?.Invoke(this);
        }

        protected void DisplaySelection(bool On)
        {
            // The overlay is shown and catches input only while the row is selected.
            selectionDisplay.alpha = On ? 1 : 0;
            selectionDisplay.interactable = On;
            selectionDisplay.blocksRaycasts = On;

        }

        /// <summary>
        /// try to get the caseContent above this asset;
        /// simulat a raycast on the event ctriggered but doesn't bloc anything
        /// </summary>
        /// <param name="eventData">event or position of something</param>
        /// <returns></returns>
        protected CaseContent GetAssetReceiver(PointerEventData eventData)
        {
            List<RaycastResult> results = new List<RaycastResult>();
            // RaycastAll only gathers hits and sends no event, so the click still reaches its
            // normal target; the first hit carrying a CaseContent wins, and null is returned if
            // there is none.
            EventSystem.current.RaycastAll(eventData, results);
            foreach (RaycastResult rcast in results)
            {
                CaseContent cc = rcast.gameObject.GetComponent<CaseContent>();
                if (cc != null)
                {
                    return cc;
                }
            }
            return null;
        }


        public AssetSourceData GetContent()
        {
            // TryGetValue leaves item at its default value when the id is not in the dictionary,
            // so callers must handle that case.
            AssetManager.instance.localAssetsDictionary.TryGetValue(sourceId, out AssetSourceData item);
            return item;
        }
    }
}
