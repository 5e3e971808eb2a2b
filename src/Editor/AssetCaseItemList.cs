/*
 * Shows one asset or text of the current case as a clickable row, adding a text marker, a lock
 * icon and a link to the page Item it stands for. When a click leaves the row selected, the Item
 * is unlocked and becomes the case selector's current item. The lock icon follows the Item's lock
 * state whenever the toolbar raises its lock event.
 */
using PELVOTIX.Editor.Disposition;
using PELVOTIX.Navigation;
using PELVOTIX.Utilities;
using TMPro;
using UnityEngine;

using UnityEngine.UI;

namespace PELVOTIX.Editor
{
    public class AssetCaseItemList : AssetListItem
    {
        #region Private Variables

        [SerializeField] 
        private GameObject textImage;

        [SerializeField]
        private GameObject lockImage;

        [SerializeField]
        private Item AssetReference;

        #endregion

        #region Public Methods 
        public void SetActiveTextImage()
        {
            textImage.SetActive(true);
        }
        public void RefershLockImage()
        {
            // The icon mirrors the referenced Item's state, so AssetReference must be set before
            // this runs.
            lockImage.SetActive(AssetReference.GetIsLocked());
        }
        #endregion

        #region Monobehaviour

        // Start is called before the first frame update
        void Start()
        {
            // Paired with the removal in OnDestroy, so destroyed rows stop receiving lock updates.
            ToolbarManager.LockUpdate += Refresh;

            //avoid change group before the change of group for the swhich selection
            if (CaseSelector.Instance.CurrentItem == AssetReference)
            {
                // Calls the base toggle directly, so a row rebuilt for the already current item
                // shows as selected without unlocking it or switching the selector again.
                base.UserClick();
                Refresh();
            }

        }


        protected void OnDestroy()
        {
            ToolbarManager.LockUpdate -= Refresh;
        }
        #endregion
        #region Getter and Setter
        public void SetAssetReference(Item item)
        {
            AssetReference = item;
        }

        public Item GetAssetReference()
        {
            return AssetReference;
        }
        #endregion
        protected override void UserClick()
        {
            base.UserClick();
            // Only a click that leaves the row selected unlocks the Item and switches the
            // selector; a click that unselects it changes neither.
            if (isSelected)
            {
                if (AssetReference.GetIsLocked())
                {
                    AssetReference.SetIsLocked(false);
                }
                CaseSelector.Instance.SwitchSelectedItem(AssetReference);
                Refresh();
            }
        }
        public void Refresh()
        {
            RefershLockImage();
        }
    }
}
