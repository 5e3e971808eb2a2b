/*
 * Lists the available avatar projects as instantiated items and rebuilds that list whenever
 * ProjectManager reports new projects; Avatarprojectpool holds the items so each rebuild can
 * destroy the old ones. Select toggles icon buttons in a multi-selection that enables the select
 * and delete buttons while it is non-empty. The selection is then either sent to AssetManager as
 * local assets behind a loading screen, or deleted after a confirmation alert.
 */
using PELVOTIX.Avatar;
using PELVOTIX.Editor;
using PELVOTIX.Navigation;
using PELVOTIX.Utilities;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

namespace PELVOTIX.Navigation
{
    public class AvatarCharactersDisplay : MonoBehaviour
    {
        [SerializeField]
        private GameObject AvatarItemPrefab;
        private List<GameObject> Avatarprojectpool;

        [SerializeField]
        private GameObject PanelNoProject;
        [SerializeField]
        private GameObject PanelToFill;
        [SerializeField]
        private Transform ContentToFill;

        [SerializeField]
        private Button selectButton;
        [SerializeField]
        private Button deleteButton;

        public List<AvatarCharacterIconButton> selectedItems;

        private void Start()
        {
            Avatarprojectpool = new List<GameObject>();

            // The list is public and serialized, so it may already exist; it is created only when
            // missing.
            if (selectedItems == null)
                selectedItems = new List<AvatarCharacterIconButton>();

            //initiate buttons
            if (selectedItems.Count <= 0)
            {
                selectButton.interactable = false;
                deleteButton.interactable = false;
            }

            //update panel
            ProjectManager.OnProjectsAvailableUpdated += FillPanel;
            // These subscriptions are removed in OnDestroy.
            AvatarManager.OnPNGSaved += RefreshPNG;
        }

        private void OnEnable()
        {
            // OnDisable empties the selection, so after every re-enable both buttons start
            // disabled.
            if (selectedItems.Count <= 0)
            {
                selectButton.interactable = false;
                deleteButton.interactable = false;
            }
        }

        private void OnDisable()
        {
            selectedItems.Clear();
        }

        private void OnDestroy()
        {
            ProjectManager.OnProjectsAvailableUpdated -= FillPanel;
            AvatarManager.OnPNGSaved -= RefreshPNG;
        }

        void RefreshPNG(string idRefresh)
        {
            // While the project list is shown, the whole panel is rebuilt; the per-item refresh
            // below runs only while the empty-state panel is active.
            if (!PanelNoProject.activeSelf)
            {
                FillPanel();
                return;
            }

            foreach (GameObject obj in Avatarprojectpool)
            {
                AvatarCharacterItem item = obj.GetComponent<AvatarCharacterItem>();
                if (item.Data.id == idRefresh)
                {
                    item.ClearPoses();
                    item.SetContent(item.Data, this);
                }
            }
        }

        void FillPanel()
        {
            // Clearing first keeps a rebuild from stacking new items on top of the old ones.
            ClearPool();

            if (ProjectManager.Instance.availableAvatarProjects.Count <= 0)
            {
                PanelNoProject.SetActive(true);
                PanelToFill.SetActive(false);
                return;
            }


            foreach (AvatarData item in ProjectManager.Instance.availableAvatarProjects)
            {
                AddAvatar(item);
            }

            PanelNoProject.SetActive(false);
            PanelToFill.SetActive(true);
        }

        void AddAvatar(AvatarData item)
        {


            GameObject obj = Instantiate(AvatarItemPrefab);
            // Passing false keeps the prefab's local layout values instead of its world position,
            // and appending each item as the last sibling keeps the order of
            // availableAvatarProjects.
            obj.transform.SetParent(ContentToFill, false);
            obj.GetComponent<RectTransform>().localScale = Vector3.one;

            obj.transform.SetAsLastSibling();

            AvatarCharacterItem itemObj = obj.GetComponent<AvatarCharacterItem>();

            itemObj.SetContent(item, this);

            Avatarprojectpool.Add(obj);
        }

        public void DeleteAvatar(GameObject item)
        {
            // Items outside the pool are still destroyed; Destroy takes effect at the end of the
            // frame.
            if (Avatarprojectpool.Contains(item))
            {
                Avatarprojectpool.Remove(item);
            }

            Destroy(item);
        }

        void ClearPool()
        {
            // Walks backwards because DeleteAvatar removes entries from this list: with three
            // items, indices 2, 1 and 0 are each still valid when read.
            for (int i = Avatarprojectpool.Count - 1; i >= 0; i--)
            {
                GameObject item = Avatarprojectpool[i];
                DeleteAvatar(item);
            }
        }

        public void Select(AvatarCharacterIconButton newItem)
        {
            // Selecting an already selected icon deselects it; otherwise it is added, so an icon
            // appears in the list at most once.
            if (selectedItems.Contains(newItem))
            {

                selectedItems.Remove(newItem);
                newItem.Highlight(false);

                if (selectedItems.Count <= 0)
                {
                    selectButton.interactable = false;
                    deleteButton.interactable = false;
                }

            }
            else
            {
                // On mobile, with ten items already selected, an eleventh is refused with a toast
                // and the selection stays unchanged.
                if (GameManager.IsMobileVersion && selectedItems.Count >= 10)
                {
                    ToastManager.Toast(GameManager.Instance.GetTextForKey("TO_too_many_images_selected"), ToastManager.ToastStyle.Alert);
                    return;
                }

                selectedItems.Add(newItem);
                newItem.Highlight(true);

                //buttons
                selectButton.interactable = true;
                deleteButton.interactable = true;
            }

        }

        public void SendSelectedAsset()
        {
            List<string> paths = new List<string>();

            foreach (AvatarCharacterIconButton item in selectedItems)
            {
                item.Highlight(false);
                paths.Add(item.PathData);
            }

            // The callbacks capture the separate paths list, so replacing selectedItems afterwards
            // does not change what is imported. When AddLocalAssetsAsync finishes, the loading
            // screen is hidden and the modal dismissed.
            LoadingManager.Instance.SetLoadingStatus(true, () => StartCoroutine(AssetManager.instance.AddLocalAssetsAsync(paths.ToArray(), () =>
            {
                LoadingManager.Instance.SetLoadingStatus(false, null);
                ModalManager.DissMissModal();
            })));

            selectedItems = new List<AvatarCharacterIconButton>();
        }


        public void DeleteSelectedAsset()
        {
            // Deletion runs only on confirm and reads selectedItems at that moment; the cancel
            // callback does nothing. The button labels are localized texts in upper case.
            ModalManager.Alert(() =>
            {
                foreach (AvatarCharacterIconButton item in selectedItems)
                {
                    item.Delete();
                }

                selectedItems.Clear();
            }, () => {}, GameManager.Instance.GetTextForKey("AL_pose_deletion_title"), GameManager.Instance.GetTextForKey("AL_project_deletion_desc"),
             GameManager.Instance.GetTextForKey("ED_delete").ToUpper(), GameManager.Instance.GetTextForKey("GE_cancel").ToUpper());
        }

    }
}
