/*
 * Sits between the side-bar fields and the edited data. Fields read values through GetNumeric and
 * GetColor and write through UpdateNumeric and UpdateColor. These methods route each setting
 * either to the case item focused in EditorManager or to the page editor. On every editor focus
 * change the panel recomputes whether a case is focused, raises OnModeChanged so the fields
 * refresh, and locks the case dropdowns when no case is focused. Handle, gutter, page margin and
 * border width changes are pushed onto the action stack with an undo step. Padding and color
 * changes are applied directly without one.
 */
namespace PELVOTIX.Editor
{
    using System;

    using UnityEngine;
    using UnityEngine.UI;

    using PELVOTIX.Navigation;
    using PELVOTIX.Utilities;
    using PELVOTIX.UI;

    using PELVOTIX.Editor.Disposition;
    using PELVOTIX.Editor.Global;
    using PELVOTIX.Editor.Interfaces;

    public class PropertiesPanel : MonoBehaviour
    {
        /// <summary>
        /// CaseItemList is not touched by ResetProperties; the other three are locked and unlocked
        /// there.
        /// </summary>
        [SerializeField] private SideBarDropdown CaseItemList;
        [SerializeField] private SideBarDropdown CaseBorderProperties;
        [SerializeField] private SideBarDropdown CaseColor;
        [SerializeField] private SideBarDropdown CaseMargin;

        /// <summary>
        /// HandleFocusChange overwrites both flags on every focus change, starting in Start, so
        /// values set in the inspector do not last.
        /// </summary>
        [SerializeField] private bool CaseMode;
        [SerializeField] private bool AssetMode;

        public enum PropertiesMode
        {
            DEFAULT,
            CASE_VIEW
        }

        public enum ColorSettings
        {
            BORDER_COLOR,
            PAGE_COLOR,
            CASE_COLOR
        }

        public enum NumericSettings
        {
            ENABLE_HANDLE,
            GUTTER_WIDTH,
            PAGE_LEFT,
            PAGE_BOTTOM,
            PAGE_RIGHT,
            PAGE_TOP,
            BORDER_WIDTH,
            CASE_LEFT,
            CASE_BOTTOM,
            CASE_RIGHT,
            CASE_TOP
        }

        private PropertiesMode currentMode;
        public PropertiesMode CurrentMode
        {
            get => currentMode;
        }

        // props

        private ICaseItem CurrentCase
        {
            get => EditorManager.Instance.Get<ICaseItem>();
        }

        private ProjectManager pm;

        // singleton

        public static PropertiesPanel Instance;

        // events

        public delegate void FocusChanged(PropertiesMode mode);
        /// <summary>
        /// Raised with CASE_VIEW when a case is focused and DEFAULT otherwise; each SideBarField
        /// subscribes to it in Awake.
        /// </summary>
        public static event FocusChanged OnModeChanged;

        // methodes

        #region Data Getters

        public float GetNumeric(NumericSettings type)
        {
            // Case settings fall back to 1 when no case is focused, while page settings always
            // read the page editor. ENABLE_HANDLE maps the toggle to 1 or 0, which
            // SideBarBooleanField compares against 1.
            switch (type)
            {
                case NumericSettings.BORDER_WIDTH:
                    return CurrentCase?.GetBorderWidth() ?? 1;
                case NumericSettings.CASE_LEFT:
                    return CurrentCase?.GetPaddingLeft() ?? 1;
                case NumericSettings.CASE_BOTTOM:
                    return CurrentCase?.GetPaddingBottom() ?? 1;
                case NumericSettings.CASE_RIGHT:
                    return CurrentCase?.GetPaddingRight() ?? 1;
                case NumericSettings.CASE_TOP:
                    return CurrentCase?.GetPaddingTop() ?? 1;
                case NumericSettings.ENABLE_HANDLE:
                    return PageEditor.instance.isToggle ? 1 : 0;
                case NumericSettings.GUTTER_WIDTH:
                    return PageEditor.instance.GutterWidth;
                case NumericSettings.PAGE_LEFT:
                    return PageEditor.instance.MarginLeft;
                case NumericSettings.PAGE_BOTTOM:
                    return PageEditor.instance.MarginBottom;
                case NumericSettings.PAGE_RIGHT:
                    return PageEditor.instance.MarginRight;
                case NumericSettings.PAGE_TOP:
                    return PageEditor.instance.MarginTop;
            }

            // Reached only for values outside the enum, since every NumericSettings member has a
            // case above.
            return 1;
        }

        public Color GetColor(ColorSettings type)
        {
            // Without a focused case, both case colors read as gray.
            switch (type)
            {
                case ColorSettings.BORDER_COLOR:
                    return CurrentCase?.GetBorderColor() ?? Color.gray;
                case ColorSettings.PAGE_COLOR:
                    return PageEditor.instance.PageColor;
                case ColorSettings.CASE_COLOR:
                    return CurrentCase?.GetColor() ?? Color.gray;
            }

            return Color.gray;
        }

        #endregion

        #region Data Callback

        public void UpdateNumeric(int i, NumericSettings type)
        {
            // Each undoable case only builds a task that applies i and a cancel that restores the
            // value read now, so those reads see the state before the change. For example, with
            // gutter 10 and i = 12, prevGutter captures 10, the task sets 12 and the cancel sets
            // 10.
            Action task = null;
            Action cancel = null;

            switch (type)
            {
                case NumericSettings.ENABLE_HANDLE:
                    task = () =>
                    {
                        PageEditor.instance.EnableHandle(i == 1);
                    };
                    // The cancel sets the opposite of the requested state rather than a stored
                    // previous value.
                    cancel = () =>
                    {
                        PageEditor.instance.EnableHandle(i != 1);
                    };
                    break;
                case NumericSettings.GUTTER_WIDTH:
                    int prevGutter = PageEditor.instance.GutterWidth;
                    task = () =>
                    {
                        PageEditor.instance.SetGutterWidth(i);
                    };
                    cancel = () =>
                    {
                        PageEditor.instance.SetGutterWidth(prevGutter);
                    };
                    break;
                case NumericSettings.PAGE_LEFT:
                    int prevLeft = PageEditor.instance.PageRenderer.MarginLeft;
                    task = () =>
                    {
                        PageEditor.instance.PageRenderer.MarginLeft = i;
                    };
                    cancel = () =>
                    {
                        PageEditor.instance.PageRenderer.MarginLeft = prevLeft;
                    };
                    break;
                case NumericSettings.PAGE_BOTTOM:
                    int prevBottom = PageEditor.instance.PageRenderer.MarginBottom;
                    task = () =>
                    {
                        PageEditor.instance.PageRenderer.MarginBottom = i;
                    };
                    cancel = () =>
                    {
                        PageEditor.instance.PageRenderer.MarginBottom = prevBottom;
                    };
                    break;
                case NumericSettings.PAGE_RIGHT:
                    int prevRight = PageEditor.instance.PageRenderer.MarginRight;
                    task = () =>
                    {
                        PageEditor.instance.PageRenderer.MarginRight = i;
                    };
                    cancel = () =>
                    {
                        PageEditor.instance.PageRenderer.MarginRight = prevRight;
                    };
                    break;
                case NumericSettings.PAGE_TOP:
                    int prevTop = PageEditor.instance.PageRenderer.MarginTop;
                    task = () =>
                    {
                        PageEditor.instance.PageRenderer.MarginTop = i;
                    };
                    cancel = () =>
                    {
                        PageEditor.instance.PageRenderer.MarginTop = prevTop;
                    };
                    break;
                case NumericSettings.BORDER_WIDTH:
                    if (CurrentCase != null)
                    {
                        int border = CurrentCase.GetBorderWidth();
                        // The focused case is captured now so that undo and redo act on this case
                        // even after focus moves elsewhere.
                        ICaseItem selectedCase = CurrentCase;
                        task = () =>
                        {
                            selectedCase.SetBorderWidth(i);
                        };
                        cancel = () =>
                        {
                            selectedCase.SetBorderWidth(border);
                        };
                    }
                    break;
                // Padding changes are applied at once and leave task null, so no action is pushed
                // for them.
                case NumericSettings.CASE_TOP:
                    CurrentCase?.SetPaddingTop(i);
                    break;
                case NumericSettings.CASE_BOTTOM:
                    CurrentCase?.SetPaddingBottom(i);
                    break;
                case NumericSettings.CASE_RIGHT:
                    CurrentCase?.SetPaddingRight(i);
                    break;
                case NumericSettings.CASE_LEFT:
                    CurrentCase?.SetPaddingLeft(i);
                    break;
            }

            if (task != null)
            {
                // The change is applied once here and re-applied by next on redo. Both next and
                // prev call HandleFocusChange so the fields redisplay the value that results.
                task();
                Action next = () =>
                {
                    task();
                    HandleFocusChange();
                };
                Action prev = () =>
                {
                    cancel();
                    HandleFocusChange();
                };

                ActionStack.Push(next, prev, true);
            }
        }

        /// <summary>
        /// Colors are applied immediately with no undo entry; a case color change made with nothing
        /// focused is dropped.
        /// </summary>
        public void UpdateColor(Color c, ColorSettings type)
        {
            switch (type)
            {
                case ColorSettings.BORDER_COLOR:
                    if (CurrentCase != null)
                    {
                        CurrentCase.SetBorderColor(c);
                    }
                    break;
                case ColorSettings.PAGE_COLOR:
                    PageEditor.instance.PageColor = c;
                    break;
                case ColorSettings.CASE_COLOR:
                    if (CurrentCase != null)
                    {
                        CurrentCase.SetColor(c);
                    }
                    break;
            }
        }

        #endregion

        // Unity callbacks

        private void Awake()
        {
            // A duplicate destroys only this component, not its GameObject. It still subscribes
            // below, and its OnDestroy removes that subscription again.
            if(Instance != null)
            {
                Destroy(this);
            }
            else
            {
                Instance = this;
            }

            EditorManager.OnFocusChanged += HandleFocusChange;
        }

        private void OnDestroy()
        {
            EditorManager.OnFocusChanged -= HandleFocusChange;
        }

        private void Start()
        {
            pm = ProjectManager.Instance;
            
            // Runs once at start so the fields and locks match the current focus before any focus
            // change is raised.
            HandleFocusChange();
        }

        // Panels methodes

        private void HandleFocusChange()
        {
            CaseMode = EditorManager.Instance.Get<ICaseItem>() != null;
            AssetMode = EditorManager.Instance.Get<IAssetItem>() != null;

            // Listeners are notified before ResetProperties, so the fields refresh before the
            // dropdown locks change.
            currentMode = CaseMode ? PropertiesMode.CASE_VIEW : PropertiesMode.DEFAULT;
            OnModeChanged?.Invoke(currentMode);
            
            ResetProperties();
        }

        private void ResetProperties()
        {
            // Border properties stay locked for short projects even when a case is focused; the
            // color and margin groups depend only on case focus.
            CaseBorderProperties.SetLock(!CaseMode || ProjectManager.Instance.IsShortProject());
            CaseColor.SetLock(!CaseMode);
            CaseMargin.SetLock(!CaseMode);
        }
    }
}
