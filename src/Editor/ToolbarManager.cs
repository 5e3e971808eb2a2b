/*
 * Routes toolbar buttons and keyboard shortcuts to editor operations and keeps the toolbar in step
 * with what the editor has selected. The static Instance holds one manager. Awake registers the
 * undo, redo, save, delete, copy and paste shortcuts with InputManager and listens for
 * EditorManager focus changes. On each focus change, RefreshBarStatus picks a ToolBarMode from
 * what EditorManager returns and raises OnModeChanged, which ToolbarItem objects use to show or
 * hide themselves. Toolbar fields read the selected text item through GetNumeric, GetState and
 * GetColor and write it back through UpdateNumeric, UpdateState and UpdateColor. Numeric and
 * toggle writes push an undo step onto ActionStack; colour writes do not.
 */
using PELVOTIX.Editor.Disposition;
using PELVOTIX.Editor.Global;
using PELVOTIX.Editor.Interfaces;
using PELVOTIX.Navigation;
using PELVOTIX.Utilities;
using PELVOTIX.Utilities.Export;
using System;
using TMPro;
using UnityEngine;

namespace PELVOTIX.Editor
{
    public class ToolbarManager : MonoBehaviour
    {
        /// <summary>
        /// RefreshBarStatus chooses among DEFAULT, TEXT_VIEW, ITEM_VIEW and CASE_VIEW. PAINT_VIEW
        /// is not assigned anywhere in this class.
        /// </summary>
        public enum ToolBarMode
        {
            DEFAULT, CASE_VIEW, ITEM_VIEW, PAINT_VIEW, TEXT_VIEW
        }

        public delegate void ModeChange(ToolBarMode mode);
        /// <summary>
        /// The event is static, so listeners such as ToolbarItem subscribe without a reference to
        /// the manager. It fires after every RefreshBarStatus with the mode just computed.
        /// </summary>
        public static event ModeChange OnModeChanged;

        public enum DefaultAction
        {
            SAVE, DELETE, DOWNLOAD, EXPORT, BACKUP, UNDO, REDO, ADD_PAGE, ADD_CASE,
            ZOOM_IN, ZOOM_OUT, SHARE, MOVELEFT, MOVERIGHT
        }

        public enum CaseAction
        {
            SPLIT_H, SPLIT_V, PASTE, DRAW
        }
        public enum ItemAction
        {
            ROTATE_LEFT, ROTATE_RIGHT, MOVE_LAST, MOVE_BACKWARD, MOVE_UPWARD,
            MOVE_FRONT, MIRROR_X, MIRROR_Y, LOCK,COPY
        }
        public enum TextAction
        {
            ALIGN_CENTER, ALIGN_LEFT, ALIGN_RIGHT, ALIGN_JUSTIFY,
            BOLD, ITALIC, UNDERLINE, FONT, FONTSIZE, FONTCOLOR, FONTBACKGROUND
        }
        public enum FontProperty
        {
            Rubik, Open_Sans, Shadow_Into_Light_Two, Baloo_Bhaijaan, Bangers,
            Permanent_Marker, Acme, Caveat_Brush, Sigmar_One, ScottMcCloud, Japanese, Arabic
        }

        /// <summary>
        /// Alignment is compared with ITextItem.GetAlignement as an int, so member order is the
        /// code: ALIGN_LEFT 0, ALIGN_CENTER 1, ALIGN_RIGHT 2, ALIGN_JUSTIFY 3. TextAction lists the
        /// alignments in another order, so the two enums cannot be cast into each other.
        /// </summary>
        public enum AlignProperty
        {
            ALIGN_LEFT, ALIGN_CENTER, ALIGN_RIGHT, ALIGN_JUSTIFY
        }

        [SerializeField]
        public TMP_FontAsset[] Fonts;
        /// <summary>
        /// Holds DEFAULT, the enum's zero value, until Start runs the first RefreshBarStatus.
        /// </summary>
        private ToolBarMode currentMode;

        public ToolBarMode CurrentMode
        {
            get
            {
                return currentMode;
            }
        }

        //Color Fields
        [SerializeField]
        private ToolBarColorField FontColorField;
        [SerializeField]
        private ToolBarColorField BackGroundColorField;

        // Text dropdown menu
        [SerializeField]
        private ToolbarDropdownField FontField;
        [SerializeField]
        private ToolbarDropdownField FontSizeField;

        // Text option Field
        [SerializeField]
        private ToolBarBooleanField UnderLignedField;

        [SerializeField]
        private ToolBarBooleanField ItalicField;
        [SerializeField]
        private ToolBarBooleanField BoldField;
        [SerializeField]
        private ToolBarBooleanField CenterField;
        [SerializeField]
        private ToolBarBooleanField LeftField;
        [SerializeField]
        private ToolBarBooleanField RightField;
        [SerializeField]
        private ToolBarBooleanField JustifyField;

        [SerializeField]
        private ExportModal exportModalPrefab;
        [SerializeField]
        private ExportModal exportTabletPrefab;

        /// <summary>
        /// Set by the first manager to run Awake. Other classes, such as ToolBarNumericField and
        /// ToolbarItem, reach the manager through this field.
        /// </summary>
        public static ToolbarManager Instance;

        [SerializeField]
        private GameObject ToolBarText;

        void Awake()
        {
            // Destroy(this) removes only this component, not its GameObject, and only at the end
            // of the frame. Execution still continues to the subscriptions below.
            if (Instance != null)
            {
                Destroy(this);
            }
            else
            {
                Instance = this;
            }
            // Every focus change recomputes the mode, so the visible toolbar variant follows the
            // selection.
            EditorManager.OnFocusChanged += RefreshBarStatus;
            // Each shortcut calls the same ToolBarAction overloads used for the matching toolbar
            // action. Ctrl-style keys and buttons therefore share one code path per action.
            InputManager.Subscribe(delegate
            {
                ToolBarAction(DefaultAction.UNDO);
            }, InputManager.InputAction.Undo);

            InputManager.Subscribe(delegate
            {
                ToolBarAction(DefaultAction.REDO);
            }, InputManager.InputAction.Redo);

            InputManager.Subscribe(delegate
            {
                ToolBarAction(DefaultAction.SAVE);
            }, InputManager.InputAction.Save);

            InputManager.Subscribe(delegate
            {
                ToolBarAction(DefaultAction.DELETE);
            }, InputManager.InputAction.Delete);
            
            InputManager.Subscribe(delegate
            {
                // Copy goes to the ItemAction overload and acts on the selected asset item. Paste
                // goes to the CaseAction overload and acts on the selected case.
                ToolBarAction(ItemAction.COPY);
            }, InputManager.InputAction.Copy);
            
            InputManager.Subscribe(delegate
            {
                ToolBarAction(CaseAction.PASTE);
            }, InputManager.InputAction.Paste);
            //Subscribing to selection 
            EditorManager.OnTextSelected += UpdateCurrentItem;
        }

        private void OnDestroy()
        {
            // The focus and text-selection subscriptions are removed here; the input shortcuts
            // stay on InputManager's stacks, which pop only their top callback.
            EditorManager.OnFocusChanged -= RefreshBarStatus;
            EditorManager.OnTextSelected -= UpdateCurrentItem;
        }

        private void  RefreshBarStatus()
        {
            // Define which variant should show up
            currentMode = ToolBarMode.DEFAULT;

            // The checks run in order text, asset, case, so the first kind EditorManager returns
            // decides the mode. If a text item is returned, TEXT_VIEW wins even when an asset or
            // case is also available. If none is returned, the mode stays DEFAULT.
            if (EditorManager.Instance.Get<ITextItem>() != null)
            {
                currentMode = ToolBarMode.TEXT_VIEW;
            }
            else if (EditorManager.Instance.Get<IAssetItem>() != null)
            {
                currentMode = ToolBarMode.ITEM_VIEW;
            }
            else if(EditorManager.Instance.Get<ICaseItem>() != null)
            {
                currentMode = ToolBarMode.CASE_VIEW;
            }
            // Raised on every refresh, even when the mode is unchanged, so listeners must tolerate
            // repeated identical modes.
            OnModeChanged?.Invoke(CurrentMode);
        }

        
        /// <summary>
        /// Publishes an initial mode before any focus change happens. ToolbarItem.Start also reads
        /// CurrentMode directly, so items that start after this still get it.
        /// </summary>
        private void Start()
        {
            RefreshBarStatus();
        }

        public bool IsTextSelected()
        {
            // Unlike the getters below, this checks EditorManager.Instance for null, so toolbar
            // fields can call it before the editor exists.
            return EditorManager.Instance != null && EditorManager.Instance.Get<ITextItem>() != null;
        }

        public ITextItem GetCurrentTextItem()
        {
            return EditorManager.Instance.Get<ITextItem>();
        }

        public IAssetItem GetCurrentItem()
        {
            return EditorManager.Instance.Get<IAssetItem>();
        }

        /**
         * Execute the action specify in the parameter.
         */
        public void ToolBarAction(DefaultAction action)
        {
            switch (action)
            {
                case DefaultAction.SAVE:
                    PageEditor.instance.Save();
                    ToastManager.Toast(GameManager.Instance.GetTextForKey("TO_saved", null), ToastManager.ToastStyle.Classic);
                break;
                case DefaultAction.BACKUP:
                    ProjectItem.ExportLocalFile(ProjectManager.Instance.activeComicProject, null);
                break;
                case DefaultAction.DELETE:
                    // The object is captured before Delete runs, so the type test below still has
                    // it to inspect afterwards.
                    IDefaultItem deleted = EditorManager.Instance.GetCurrentObject();
                    deleted?.Delete();
                    // A case records its own deletion; an item's is recorded here, as one undo step.
                    if (deleted is IAssetItem)
                        ActionStack.Push();
                break;
                case DefaultAction.EXPORT:
                    ExportModal modal = Instantiate(exportModalPrefab);
                    // The modal is shown before SetPages, so the pages are handed to an instance
                    // that is already displayed.
                    ModalManager.ShowModal(modal.gameObject);
                    // We specify the task to execute depending the state of the editor
                    if(PageEditor.instance.CurrentState == PageEditor.EditorState.CASE)
                    {
                        // While editing a single case, the export also gets the focused case's id.
                        // This cast requires GetCurrentCase to return a WCase, or it throws
                        // InvalidCastException.
                        modal.SetPages(PageEditor.instance.GetAllPages(), ((WCase)EditorManager.Instance.GetCurrentCase()).id);
                    }
                    else
                    {
                        modal.SetPages(PageEditor.instance.GetAllPages());
                    }
                    break;
                case DefaultAction.UNDO:
                    ActionStack.Undo();
                break;
                case DefaultAction.REDO:
                    ActionStack.Redo();
                break;
                case DefaultAction.ADD_PAGE:
                    PageEditor.instance.CreatePage();
                break;
                case DefaultAction.ADD_CASE:
                    PageEditor.instance.NewCase();
                break;
                case DefaultAction.ZOOM_IN:
                    PageEditor.instance.ZoomIn();
                break;
                case DefaultAction.ZOOM_OUT:
                    PageEditor.instance.ZoomOut();
                break;
                case DefaultAction.SHARE:
                    // Share builds a fresh instance of the same export prefab but calls the
                    // SetPages overload that takes a bool.
                    ExportModal modal2 = Instantiate(exportModalPrefab);
                    ModalManager.ShowModal(modal2.gameObject);
                        modal2.SetPages(PageEditor.instance.GetAllPages(), true);
                break;
                case DefaultAction.MOVELEFT:
                    // Pages move only in the EDITION_PROJECT step. In any other step, MOVELEFT
                    // does nothing.
                    if (Navigation.StateManager.Instance.GetCurrentStep() == Navigation.StateManager.ProjectCreationStep.EDITION_PROJECT)
                    {
                        foreach (PageProjectViewItem item in PageProjectViewList.Instance.Items)
                        {
                            if (item.isSelected)
                            {
                                PageEditor.instance.MovePageLeft(item.Data);
                                // Only the first selected page in list order moves. This break
                                // leaves the foreach, not the switch.
                                break;
                            }
                        }
                    }
                    break;
                case DefaultAction.MOVERIGHT:
                    // Mirrors MOVELEFT: only in EDITION_PROJECT, and only the first selected page
                    // is moved right.
                    if (Navigation.StateManager.Instance.GetCurrentStep() == Navigation.StateManager.ProjectCreationStep.EDITION_PROJECT)
                    {
                        foreach (PageProjectViewItem item in PageProjectViewList.Instance.Items)
                        {
                            if (item.isSelected)
                            {
                                PageEditor.instance.MovePageRight(item.Data);
                                break;
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Each case acts on the focused case item. When EditorManager returns no case, the
        /// null-conditional call makes the action do nothing.
        /// </summary>
        public void ToolBarAction(CaseAction action)
        {
            switch (action)
            {
                case CaseAction.SPLIT_H:
                {
                    EditorManager.Instance.Get<ICaseItem>()?.SplitH();
                    break;
                }
                case CaseAction.SPLIT_V:
                {
                    EditorManager.Instance.Get<ICaseItem>()?.SplitV();
                    break;
                }
                case CaseAction.PASTE:
                {
                    EditorManager.Instance.Get<ICaseItem>()?.Paste();
                    break;
                }
                case CaseAction.DRAW:
                {
                    EditorManager.Instance.Get<ICaseItem>()?.Draw();
                    break;
                }
            }
        }
        /// <summary>
        /// Acts on the focused asset item and does nothing when none is returned. Enum and method
        /// names differ: MOVE_BACKWARD calls MoveBack, MOVE_UPWARD calls MoveFront and MOVE_FRONT
        /// calls MoveFirst.
        /// </summary>
        public void ToolBarAction(ItemAction action)
        {
            switch (action)
            {
                case ItemAction.ROTATE_LEFT:
                {
                    EditorManager.Instance.Get<IAssetItem>()?.RotateLeft();
                        break;
                }
                case ItemAction.ROTATE_RIGHT:
                {
                    EditorManager.Instance.Get<IAssetItem>()?.RotateRight();
                        break;
                }
                case ItemAction.MOVE_LAST:
                {
                    EditorManager.Instance.Get<IAssetItem>()?.MoveLast();
                        break;
                }
                case ItemAction.MOVE_BACKWARD:
                {
                    EditorManager.Instance.Get<IAssetItem>()?.MoveBack();
                        break;
                }
                case ItemAction.MOVE_UPWARD:
                {
                    EditorManager.Instance.Get<IAssetItem>()?.MoveFront();
                        break;
                }
                case ItemAction.MOVE_FRONT:
                {     
                    EditorManager.Instance.Get<IAssetItem>()?.MoveFirst();
                        break;
                }
                case ItemAction.MIRROR_X:
                {
                    EditorManager.Instance.Get<IAssetItem>()?.MirrorX();
                        break;
                }
                case ItemAction.MIRROR_Y:
                {
                    EditorManager.Instance.Get<IAssetItem>()?.MirrorY();
                        break;
                }
                case ItemAction.LOCK:
                {
                    EditorManager.Instance.Get<IAssetItem>()?.Lock();
                        break;
                }
                case ItemAction.COPY:
                {
                    EditorManager.Instance.Get<IAssetItem>()?.Copy();
                        break;
                }
            }
        }

        public void ToolBarAction(TextAction action)
        {
            switch (action)
            {
                case TextAction.ALIGN_CENTER:
                {
                    break;
                }
                case TextAction.ALIGN_LEFT:
                {
                    break;
                }
                case TextAction.ALIGN_RIGHT:
                {
                    break;
                }
                case TextAction.ALIGN_JUSTIFY:
                {
                    break;
                }
                case TextAction.BOLD:
                {
                    break;
                }
                case TextAction.ITALIC:
                {
                    break;
                }
                case TextAction.UNDERLINE:
                {
                    break;
                }
                case TextAction.FONT:
                {
                    break;
                }
                case TextAction.FONTSIZE:
                {
                    break;
                }
                case TextAction.FONTCOLOR:
                {
                    break;
                }
                case TextAction.FONTBACKGROUND:
                    break;
            }
        }


        /**
         * Return the numeric value of the current selected item for a given action.
         * Return -1 if the action does not handle an integer.
         */
        public int GetNumeric(TextAction action)
        {
            // The item is used without a null check, so callers must make sure a text item is
            // selected, as ToolBarNumericField does with IsTextSelected.
            ITextItem item = GetCurrentTextItem();

            switch (action)
            {
                case TextAction.FONT:
                {
                    return item.GetFont();
                }
                case TextAction.FONTSIZE:
                {
                    return item.GetFontSize();
                }
            }
            // Any action other than FONT and FONTSIZE, for example BOLD, falls through to -1.
            return -1;
        }

        public void UpdateNumeric(int value, TextAction action)
        {
            ITextItem item = GetCurrentTextItem();

            // Unlike GetNumeric, this tolerates having no selected text item and then changes
            // nothing.
            if (item != null)
            {
                switch (action)
                {
                    case TextAction.FONT:
                    {
                        // The value is written only when it differs. Re-entering 14 when the size
                        // is already 14 therefore pushes no empty undo step.
                        if(item.GetFont() != value)
                        {
                            item.ChangeFont(value);
                            // Each accepted change becomes its own undo entry, right after the
                            // item has been modified.
                            ActionStack.Push(null, null, true);
                        }
                        break;
                    }
                    case TextAction.FONTSIZE:
                    {
                        if (item.GetFontSize() != value)
                        {
                            item.ChangeFontSize(value);
                            ActionStack.Push(null, null, true);
                        }
                        break;
                    }
                }
            }
        }

        public bool GetState(TextAction action)
        {
            // Like GetNumeric, this dereferences the current text item, so a text item must be
            // selected.
            ITextItem item = GetCurrentTextItem();
            switch (action)
            {
                case TextAction.ALIGN_CENTER:
                {
                    return item.GetAlignement() == (int)AlignProperty.ALIGN_CENTER;
                }
                case TextAction.ALIGN_LEFT:
                {
                    return item.GetAlignement() == (int)AlignProperty.ALIGN_LEFT;
                }
                case TextAction.ALIGN_RIGHT:
                {
                    return item.GetAlignement() == (int)AlignProperty.ALIGN_RIGHT;
                }

                case TextAction.ALIGN_JUSTIFY:
                {
                    return item.GetAlignement() == (int)AlignProperty.ALIGN_JUSTIFY;
                }

                case TextAction.BOLD:
                {
                    return item.GetBold();
                }
                case TextAction.ITALIC:
                {
                    return item.GetItalic();
                }
                case TextAction.UNDERLINE:
                {
                    // UNDERLINE is reported from the item's emphasized flag, and UpdateState
                    // writes the same flag.
                    return item.GetEmphasized();
                }
                case TextAction.FONTBACKGROUND:
                {
                    // FONTBACKGROUND, like FONT, FONTSIZE and FONTCOLOR, has no boolean state and
                    // ends at the false below.
                    break;
                }
            }
            return false;
        }

        public delegate void needRefresh();

        /// <summary>
        /// Static event raised at the end of every UpdateLockState call, whether the item was
        /// locked or unlocked.
        /// </summary>
        public static event needRefresh LockUpdate;

        public void UpdateLockState(bool state)
        {
            // Requires a selected asset item, because the result of GetCurrentItem is used
            // directly.
            GetCurrentItem().SetIsLocked(state);
            //invoking refresh to send asset list to front
            if (state)
            {

                // Locking refreshes the display of the case content and moves focus from the item
                // to the case containing it. Unlocking leaves both untouched.
                CaseAssetDisplay.CallRefresh(CaseAssetDisplay.GetCaseContent(CaseSelector.Instance.CurrentItem));
                CaseSelector.Instance.FocusItem(CaseSelector.Instance.GetParentCase(CaseSelector.Instance.CurrentItem), false);
            }
            LockUpdate();
        }

        public void UpdateState(bool state, TextAction action)
        {
            // As with the getters, the current text item is dereferenced without a check in every
            // branch.
            ITextItem item = GetCurrentTextItem();
            switch (action)
            {
                case TextAction.ALIGN_CENTER:
                {
                    // An alignment acts only when switched on and different from the current one.
                    // Turning the active alignment off leaves the text unchanged, so some
                    // alignment stays set.
                    if (state && item.GetAlignement() != (int)AlignProperty.ALIGN_CENTER)
                    {
                        LeftField.ChangeDisplay(false);
                        RightField.ChangeDisplay(false);
                            // JustifyField is checked before use, so the justify button may be
                            // left unassigned. Left, Right and Center fields are used unchecked
                            // and must be assigned.
                            if (JustifyField)
                                JustifyField.ChangeDisplay(false);
                        
                        item.ChangeAlignement((int)AlignProperty.ALIGN_CENTER);
                        ActionStack.Push(null, null, true);
                    }
                    break;
                }
                case TextAction.ALIGN_LEFT:
                {
                    if (state && item.GetAlignement() != (int)AlignProperty.ALIGN_LEFT)
                    {
                        RightField.ChangeDisplay(false);
                            if (JustifyField)
                                JustifyField.ChangeDisplay(false);
                        CenterField.ChangeDisplay(false);

                        item.ChangeAlignement((int)AlignProperty.ALIGN_LEFT);
                        ActionStack.Push(null, null, true);
                    }
                    break;
                }
                case TextAction.ALIGN_RIGHT:
                {
                    if (state && item.GetAlignement() != (int)AlignProperty.ALIGN_RIGHT)
                    {
                        LeftField.ChangeDisplay(false);
                        if(JustifyField)
                            JustifyField.ChangeDisplay(false);
                        CenterField.ChangeDisplay(false);

                        item.ChangeAlignement((int)AlignProperty.ALIGN_RIGHT);
                        ActionStack.Push(null, null, true);
                    }
                    break;
                }

                case TextAction.ALIGN_JUSTIFY:
                {
                    // The justify branch never touches JustifyField itself, so it works whether
                    // that field is assigned or not.
                    if (state && item.GetAlignement() != (int)AlignProperty.ALIGN_JUSTIFY)
                    {
                        LeftField.ChangeDisplay(false);
                        RightField.ChangeDisplay(false);
                        CenterField.ChangeDisplay(false);

                        item.ChangeAlignement((int)AlignProperty.ALIGN_JUSTIFY);
                        ActionStack.Push(null, null, true);
                    }
                    break;
                }
                case TextAction.BOLD:
                {
                    // A toggle writes and pushes an undo step only when the requested state
                    // differs from the current one. Setting bold to true on bold text does
                    // nothing.
                    if(item.GetBold() != state)
                    {
                        item.ToggleBold(state);
                        ActionStack.Push(null, null, true);
                    }
                    break;
                }

                case TextAction.ITALIC:
                {
                    if(item.GetItalic() != state)
                    {
                        item.ToggleItalic(state);
                        ActionStack.Push(null, null, true);
                    }
                    break;
                }

                case TextAction.UNDERLINE:
                {
                    if (item.GetEmphasized() != state)
                    {
                        item.ToggleEmphasized(state);
                        ActionStack.Push(null, null, true);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// FONTCOLOR and FONTBACKGROUND read the item's colours. Any other action returns black. A
        /// text item must be selected.
        /// </summary>
        public Color GetColor(TextAction action)
        {
            ITextItem item = GetCurrentTextItem();
            if (action == TextAction.FONTCOLOR)
            {
                return item.GetColor();
            }
            if (action == TextAction.FONTBACKGROUND)
            {
                return item.GetBackgroundColor();
            }
            return Color.black;
        }
        
        public void UpdateColor(Color value, TextAction action)
        {
            ITextItem item = GetCurrentTextItem();

            // Colour changes are applied only when a text item exists and the colour actually
            // differs. No undo step is pushed here, unlike the numeric and toggle setters.
            if (action == TextAction.FONTCOLOR && item != null && value != item.GetColor())
            {
                item.ChangeColor(value);
            }
            if (action == TextAction.FONTBACKGROUND && item != null && value != item.GetBackgroundColor())
            {
                item.ChangeBackgroundColor(value);
            }
        }

        private void UpdateCurrentItem(ITextItem currentItem)
        {
        }
    }
}
