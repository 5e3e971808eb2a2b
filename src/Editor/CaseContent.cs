/*
 * Tracks the asset and text items held by one case and hands them back to ItemWrapperFactory when
 * they leave it. Awake creates both lists. Start then subscribes removeAsset and removeText to the
 * static deletion events on AssetItem and TextItem, and OnDestroy unsubscribes them. Items join
 * through receiveAsset and receiveText, and ClearContent empties the case by reusing the two
 * remove methods.
 */
using PELVOTIX.Serialization;
using System.Collections.Generic;
using UnityEngine;

namespace PELVOTIX.Editor
{
    public class CaseContent : MonoBehaviour
    {
        private List<AssetItem> assetList;
        private List<TextItem> textList;
        
        [SerializeField]
        private GameObject contentAnchor;

        public GameObject ContentAnchor
        {
            get { return contentAnchor; }
        }

        public List<AssetItem> AssetList
        {
            get
            {
                return assetList;
            }

            set
            {
                assetList = value;
            }
        }
        public List<TextItem> TextList
        {
            get
            {
                return textList;
            }

            set
            {
                textList = value;
            }
        }

        /// <summary>
        /// The lists are built here rather than in Start, so they already exist when Start
        /// subscribes to the deletion events and when receiveAsset or receiveText is first called.
        /// </summary>
        void Awake()
        {
            this.AssetList = new List<AssetItem>();
            this.TextList = new List<TextItem>();
        }

        void Start()
        {
            // Adding binding to asset delete
            AssetItem.OnAssetDeleted += removeAsset;
            // These events are static, so every live CaseContent hears every deletion. The
            // Contains check in the remove methods makes only the case holding the item act on it.
            TextItem.OnTextDeleted += removeText;
        }

        private void OnDestroy()
        {
            //Removing binding 
            AssetItem.OnAssetDeleted -= removeAsset;
            TextItem.OnTextDeleted -= removeText;
        }

        public FrameData GenerateContent()
        { 
            return new FrameData();
        }

        public void receiveAsset(AssetItem newasset)
        {
            AssetList.Add(newasset);
        }

        public void receiveText(TextItem newText)
        {
            TextList.Add(newText);
        }

        public Transform GetContentParent()
        {
            return this.ContentAnchor.transform;
        }

        public void removeAsset(AssetItem asset)
        {
            // An item this case does not hold is ignored, and so is a second removal of the same
            // item. The factory therefore gets each item back at most once from this case.
            if (AssetList.Contains(asset))
            {
                // Return in the pool and not destroy
                ItemWrapperFactory.ReturnItem(asset);
                AssetList.Remove(asset);
            }
        }

        public void removeText(TextItem text)
        {
            if (TextList.Contains(text))
            {
                // Return in the pool and not destroy
                ItemWrapperFactory.ReturnItem(text);
                TextList.Remove(text);
            }
        }

        public void ClearContent()
        {
            //Clearing the text Object
            for(int i = TextList.Count - 1; i >= 0; i--)
            {
                // Walking from the last index down keeps the indices still to visit valid while
                // removeText shrinks the list. With three texts it removes index 2, then 1, then
                // 0.
                removeText(TextList[i]);
            }
            // Uses the same backward walk for assets, which are cleared only after all texts.
            for (int i = AssetList.Count - 1; i >= 0; i--)
            {
                removeAsset(AssetList[i]);
            }
        }
    }
}
