/*
 * Lays out the avatar editor's menus: one AvatarAnatomyItemMenu per body part, split between a
 * head content area and a body content area, plus the skin color pallet and a pose menu. InitUI
 * must run first. It creates the body-part-to-menu dictionary, then a coroutine gives each
 * requested part a menu, one part per frame, reusing menus already under the content objects
 * before instantiating the prefab and reporting loading progress as it goes. SwitchEditMode later
 * adds menus for parts not yet present and shows the pose menu only for body parts. Content
 * heights are recomputed by summing menu heights.
 */
using PELVOTIX.Utilities;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static PELVOTIX.Avatar.AvatarManager;

namespace PELVOTIX.Avatar
{
    public class AvatarEditorMenuUI : MonoBehaviour
    {
        /// <summary>
        /// Keyed by body part. A part gets its entry in the init coroutine or
        /// AddNewAnatomyItemMenu, and the indexer used by the Set methods throws for a part that
        /// has none.
        /// </summary>
        Dictionary<BodyPart, AvatarAnatomyItemMenu> anatomyElementMenuList;
        [SerializeField] AvatarSkinColorPallet skinColorPallet;
        [SerializeField] Canvas poseMenu;
        [SerializeField] AvatarPalletOpButton posePallet;

        [SerializeField] AvatarAnatomyItemMenu prefabAnatomyElementMenu;
        [SerializeField] GameObject HeadElementContent;
        [SerializeField] GameObject BodyElementContent;
        /// <summary>
        /// Pre-placed menus not yet given to a body part. Entries are taken from the front, and
        /// whatever is left is hidden at the end of init.
        /// </summary>
        private List<AvatarAnatomyItemMenu> elementHeadMenuNotUsedList;
        private List<AvatarAnatomyItemMenu> elementBodyMenuNotUsedList;

        private void Start()
        {
        }

        public IEnumerator InitUI(AvatarEditor editor, BodyPart bodyPartActivate, List<BodyPart> bodyPartsToInstantiat, System.Action callback = null)
        {
            anatomyElementMenuList = new Dictionary<BodyPart, AvatarAnatomyItemMenu>();

            // initialSkinColor comes through the static import of AvatarManager.
            skinColorPallet.Init(editor, initialSkinColor);

            posePallet.Init(GetIndexPose(bodyPartActivate));

            // InitUI finishes only when the menu coroutine does, so a caller yielding on it waits
            // for every menu.
            yield return StartCoroutine(InitAnatomyElementMenuList(editor, bodyPartsToInstantiat, callback));
        }

        public void SetAllDefaultColorAnatonyItemMenu(BodyPart bodyPart, List<Color> colorsShape)
        {
            anatomyElementMenuList[bodyPart].SetAllDefaultColors(colorsShape);
        }

        public void SetSelectedAnatomyItem(BodyPart bodyPart, AvatarAnatomyItem anatomyItem, int indexNewElem)
        {
            anatomyElementMenuList[bodyPart].SetSelectedAssetButton(indexNewElem);
            anatomyElementMenuList[bodyPart].RefreshColorPallet(bodyPart, anatomyItem);
            // Only the content area that holds this part is resized.
            if (IsBodyElement(bodyPart))
            {
                RefreshBodyContentSize();
            }
            else
            {
                RefreshHeadContentSize();
            }
        }

        /// <summary>
        /// Maps the active part to a pose pallet button: Chest gives 1, SittingPose 2, StandingPose
        /// 3, and any other part 0.
        /// </summary>
        public int GetIndexPose(BodyPart avatarElement)
        {
            switch (avatarElement)
            {
                case BodyPart.Chest:
                    return 1;
                case BodyPart.SittingPose:
                    return 2;
                case BodyPart.StandingPose:
                    return 3;
                default:
                    return 0;
            }
        }

        public IEnumerator SwitchEditMode(AvatarEditor editor, BodyPart bodyPartActivate, List<BodyPart> bodyPartsToInstantiat, System.Action callback)
        {
            foreach (BodyPart bodyPart in bodyPartsToInstantiat)
            {
                if (!anatomyElementMenuList.ContainsKey(bodyPart))
                {
                    AddNewAnatomyItemMenu(editor, bodyPart);
                }
                // Yields once per listed part, whether or not a menu was added, which spreads the
                // work over frames.
                yield return null;
            }
            if (IsBodyElement(bodyPartActivate))
            {
                poseMenu.gameObject.SetActive(true);
            }
            else
            {
                poseMenu.gameObject.SetActive(false);
            }
            SwitchPose(bodyPartActivate);
            callback?.Invoke();
        }

        public void SwitchPose(BodyPart bodyPart)
        {
            if (IsBodyElement(bodyPart))
            {
                // Among body elements, only the selected part's menu stays visible.
                SetActiveBodyElementMenu(bodyPart);
                posePallet.SetSelectedButton(GetIndexPose(bodyPart));
            }
            else
            {
                SetInactiveBodyElementMenu();
            }
            // Body content is resized in both branches, because visibility of the body menus may
            // have changed.
            RefreshBodyContentSize();
        }

        private IEnumerator InitAnatomyElementMenuList(AvatarEditor editor, List<BodyPart> headPartsToInstantiat, System.Action callback = null)
        {
            elementHeadMenuNotUsedList = new List<AvatarAnatomyItemMenu>(HeadElementContent.transform.GetComponentsInChildren<AvatarAnatomyItemMenu>(true));
            elementBodyMenuNotUsedList = new List<AvatarAnatomyItemMenu>(BodyElementContent.transform.GetComponentsInChildren<AvatarAnatomyItemMenu>(true));
            int index = 0;
            foreach (BodyPart element in headPartsToInstantiat)
            {
                if (IsBodyElement(element))
                {
                    AddElementBodyMenuNotUsedListToAnatomyElementMenuList(editor, ref elementBodyMenuNotUsedList, BodyElementContent, element);
                }
                else
                {
                    AddElementBodyMenuNotUsedListToAnatomyElementMenuList(editor, ref elementHeadMenuNotUsedList, HeadElementContent, element);
                }
                // Progress is index divided by count, minus 0.1. With 4 parts, the second part
                // gives 0.4 and the last gives 0.9.
                LoadingManager.Instance.SetLoadingProgress(((float)(++index) / (float)headPartsToInstantiat.Count) - 0.1f);
                yield return null;
            }
            // Unassigned menus are hidden so that RefreshBodyContentSize, which sums only active
            // children, skips them.
            foreach (AvatarAnatomyItemMenu avatarAnatomyItemMenu in elementHeadMenuNotUsedList)
            {
                avatarAnatomyItemMenu.gameObject.SetActive(false);
            }
            foreach (AvatarAnatomyItemMenu avatarAnatomyItemMenu in elementBodyMenuNotUsedList)
            {
                avatarAnatomyItemMenu.gameObject.SetActive(false);
            }
            callback?.Invoke();
        }

        private void AddElementBodyMenuNotUsedListToAnatomyElementMenuList(AvatarEditor editor, ref List<AvatarAnatomyItemMenu> elementMenuNotUsedList, GameObject parent, BodyPart bodyPart)
        {
            // Takes the first pre-placed menu if one is left, and otherwise instantiates the
            // prefab under parent.
            if (elementMenuNotUsedList.Count > 0)
            {
                elementMenuNotUsedList[0].gameObject.SetActive(true);
                // Dictionary.Add throws for a part that already has a menu.
                anatomyElementMenuList.Add(bodyPart, elementMenuNotUsedList[0]);
                elementMenuNotUsedList.RemoveAt(0);
            }
            else
            {
                AvatarAnatomyItemMenu newElementMenu = Instantiate(prefabAnatomyElementMenu, parent.transform);
                anatomyElementMenuList.Add(bodyPart, newElementMenu);
            }
            // Init runs for both reused and new menus, filling their buttons from the part's asset
            // list.
            anatomyElementMenuList[bodyPart].Init(editor, bodyPart, AvatarManager.instance.getAllElemForClusterList(bodyPart));
        }

        public void AddNewAnatomyItemMenu(AvatarEditor editor, BodyPart bodyPart)
        {
            if (IsBodyElement(bodyPart))
            {
                AddElementBodyMenuNotUsedListToAnatomyElementMenuList(editor, ref elementBodyMenuNotUsedList, BodyElementContent, bodyPart);
            }
            else
            {
                AddElementBodyMenuNotUsedListToAnatomyElementMenuList(editor, ref elementHeadMenuNotUsedList, HeadElementContent, bodyPart);
            }
        }

        private void SetActiveBodyElementMenu(BodyPart avatarElement)
        {
            foreach (BodyPart element in GetBodyElements())
            {
                if (element == avatarElement)
                {
                    ActiveElementMenu(true, element);
                }
                else
                {
                    ActiveElementMenu(false, element);
                }
            }
        }

        private void SetInactiveBodyElementMenu()
        {
            foreach (BodyPart element in GetBodyElements())
            {
                ActiveElementMenu(false, element);
            }
        }

        private void ActiveElementMenu(bool isBodyElemActiv, BodyPart avatarElement)
        {
            // Parts that have no menu are ignored.
            if (anatomyElementMenuList.TryGetValue(avatarElement, out AvatarAnatomyItemMenu value))
            {
                value.gameObject.SetActive(isBodyElemActiv);
            }
        }

        public void RefreshHeadContentSize()
        {
            float sum = 0;
            RectTransform rectTransform = this.HeadElementContent.GetComponent<RectTransform>();

            // Head menus are counted from the dictionary, whether they are active or not.
            foreach (var pair in this.anatomyElementMenuList)
            {
                if(!IsBodyElement(pair.Key))
                    sum += pair.Value.GetComponent<RectTransform>().sizeDelta.y;
            }
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, sum);
        }

        public void RefreshBodyContentSize()
        {
            float sum = 0;
            RectTransform rectTransform = this.BodyElementContent.GetComponent<RectTransform>();

            // Counts every active child of the body content, including children that are not in
            // the dictionary.
            foreach (Transform child in BodyElementContent.transform)
            {
                if(child.gameObject.activeSelf)
                    sum += child.GetComponent<RectTransform>().sizeDelta.y;
            }
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, sum);
        }
    }
}
