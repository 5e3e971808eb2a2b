/*
 * Shows one page case that is bound to a CaseNode face. Init loads empty frame data, stores the
 * node and sizes the case to that face. Split, delete, paste, draw and padding changes act on
 * PageEditor and record steps on ActionStack. Hydrate and GetFrameData convert between FrameData
 * and the asset and text items under CaseContent. Paste rebuilds copied items with fresh ids,
 * rewires their links, and wraps them in a group when more than one remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELVOTIX.Drawings;
using PELVOTIX.Editor.Disposition;
using PELVOTIX.Editor.Graph;
using PELVOTIX.Editor.Interfaces;
using PELVOTIX.Navigation;
using PELVOTIX.Serialization;
using PELVOTIX.Utilities;
using PELVOTIX.Utilities.Export;
using UnityEngine;
using UnityEngine.UI;
namespace PELVOTIX.Editor.Global
{
    //WAFFLE Partitionning case
    public class WCase : Case, ICaseItem, IDefaultItem
    {
        #region PARAMS

        /// <summary>
        /// The graph node this case shows. Its face sets the size, and its depth and edges limit
        /// splitting. It is set in Init, and most methods expect it to be set.
        /// </summary>
        private CaseNode matchingNode;

        /// <summary>
        /// A copy of the node's face, refreshed by FitFace before each layout.
        /// </summary>
        private Disposition.Face matchingFace;

        private CaseContent caseContent;
        public CaseContent CaseContent { get { return caseContent; } }
        /// <summary>
        /// The RectTransform of the content child. FitFace insets it by the padding, while the
        /// case's own rect is sized to the face.
        /// </summary>
        private RectTransform caseRect;

        [Header("Display settings :")]
        //Panel config
        [SerializeField][Range(0, 100)] int paddingRight = 5;
        [SerializeField][Range(0, 100)] int paddingLeft = 5;
        [SerializeField][Range(0, 100)] int paddingTop = 5;
        [SerializeField][Range(0, 100)] int paddingBottom = 5;

        //Content game object
        [SerializeField] GameObject content = null;

        /// <summary>
        /// The inspector colours are captured in Awake so that Select can restore them after hiding
        /// the outline and background with full transparency.
        /// </summary>
        private Color outlineColor;
        private Color selectionColor;

        /// <summary>
        /// The CanvasGroup is fetched lazily on the first SetOpacity call.
        /// </summary>
        CanvasGroup opacityFilter;

        #endregion

        #region INIT
        /// <summary>
        /// Requires content to be assigned. The colours must be cached here before Init's
        /// Select(false) makes them transparent.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            caseRect = content.GetComponent<RectTransform>();
            caseContent = content.GetComponent<CaseContent>();
            outlineColor = outline.color;
            selectionColor = selectionBackground.color;
        }
        /// <summary>
        /// The first Text under the case, including inactive ones. Init fills it with the node
        /// label and Redraw with debug details.
        /// </summary>
        private Text tmpLabel;

        /// <summary>
        /// A null node is logged and Init returns early, so the case is left unbound.
        /// </summary>
        public void Init(CaseNode node)
        {
            if (node == null)
            {
                Debug.Log("Node should not be null");
                return;
            }
            // Hydrating with new FrameData clears old content and resets padding, colours and
            // border to the FrameData defaults before the node is bound.
            Hydrate(new FrameData());

            tmpLabel = GetComponentInChildren<Text>(true);
            tmpLabel.text = node.label;
            matchingNode = node;
            matchingFace = node.face;
            id = node.caseId;

            // Hides the selection visuals without registering this case with the editor.
            Select(false);
            FitFace();
        }

        public void Redraw()
        {
            if (matchingNode.face != null)
            {
                FitFace();
            }
            // The label lists the node label, its depth and the positions of both vertices of the
            // top and bottom edges.
            var up = matchingNode.face.Up;
            var bottom = matchingNode.face.Bottom;
            if (tmpLabel != null)
            {
                tmpLabel.text = $"Node : {matchingNode.label}" +
                $"\n Depth : {matchingNode.depth}" +
                $"\n U1: {up.V1.Position}" +
                $"\n U2: {up.V2.Position}" +
                $"\n B1: {bottom.V1.Position}" +
                $"\n B2: {bottom.V2.Position}"
                ;
            }
        }

        /// <summary>
        /// Clamps each padding to no less than minus half the gutter, then insets the content and
        /// sizes the case. For example, with GutterWidth 20, gw is 10. A padding of -15 becomes
        /// -10, while 5 stays 5. A face 200 wide gives a case 190 wide, centred on the face, with 5
        /// free on each side. GutterWidth uses integer division, so 21 also gives gw 10.
        /// </summary>
        private void FitFace()
        {
            matchingFace = matchingNode.face;

            // Size according to the gutter
            int gw = PageEditor.instance.GutterWidth / 2;

            int pTop = UnityEngine.Mathf.Max(paddingTop, -gw);
            int pLeft = UnityEngine.Mathf.Max(paddingLeft, -gw);
            int pRight = UnityEngine.Mathf.Max(paddingRight, -gw);
            int pBottom = UnityEngine.Mathf.Max(paddingBottom, -gw);

            // Adding padding to the content
            caseRect.offsetMin = new Vector2(pLeft, pBottom);
            // offsetMax is measured inward from the top-right corner, so the right and top
            // paddings are negated.
            caseRect.offsetMax = new Vector2(-pRight, -pTop);

            // Adjust the size of each case
            int borderWidth = gw;
            int borderHeight = gw;
            rect.sizeDelta = new Vector2(
                matchingFace.Width - borderWidth,
                matchingFace.Height - borderHeight);
            // Centres the case on the face, so the size reduction is shared equally by both sides.
            rect.anchoredPosition = matchingFace.Center;
        }

        #endregion

        #region USER INTERACTION

        /// <summary>
        /// Selecting registers this case with PageEditor. Deselecting only hides the outline and
        /// background and does not clear the editor's selection.
        /// </summary>
        public void Select(bool isSelected)
        {
            if (isSelected)
            {
                PageEditor.instance.SelectCase(this);
            }

            outline.color =
                isSelected ? outlineColor : new Color(0, 0, 0, 0);
            selectionBackground.color =
                isSelected ? selectionColor : new Color(0, 0, 0, 0);
        }

        public void Clear()
        {
            caseContent.ClearContent();
        }

        /// <summary>
        /// Clamps the opacity to 0 to 1. Without a CanvasGroup nothing changes, and the lookup is
        /// retried on the next call.
        /// </summary>
        public void SetOpacity(float opacity)
        {
            if (opacityFilter == null)
                opacityFilter = GetComponent<CanvasGroup>();

            if (opacityFilter != null)
            {
                opacityFilter.alpha = Mathf.Clamp01(opacity);
            }
        }
        #endregion

        public override CaseType GetCaseType()
        {
            return CaseType.WAFFLE;
        }

        /// <summary>
        /// Returns the RectTransform of the CaseContent anchor, not the case's own rect.
        /// </summary>
        public override RectTransform ContentRect()
        {
            return this.CaseContent.ContentAnchor.GetComponent<RectTransform>();
        }

        /// <summary>
        /// Refuses to split at depth 6 or more, or when the first vertices of the left and right
        /// edges are under 40 units apart. In that case a localized alert is shown. Otherwise the
        /// node splits in two, the resulting cases are added, and the first one is kept so undo can
        /// delete it. Redo splits the node again and adds new cases.
        /// </summary>
        public void SplitH()
        {
            if (matchingNode.depth >= 6 || Vector3.Distance(matchingFace.left.V1.Position, matchingFace.right.V1.Position) < 40)
            {
                ModalManager.Alert(() => { }, GameManager.Instance.GetTextForKey("PE_case_split_title"), GameManager.Instance.GetTextForKey("PE_case_split_desc"), GameManager.Instance.GetTextForKey("TT_ok").ToUpper());
                return;
            }
            var newcase = PageEditor.instance.AddCases(matchingNode.SplitH(2))[0];
            PageEditor.instance.NotifyChanged();
            Action onDo = () =>
            {
                PageEditor.instance.AddCases(matchingNode.SplitH(2));
                PageEditor.instance.NotifyChanged();
            };
            Action onUndo = () =>
            {
                newcase.DeleteCase();
            };
            ActionStack.Push(onDo, onUndo, true);
        }

        /// <summary>
        /// Works like SplitH, but measures the distance between the up and bottom edges.
        /// </summary>
        public void SplitV()
        {
            if (matchingNode.depth >= 6 || Vector3.Distance(matchingFace.up.V1.Position, matchingFace.bottom.V1.Position) < 40)
            {
                ModalManager.Alert(() => { }, GameManager.Instance.GetTextForKey("PE_case_split_title"), GameManager.Instance.GetTextForKey("PE_case_split_desc"), GameManager.Instance.GetTextForKey("TT_ok").ToUpper());
                return;
            }
            var newcase = PageEditor.instance.AddCases(matchingNode.SplitV(2))[0];
            PageEditor.instance.NotifyChanged();
            Action onDo = () =>
            {
                PageEditor.instance.AddCases(matchingNode.SplitV(2));
                PageEditor.instance.NotifyChanged();
            };
            Action onUndo = () =>
            {
                newcase.DeleteCase();
            };
            ActionStack.Push(onDo, onUndo, true);
        }

        /// <summary>
        /// The last remaining case can never be deleted; the user gets an alert instead. Otherwise
        /// the case is deleted and an argument-less entry is pushed to ActionStack.
        /// </summary>
        public void Delete()
        {
            if (PageEditor.instance.PageRenderer.Cases.Count != 1)
            {
                DeleteCase();
                ActionStack.Push();
                return;
            }
            ModalManager.Alert(null, GameManager.Instance.GetTextForKey("PE_case_deletion_prevent"), GameManager.Instance.GetTextForKey("PE_case_deletion_impossible"), GameManager.Instance.GetTextForKey("Action_Understood"));
        }

        /// <summary>
        /// The editor selection and item focus are cleared before the node and case are removed,
        /// and then the editor is notified.
        /// </summary>
        public void DeleteCase()
        {
            PageEditor.instance.SelectCase(null);
            CaseSelector.Instance.LooseFocus();
            matchingNode.Delete();
            PageEditor.instance.RemoveCase(this);
            PageEditor.instance.NotifyChanged();
        }

        public void Paste()
        {
            // Returns when nothing is copied or the copied group holds no items.
            if (PageEditor.instance.CopiedElement == null || PageEditor.instance.CopiedElement.GetSize() == 0)
                return;

            List<IItemData> copyListItems = new List<IItemData>();
            // A deep copy lets the ids and link arrays be rewritten without changing what was
            // copied.
            copyListItems = Utils.DeepCopy(PageEditor.instance.CopiedElement.items);

            // New items are placed after the children that already exist. For example, with 3
            // existing children, new sibling indices start at 3.
            int indexSiblingOrigin = this.CaseContent.GetContentParent().childCount;

            List<ItemWrapper> copiedItems = new List<ItemWrapper>();
            GroupItem groupItem = null;
            GroupData groupData = null;

            // First pass: for each copied asset with links, its linked texts are created first
            // with new ids. The asset's link array is rewritten to those ids, and the texts are
            // removed from the list so the second pass does not create them again. ToList takes a
            // snapshot because the loop removes entries.
            foreach (IItemData copiedItem in copyListItems.ToList())
            {
                if (copiedItem is AssetData copiedAsset && copiedAsset.linkedItemsIds != null)
                {
                    for (int j = 0; j < copiedAsset.linkedItemsIds.Length; j++)
                    {
                        // A link whose item is not in the copy yields null, which is not TextData,
                        // so the old id stays in the array.
                        IItemData itemLinked = copyListItems.Find(r => r.GetItemId() == copiedAsset.linkedItemsIds[j]);
                        if (itemLinked is TextData linkedText)
                        {
                            TextItem linkedTextItem = ItemWrapperFactory.GetTextItem();
                            this.CaseContent.receiveText(linkedTextItem);
                            TextData tmpLinkedTextData = Utils.DeepCopy(linkedText);
                            tmpLinkedTextData.itemId = Guid.NewGuid().ToString();
                            linkedTextItem.SetContent(tmpLinkedTextData);
                            linkedTextItem.transform.SetParent(this.CaseContent.GetContentParent(), false);
                            ApplyTransformData(linkedTextItem.GetComponent<RectTransform>(), tmpLinkedTextData.transform);
                            linkedTextItem.gameObject.SetActive(true);
                            copiedAsset.linkedItemsIds[j] = tmpLinkedTextData.itemId;
                            copyListItems.Remove(itemLinked);
                            copiedItems.Add(linkedTextItem);
                        }
                    }
                }
            }
            // When more than one item remains, a "MultiSelection" GroupItem is built at the
            // content origin. It is given a deep copy of the copied group data with a new groupId
            // and an emptied item list, which the second pass refills with the pasted data. Linked
            // texts from the first pass are not in this count and stay outside the group.
            if (copyListItems.Count > 1)
            {
                GameObject goGroup = new GameObject("MultiSelection");
                RectTransform groupRect = goGroup.AddComponent<RectTransform>();
                groupRect.SetParent(this.CaseContent.GetContentParent());
                groupRect.localScale = Vector3.one;
                groupRect.sizeDelta = Vector2.zero;
                groupRect.anchoredPosition = Vector2.zero;
                groupData = Utils.DeepCopy(PageEditor.instance.CopiedElement);
                groupData.groupId = Guid.NewGuid();
                groupData.items.Clear();
                ApplyTransformData(goGroup.GetComponent<RectTransform>(), groupData.transform);
                groupItem = goGroup.AddComponent<GroupItem>();
                goGroup.SetActive(true);
            }
            // Second pass: creates each remaining asset or text, parents it to the group if one
            // exists or else to the content, and records it in copiedItems.
            foreach (IItemData copyItem in copyListItems)
            {
                if (copyItem is AssetData copyAsset)
                {
                    AssetItem copyAssetItem = ItemWrapperFactory.GetAssetItem();
                    this.CaseContent.receiveAsset(copyAssetItem);
                    AssetData tmpAssetData = Utils.DeepCopy(copyAsset);
                    // The saved depth is looked up by the old itemId, so this must happen before
                    // the new id is assigned.
                    if (PageEditor.instance.dictionaryCopiedDepth != null && PageEditor.instance.dictionaryCopiedDepth.TryGetValue(tmpAssetData.itemId, out int depth))
                    {
                        tmpAssetData.depth = depth;
                    }
                    tmpAssetData.itemId = Guid.NewGuid().ToString();
                    copyAssetItem.SetContent(tmpAssetData);

                    if (groupItem != null)
                    {
                        copyAssetItem.transform.SetParent(groupItem.transform, false);
                        groupData.items.Add(tmpAssetData);
                        groupItem.AddItemsContent(copyAssetItem);
                    }
                    else
                    {
                        copyAssetItem.transform.SetParent(this.CaseContent.GetContentParent(), false);
                    }

                    // copyAsset's link array was rewritten in the first pass, so it now holds the
                    // new text ids. Each linked text is set one depth above its asset and attached
                    // to it.
                    if (copyAsset.linkedItemsIds != null)
                    {
                        foreach (String linked in copyAsset.linkedItemsIds)
                        {
                            foreach (ItemWrapper itemWrapper in copiedItems)
                            {
                                if (itemWrapper is TextItem textItem && textItem.ItemId == linked)
                                {
                                    textItem.GetData().depth = tmpAssetData.depth + 1;
                                    copyAssetItem.AddLinkedItem(textItem);
                                }
                            }
                        }
                    }

                    ApplyTransformData(copyAssetItem.GetComponent<RectTransform>(), tmpAssetData.transform);
                    copyAssetItem.gameObject.SetActive(true);
                    copiedItems.Add(copyAssetItem);
                }
                else if (copyItem is TextData copyText)
                {
                    TextItem copyTextItem = ItemWrapperFactory.GetTextItem();
                    this.CaseContent.receiveText(copyTextItem);

                    // Text items follow the same pattern as assets: restore the saved depth by old
                    // id, then assign a new id.
                    TextData tmptextdata = Utils.DeepCopy(copyText);
                    if (PageEditor.instance.dictionaryCopiedDepth != null && PageEditor.instance.dictionaryCopiedDepth.TryGetValue(tmptextdata.itemId, out int depth))
                    {
                        tmptextdata.depth = depth;
                    }
                    tmptextdata.itemId = Guid.NewGuid().ToString();
                    copyTextItem.SetContent(tmptextdata);

                    if (groupItem != null)
                    {
                        copyTextItem.transform.SetParent(groupItem.transform, false);
                        groupData.items.Add(tmptextdata);
                        groupItem.AddItemsContent(copyTextItem);
                    }
                    else
                    {
                        copyTextItem.transform.SetParent(this.CaseContent.GetContentParent(), false);
                    }

                    ApplyTransformData(copyTextItem.GetComponent<RectTransform>(), tmptextdata.transform);
                    copyTextItem.gameObject.SetActive(true);
                    copiedItems.Add(copyTextItem);
                }
            }

            // With a group, all pasted items, including linked texts, are sorted by depth and
            // placed at consecutive sibling indices, which are also recorded in MultipleSelection.
            // For example, with origin 3 and items at depths 2, 0 and 1, the sibling indices 3, 4
            // and 5 follow depth order 0, 1, 2.
            if (groupItem != null)
            {
                groupItem.SetContent(groupData);
                var sortedByDepth = copiedItems.OrderBy(item => item.GetDepth()).ToList();
                for (int i = 0; i < sortedByDepth.Count; i++)
                {
                    if (sortedByDepth[i] is AssetItem assetItem)
                    {
                        assetItem.transform.SetSiblingIndex(indexSiblingOrigin + i);
                        MultipleSelection.Instance.dictionnaryAssetsDepth.Add(assetItem, indexSiblingOrigin + i);
                    }
                    else if (sortedByDepth[i] is TextItem textItem)
                    {
                        textItem.transform.SetSiblingIndex(indexSiblingOrigin + i);
                        MultipleSelection.Instance.dictionnaryAssetsDepth.Add(textItem, indexSiblingOrigin + i);
                    }
                }
                // Frames each grouped item and selects the group as a whole.
                foreach (ItemWrapper item in groupItem.GetItemsContent())
                    ItemOutlineManager.Instance.FrameItem(item);
                CaseSelector.Instance.SwitchSelectedItem(groupItem);
            }
            else
            {
                // With a single item, the last one created is selected and the first one gets
                // MoveFirst.
                if (copiedItems.Last() is Item item)
                    CaseSelector.Instance.SwitchSelectedItem(item);
                if (copiedItems.First() is Item itemFirst)
                    itemFirst.MoveFirst();
            }
            ActionStack.Push();
        }

        /// <summary>
        /// Exports this case, by id, from the first page as a texture and opens the asset editor
        /// with it as the background. AddDraw is the save callback. Closing the modal ends editing
        /// and hides the editor.
        /// </summary>
        public void Draw()
        {
            AssetEditorManager assetEditor = AssetEditorManager.Instance;

            List<Serialization.PageData> pageData = PageEditor.instance.GetAllPages();
            Texture2D backgroundTexture = ExportManager.Instance.ExportCaseByID(pageData[0], id);
            assetEditor.InitialiseWithBackground(backgroundTexture, AddDraw);
            ModalManager.SlideFullScreenModal(assetEditor.gameObject, () =>
            {
                assetEditor.QuitAssetEdition();
                assetEditor.gameObject.SetActive(false);
            });
        }

        /// <summary>
        /// Registers the drawn texture as a new local asset, notifies listeners, and places it over
        /// this case at the case's sizeDelta.
        /// </summary>
        private void AddDraw(Texture2D texture)
        {
            Guid guid = AssetManager.instance.AddNewLocalAsset(texture);
            AssetManager.OnLocalAssetUpdated?.Invoke();
            AddAssetToCase(guid, transform, GetComponent<RectTransform>().sizeDelta);
        }

        /// <summary>
        /// The transform parameter hides the component's own transform. The world position is set
        /// before SetParent, and SetParent keeps it by default. Scale is then reset to 1 and the
        /// given size is applied. The new item replaces the current selection, and an undo entry is
        /// pushed.
        /// </summary>
        public void AddAssetToCase(Guid id, Transform transform, Vector3 scale)
        {
            AssetData assetData = new AssetData();
            assetData.sourceId = id;
            TransformData transformData = new TransformData(transform);

            AssetItem assetItem = ItemWrapperFactory.GetAssetItem();
            assetData.transform = transformData;
            assetItem.SetContent(assetData);

            caseContent.receiveAsset(assetItem);

            assetItem.transform.position = transform.position;
            assetItem.transform.SetParent(caseContent.GetContentParent());
            assetItem.transform.localScale = Vector3.one;

            assetItem.ApplySize(scale);

            assetItem.gameObject.SetActive(true);

            CaseSelector.Instance.CurrentItem?.Select(false);
            CaseSelector.Instance.CurrentItem = assetItem;
            assetItem.Select(true);

            ActionStack.Push();
        }

        /// <summary>
        /// Applies the colour at once and pushes no undo entry, unlike the padding setters.
        /// </summary>
        public void SetColor(Color c)
        {
            Action act = delegate ()
            {
                background.color = c;
                Handle.DispatchRedraw();
            };
            act();
        }
        /// <summary>
        /// Setting the same value does nothing, so no empty undo entry is recorded. The old value
        /// is captured for undo. Both closures assign the value and redraw, and the change is
        /// applied before it is pushed.
        /// </summary>
        public void SetPaddingTop(int p)
        {
            if (paddingTop == p)
                return;
            int oldPadding = paddingTop;
            Action act = delegate ()
            {
                paddingTop = p;
                Handle.DispatchRedraw();
            };
            Action act2 = delegate ()
            {
                paddingTop = oldPadding;
                Handle.DispatchRedraw();
            };
            act();
            ActionStack.Push(act, act2, true);
        }
        /// <summary>
        /// Same pattern as SetPaddingTop, applied to the bottom padding.
        /// </summary>
        public void SetPaddingBottom(int p)
        {
            if (paddingBottom == p)
                return;
            int oldPadding = paddingBottom;
            Action act = delegate ()
            {
                paddingBottom = p;
                Handle.DispatchRedraw();
            };
            Action act2 = delegate ()
            {
                paddingBottom = oldPadding;
                Handle.DispatchRedraw();
            };
            act();
            ActionStack.Push(act, act2, true);
        }
        /// <summary>
        /// Same pattern as SetPaddingTop, applied to the left padding.
        /// </summary>
        public void SetPaddingLeft(int p)
        {
            if (paddingLeft == p)
                return;
            int oldPadding = paddingLeft;
            Action act = delegate ()
            {
                paddingLeft = p;
                Handle.DispatchRedraw();
            };
            Action act2 = delegate ()
            {
                paddingLeft = oldPadding;
                Handle.DispatchRedraw();
            };
            act();
            ActionStack.Push(act, act2, true);
        }
        /// <summary>
        /// Same pattern as SetPaddingTop, applied to the right padding.
        /// </summary>
        public void SetPaddingRight(int p)
        {
            if (paddingRight == p)
                return;
            int oldPadding = paddingRight;
            Action act = delegate ()
            {
                paddingRight = p;
                Handle.DispatchRedraw();
            };
            Action act2 = delegate ()
            {
                paddingRight = oldPadding;
                Handle.DispatchRedraw();
            };
            act();
            ActionStack.Push(act, act2, true);
        }

        public Color GetColor()
        {
            return background.color;
        }
        public Color GetBorderColor()
        {
            return border.color;
        }
        public int GetBorderWidth()
        {
            // The border width is stored as a float and rounded to the nearest int here and in
            // GetFrameData.
            return Mathf.RoundToInt(border.BorderWidth);
        }
        public int GetPaddingTop()
        {
            return paddingTop;
        }
        public int GetPaddingBottom()
        {
            return paddingBottom;
        }
        public int GetPaddingLeft()
        {
            return paddingLeft;
        }
        public int GetPaddingRight()
        {
            return paddingRight;
        }

        /*
            Import frame data
        */
        public void Hydrate(FrameData f)
        {
            // Clears existing content first, then copies padding, colours and border width before
            // rebuilding the items.
            this.CaseContent.ClearContent();
            paddingBottom = f.paddingBottom;
            paddingLeft = f.paddingLeft;
            paddingRight = f.paddingRight;
            paddingTop = f.paddingTop;
            border.color = f.borderColor.GetColor();
            background.color = f.backgroundColor.GetColor();
            SetBorderWidth(f.borderWidth);

            // propsList collects every created item for link wiring and depth refresh.
            // tmpLinkedItems maps each linked id to the items that list it.
            List<ItemWrapper> propsList = new List<ItemWrapper>();

            Dictionary<string, List<Item>> tmpLinkedItems = new Dictionary<string, List<Item>>();
            foreach (AssetData assetData in f.assets)
            {
                // An asset whose source is not among the local assets is skipped, so it is dropped
                // from this case and from the next GetFrameData.
                if (AssetManager.instance.localAssetsDictionary.ContainsKey(assetData.sourceId))
                {
                    AssetItem assetItem = ItemWrapperFactory.GetAssetItem();
                    this.CaseContent.receiveAsset(assetItem);
                    assetItem.SetContent(assetData);
                    propsList.Add(assetItem);
                    assetItem.transform.SetParent(this.CaseContent.GetContentParent(), false);
                    ApplyTransformData(assetItem.GetComponent<RectTransform>(), assetData.transform);
                    if (assetData.linkedItemsIds != null && assetData.linkedItemsIds.Length > 0)
                    {
                        for (int i = 0; i < assetData.linkedItemsIds.Length; i++)
                        {
                            AddItemToDictionnary(tmpLinkedItems, assetData.linkedItemsIds[i], assetItem);
                        }
                    }
                    assetItem.gameObject.SetActive(true);
                }
            }
            foreach (TextData textData in f.texts)
            {
                TextItem textItem = ItemWrapperFactory.GetTextItem();
                this.CaseContent.receiveText(textItem);
                textItem.SetContent(textData);
                propsList.Add(textItem);
                textItem.transform.SetParent(this.CaseContent.GetContentParent(), false);
                ApplyTransformData(textItem.GetComponent<RectTransform>(), textData.transform);
                if (textData.linkedItemsIds != null && textData.linkedItemsIds.Length > 0)
                {
                    for (int i = 0; i < textData.linkedItemsIds.Length; i++)
                    {
                        AddItemToDictionnary(tmpLinkedItems, textData.linkedItemsIds[i], textItem);
                    }
                }
                textItem.gameObject.SetActive(true);
            }

            // Links are wired only after all items exist. For example, if asset A lists text T,
            // then the entry for T holds [A], and when T is reached A.AddLinkedItem(T) runs.
            foreach (ItemWrapper item in propsList)
            {
                if (item is Item itemObj && itemObj.ItemId != null)
                {
                    List<Item> itemsLinked = GetItemsFromDictionnary(tmpLinkedItems, itemObj.ItemId);
                    if (itemsLinked != null && itemsLinked.Count > 0)
                    {
                        itemsLinked.ForEach(itm => itm.AddLinkedItem(itemObj));
                    }
                }
            }
            // RefreshDepth is called on each item in ascending depth order, lowest first.
            propsList.OrderBy(item => item.GetDepth()).ToList().ForEach(item => item.RefreshDepth());
        }

        /// <summary>
        /// Creates the list the first time a key appears, so several items can link to the same id.
        /// </summary>
        private void AddItemToDictionnary(Dictionary<string, List<Item>> dic, string key, Item item)
        {
            if (!dic.ContainsKey(key))
            {
                dic.Add(key, new List<Item>());
            }
            dic[key].Add(item);
        }
        /// <summary>
        /// Returns null for an unknown key; the caller checks for null.
        /// </summary>
        private List<Item> GetItemsFromDictionnary(Dictionary<string, List<Item>> dic, string key)
        {
            if (dic.ContainsKey(key))
            {
                return dic[key];
            }
            return null;
        }

        /// <summary>
        /// Restores local scale, rotation, position and sizeDelta from the serialized transform.
        /// </summary>
        private void ApplyTransformData(RectTransform rect, TransformData t)
        {
            rect.localScale = t.scale.AsVector3();
            rect.localRotation = t.rotation.AsQuaternion();
            rect.localPosition = t.position.AsVector3();
            rect.sizeDelta = t.dimension.AsVector2();
        }

        public Vector2 GetPosition()
        {
            // Averages two vertices of the face. For example, (0,100) and (200,0) give (100,50).
            return (matchingFace.Up.V1.Position + matchingFace.Bottom.V2.Position) / 2;
        }

        /*
            Export frame data
        */
        public FrameData GetFrameData()
        {
            // The reverse of Hydrate. It builds new lists on every call, filled from each item's
            // GetData, and stores the case id as the node id.
            FrameData data = new FrameData();
            data.nodeId = id;

            data.paddingBottom = paddingBottom;
            data.paddingTop = paddingTop;
            data.paddingLeft = paddingLeft;
            data.paddingRight = paddingRight;

            data.borderColor = new ColorData(GetBorderColor());
            data.backgroundColor = new ColorData(background.color);
            data.borderWidth = Mathf.RoundToInt(border.BorderWidth);

            data.assets = new List<AssetData>();
            data.texts = new List<TextData>();

            foreach (AssetItem assetItem in this.CaseContent.AssetList)
                data.assets.Add(assetItem.GetData());

            foreach (TextItem textItem in this.CaseContent.TextList)
                data.texts.Add(textItem.GetData());
            return data;
        }
    }
}
