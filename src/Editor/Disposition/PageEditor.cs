/*
 * Drives the comic page editing view as a scene-wide singleton. It picks a single, multi or
 * infinite-scroll layout from the active project and loads a page into a PageRenderer that is
 * created on first use. It moves between home, page and case states and broadcasts each change
 * through OnNewEditorState. Case focus, zoom and scrolling are coordinated here: the ScrollRect is
 * locked while a case is focused, and the layout is resized with every zoom step. Keyboard case
 * navigation is attached only during the EDITION_PAGE step, and page switches, page creation and
 * navigation save the renderer's data before acting.
 */
using System;
using System.Collections.Generic;
using PELVOTIX.Editor.Global;
using PELVOTIX.Editor.Graph;
using PELVOTIX.Editor.Interfaces;
using PELVOTIX.Navigation;
using PELVOTIX.Scripting;
using PELVOTIX.Serialization;
using PELVOTIX.Utilities;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace PELVOTIX.Editor.Disposition
{
    /// <summary>
    /// Most callers reach it through the static instance set in Awake; page geometry getters read
    /// the live renderer when one exists and otherwise fall back to the serialized EditorSettings.
    /// </summary>
    public class PageEditor : MonoBehaviour
    {
        /// <summary> The different state the programm can be in. See <see cref="CurrentState"/> </summary>
        public enum EditorState { HOME, PAGE, CASE }

        /// <summary> The different view style the editor could be in. </summary>
        public enum EditorStyle { SINGLE_PAGE, MULTI_PAGE, INFINITE_PAGE }

        /// <summary> Delegate of redraw that activates those who are listening to it. </summary>
        public delegate void Redraw();

        /// <summary> Delegate of editor state that activates those who are listening to it. </summary>
        /// <param name="state"> Updated state of the editorState </param>
        public delegate void NewEditorState(EditorState state);

        /// <summary> Activates those who are subscribed to it. </summary>
        public event Redraw OnRedraw;

        /// <summary> Activates those who are subscribed to it whenever the editor state changes. </summary>
        public static event NewEditorState OnNewEditorState;

        [Header("Editor settings :")]
        [SerializeField] private EditorSettings defaultSettings;
        /// <summary>
        /// Prefab cloned by GetPageRenderer when no renderer is registered yet.
        /// </summary>
        [SerializeField] private PageRenderer pagePrefab;
        /// <summary>
        /// Overlay shown at most once per project load on desktop when there are no local assets;
        /// see HandleEmptyState.
        /// </summary>
        [SerializeField] private Utilities.EmptyState.EmptyEditorState emptyState;
        /// <summary>
        /// Scroll view whose position is recorded when a case is selected and whose scrolling is
        /// locked while in case mode.
        /// </summary>
        [SerializeField] private ScrollRect scroll;

        [Header("Page settings :")]
        [SerializeField, Range(0, 100)] private int gutterWidth = 25;
        /// <summary>
        /// Current scale factor; ZoomIn and ZoomOut keep it between 0.5 and 4 in steps of 0.25.
        /// </summary>
        [SerializeField] private float zoomStatus = 1.0f;
        /// <summary>
        /// Normalized vertical scroll recorded by SelectCase, where 1 is the top of the page.
        /// </summary>
        private float scrollStatus = 1.0f;

        //--------------------------------------------------
        public static PageEditor instance;

        /// <summary>
        /// True while handle mode is on; case selection stays disabled for as long as it is true.
        /// </summary>
        private bool toggle = false;
        /// <summary>
        /// Set by NotifyChanged and cleared by Save and SelectPage.
        /// </summary>
        private bool wasEdited = false;

        private EditorStyle currentStyle = EditorStyle.MULTI_PAGE;

        private WCase currentCase;
        /// <summary>
        /// Cached renderer for the open page; several members read this field directly, so it stays
        /// null until the PageRenderer getter first runs.
        /// </summary>
        private PageRenderer pageRenderer;
        private PageData currentPage;
        /// <summary>
        /// Every renderer created or adopted by the PageRenderer getter; allocated in Awake so the
        /// getter can run from then on.
        /// </summary>
        private List<PageRenderer> renderers;
        private HandleFactory handleFactory;
        /// <summary>
        /// LayoutElement on this object, resized on each zoom so the scroll content matches the
        /// scaled page.
        /// </summary>
        private LayoutElement layout;

        //--------------------------------------------------
        [Header("Mobile settings :")]
        [SerializeField] private CanvasGroup navigationButtons;
        [SerializeField] private Text navigationLabel;

        /// <summary>
        /// Keeps the empty-state overlay from reappearing after its first display; reset whenever a
        /// project is initialized.
        /// </summary>
        private bool alreadyShownEmptyState = false;
        /// <summary>
        /// Guards against registering the navigation input handlers twice.
        /// </summary>
        private bool isSubscribed;


        //--------------------------------------------------
        private System.Action callback;
        private EditorState currentState;
        /// <summary>
        /// Clipboard content for copy and paste; cleared together with dictionaryCopiedDepth
        /// whenever RefreshEditorStatus reloads a project.
        /// </summary>
        public GroupData CopiedElement;
        public Dictionary<string, int> dictionaryCopiedDepth;
        //--------------------------------------------------
        public static event PELVOTIX.Navigation.StateManager.StateChanged<EditorStyle> OnEditorStyleChanged;

        /// <summary> Current zoom the <see cref="PageEditor"/> is in. Default value is 1. </summary>
        public static float Zoom
        {
            get
            {
                // Falls back to 1 so static callers still get a usable scale before any editor
                // exists.
                if (instance != null)
                    return instance.zoomStatus;
                return 1f;
            }
        }
        /// <summary> Current zoom the <see cref="PageRenderer"/> of <see cref="PageEditor"/> is in. Default value is 1. </summary>
        public static float PageRenderZoom
        {
            get
            {
                // Reading PageRenderer may create a renderer; the value is the renderer's own
                // horizontal scale, not the zoomStatus that UpdateZoomStatus applies to this
                // object.
                if (instance != null && instance.PageRenderer != null)
                    return instance.PageRenderer.transform.localScale.x;

                return 1f;
            }
        }
        /// <summary>
        /// If true then we need to keep the selection, i.e., it's toggle on, else we can edit normally.
        /// </summary>
        public bool isToggle => toggle;
        /// <summary>
        /// Width, in pixel size, of the gutter.
        /// </summary>
        public int GutterWidth => pageRenderer != null ? pageRenderer.GutterWidth : DefaultSettings.gutterWidth;
        /// <summary>
        /// Width, in pixel size, of the left margin.
        /// </summary>
        public int MarginLeft => pageRenderer != null ? pageRenderer.MarginLeft : DefaultSettings.marginLeft;
        /// <summary>
        /// Width, in pixel size, of the right margin
        /// </summary>
        public int MarginRight => pageRenderer != null ? pageRenderer.MarginRight : DefaultSettings.marginRight;
        /// <summary>
        /// Works only in infinite-scroll projects: appends a cell below the current page, creates
        /// its view, redraws the handles and records an undo step. Any other format logs a message
        /// and returns without changes.
        /// </summary>
        public void NewCase()
        {
            if (ProjectManager.Instance.activeComicProject == null || ProjectManager.Instance.activeComicProject.format != ComicData.Format.INFINITE_SCROLLER)
            {
                Debug.Log("You tried to add a new case to a wrong type format. Either you don't have an active project, either you aren't in a infinite scroll project.");
                return;
            }
            CaseNode res = InsertNew(currentPage.graph);
            AddCase(res);
            Handle.DispatchRedraw();
            ActionStack.Push();
        }

        /// <summary>
        /// Builds a rectangle one default infinite-scroller cell high directly beneath the graph
        /// root and inserts it into graph. The root's bottom vertices are reused as its top corners
        /// so the two faces share an edge. Example: bottom corners at y = -1200 and a cell height
        /// of 400 give new bottom corners at y = -1600.
        /// </summary>
        public CaseNode InsertNew(PageGraph graph)
        {
            Vector2 cellSize = PageGenerator.GetDefaultSizeFromFormat(ComicData.Format.INFINITE_SCROLLER);

            Vertice botRight = graph.root.GetBottomRight();
            Vertice botLeft = graph.root.GetBottomLeft();

            Vertice newBottomRight = new Vertice(botRight.Position + (Vector3.down * cellSize.y));
            Vertice newBottomLeft = new Vertice(botLeft.Position + (Vector3.down * cellSize.y));

            Segment top = new Segment(botLeft, botRight);
            Segment left = new Segment(botLeft, newBottomLeft);
            Segment bottom = new Segment(newBottomLeft, newBottomRight);
            Segment right = new Segment(botRight, newBottomRight);

            CaseNode res = new CaseNode(new Face(top, left, bottom, right));
            graph.Insert(res);

            return res;
        }
        /// <summary>
        /// Like the other margin getters, this reads the field rather than the PageRenderer
        /// property, so asking for it never creates a renderer.
        /// </summary>
        public int MarginTop => pageRenderer != null ? pageRenderer.MarginTop : DefaultSettings.marginTop;
        /// <summary>
        /// Width, in pixel size, of the bottom margin.
        /// </summary>
        public int MarginBottom => pageRenderer != null ? pageRenderer.MarginBottom : DefaultSettings.marginBottom;
        /// <summary>
        /// Color of the page.
        /// </summary>
        public Color PageColor
        {
            get
            {
                if (pageRenderer != null)
                    return pageRenderer.PageColor;
                return DefaultSettings.pageColor;
            }
            set
            {
                // Without a renderer the new color is dropped, and the getter keeps returning the
                // default.
                if (pageRenderer != null)
                    pageRenderer.PageColor = value;
            }
        }
        /// <summary>
        /// Width, in pixel size, of the page.
        /// </summary>
        public float Width => pageRenderer != null ? pageRenderer.Width : DefaultSettings.width;
        /// <summary>
        /// Height, in pixel size, of the page.
        /// </summary>
        public float Height => pageRenderer != null ? pageRenderer.Height : DefaultSettings.height;

        /// <summary>
        /// The <see cref="PageRenderer"/> that portray the current page.
        /// </summary>
        public PageRenderer PageRenderer
        {
            get
            {
                // Resolves the renderer lazily: the first registered one is reused, otherwise a
                // new one is instantiated from the prefab and registered.
                if (pageRenderer == null)
                {
                    if (renderers.Count > 0)
                    {
                        pageRenderer = renderers[0];
                    }
                    else
                    {
                        pageRenderer = GetPageRenderer();
                        renderers.Add(pageRenderer);
                    }
                }
                return pageRenderer;
            }
        }

        public EditorSettings DefaultSettings =>
            defaultSettings;

        public EditorStyle CurrentStyle { get => currentStyle; private set => currentStyle = value; }

        public EditorState CurrentState => currentState;

        public float ScrollStatus { get => scrollStatus; set => scrollStatus = value; }

        /// <summary>
        /// Wake the <see cref="PageEditor"/>.
        /// If <see cref="PageEditor.instance"/> already exist, destroy the object, else register this as the instance.
        /// </summary>
        private void Awake()
        {
            // DestroyImmediate removes the duplicate at once, and the early return leaves
            // instance, layout and renderers as the first editor set them.
            if (instance != null)
            {
                DestroyImmediate(gameObject);
                return;
            }

            instance = this;
            layout = GetComponent<LayoutElement>();
            // Must exist before any code reads PageRenderer.
            renderers = new List<PageRenderer>();
        }

        /// <summary>
        /// Subscribes to the redraw, project initialization and step change events.
        /// </summary>
        public void Start()
        {
            handleFactory = HandleFactory.Instance;
            // Handles stay hidden until handle mode is switched on through ToggleHandles or
            // EnableHandle.
            handleFactory.gameObject.SetActive(false);

            Handle.OnRedrawAsked += HandleRedraw;
            // Kept in a field so OnDestroy can remove the same delegate; it reads the active
            // project at the moment the event fires, not when subscribing.
            callback = () => HandleProjectChanged(ProjectManager.Instance.activeComicProject);
            AssetManager.OnProjectInitialized += callback.Invoke;

            PELVOTIX.Navigation.StateManager.OnStepChanged += HandleStepChanged;
        }

        /// <summary>
        /// Attaches case navigation keys when entering EDITION_PAGE and detaches them on any other
        /// step. isSubscribed makes repeated notifications for the same side harmless.
        /// </summary>
        private void HandleStepChanged(StateManager.ProjectCreationStep newState)
        {
            if (newState != StateManager.ProjectCreationStep.EDITION_PAGE)
            {
                if (isSubscribed)
                {
                    isSubscribed = false;
                    InputManager.UnSubscribe(InputManager.InputAction.MoveRight);
                    InputManager.UnSubscribe(InputManager.InputAction.MoveLeft);
                    InputManager.UnSubscribe(InputManager.InputAction.MoveUp);
                    InputManager.UnSubscribe(InputManager.InputAction.MoveDown);
                    InputManager.UnSubscribe(InputManager.InputAction.Abort);
                }
            }
            else
            {
                if (isSubscribed)
                    return;

                isSubscribed = true;
                // Right and Down both advance to the next case, while Left and Up go back.
                InputManager.Subscribe(() =>
                    {
                        NextCase();
                    }, InputManager.InputAction.MoveRight);
                InputManager.Subscribe(() =>
                    {
                        NextCase();
                    }, InputManager.InputAction.MoveDown);
                InputManager.Subscribe(() =>
                    {
                        PreviousCase();
                    }, InputManager.InputAction.MoveLeft);
                InputManager.Subscribe(() =>
                    {
                        PreviousCase();
                    }, InputManager.InputAction.MoveUp);
                // Abort clears the focused case and returns to page view.
                InputManager.Subscribe(() =>
                    {
                        CaseSelector.Instance.FocusItem(null, false);
                        SelectCase(null);
                    }, InputManager.InputAction.Abort);
            }
        }

        private void Update()
        {
        }

        public void AddCase(WCase wCase)
        {
            PageRenderer?.AddCase(wCase);
        }

        private void OnDestroy()
        {
            // Removes the callback delegate that Start added.
            AssetManager.OnProjectInitialized -= callback.Invoke;
            Handle.OnRedrawAsked -= HandleRedraw;
            PELVOTIX.Navigation.StateManager.OnStepChanged -= HandleStepChanged;
        }

        private void HandleRedraw()
        {
            PageRenderer?.HandleRedraw();
        }

        /// <summary>
        /// Refreshes the editor when the initialized project is at an edition step.
        /// </summary>
        private void HandleProjectChanged(ComicData project)
        {
            // Lets the empty-state overlay show again for the newly initialized project.
            alreadyShownEmptyState = false;
            // creationStepState is stored as a number and cast to the step enum.
            StateManager.ProjectCreationStep newState = (StateManager.ProjectCreationStep)project.creationStepState;
            if (newState == StateManager.ProjectCreationStep.EDITION_PAGE || newState == StateManager.ProjectCreationStep.EDITION_PROJECT)
            {
                RefreshEditorStatus();
            }
        }

        public void RefreshEditorStatus()
        {
            if (ProjectManager.Instance.activeComicProject != null && ProjectManager.Instance.activeComicProject.pagesId != null)
            {
                // Short projects get a single page and infinite-scroller projects the endless
                // page; every other project uses the multi-page list.
                CurrentStyle = ProjectManager.Instance.IsShortProject() ? EditorStyle.SINGLE_PAGE : ProjectManager.Instance.activeComicProject.format == ComicData.Format.INFINITE_SCROLLER ? EditorStyle.INFINITE_PAGE : EditorStyle.MULTI_PAGE;
                OnEditorStyleChanged?.Invoke(CurrentStyle);

                ProjectManager.Instance.LoadPages();
                // A project with no pages cannot be edited, so it is closed and the user is
                // warned.
                if (ProjectManager.Instance.activeComicProject.Pages.Count <= 0)
                {
                    ProjectManager.Instance.CloseActiveProject();
                    ModalManager.Alert(() => { }, GameManager.Instance.GetTextForKey("ER_project_error"), GameManager.Instance.GetTextForKey("ER_project_description"), GameManager.Instance.GetTextForKey("Action_Understood").ToUpper());
                    return;
                }

                // The infinite and single styles open the first page directly; the multi-page
                // style only refreshes the page lists.
                if (CurrentStyle == EditorStyle.INFINITE_PAGE)
                    SelectPage(ProjectManager.Instance.activeComicProject.Pages[0]);

                if (CurrentStyle == EditorStyle.SINGLE_PAGE)
                {
                    SelectPage(ProjectManager.Instance.activeComicProject.Pages[0]);

                    if (GameManager.IsMobileVersion)
                    {
                        // Page navigation buttons are hidden and made inert for the PORTRAIT and
                        // MEME formats, and shown for every other format.
                        navigationButtons.alpha = ProjectManager.Instance.activeComicProject.format == ComicData.Format.PORTRAIT || ProjectManager.Instance.activeComicProject.format == ComicData.Format.MEME ? 0 : 1;
                        navigationButtons.interactable = ProjectManager.Instance.activeComicProject.format != ComicData.Format.PORTRAIT && ProjectManager.Instance.activeComicProject.format != ComicData.Format.MEME;
                        navigationButtons.blocksRaycasts = ProjectManager.Instance.activeComicProject.format != ComicData.Format.PORTRAIT && ProjectManager.Instance.activeComicProject.format != ComicData.Format.MEME;
                        RefreshMobileLabel();
                    }
                }

                if (CurrentStyle == EditorStyle.MULTI_PAGE)
                    RefreshList();

                // Clipboard content from the previous project is dropped.
                CopiedElement = null;
                dictionaryCopiedDepth = null;
            }
        }

        public Vector2 GetViewportSize()
        {
            // Uses the outline manager's rect size as the visible area.
            return ItemOutlineManager.Instance.GetComponent<RectTransform>().rect.size;
        }

        public void HandleEmptyState()
        {
            if (!GameManager.IsMobileVersion && emptyState != null)
            {
                // Moves the overlay onto the current renderer as its top child and stretches it to
                // fill the renderer by zeroing both offsets.
                emptyState.transform.SetParent(PageRenderer.transform);
                emptyState.transform.SetAsLastSibling();
                RectTransform editorStateRect = emptyState.GetComponent<RectTransform>();
                editorStateRect.offsetMax = Vector2.zero;
                editorStateRect.offsetMin = Vector2.zero;
                // Shown only when no local assets exist and it has not been shown yet. The flag is
                // set either way, so a later call never reopens it.
                emptyState.SetActive(AssetManager.instance.localAssetsDictionary.Count <= 0 && !alreadyShownEmptyState);
                alreadyShownEmptyState = true;
            }
        }

        /// <summary>
        /// Returns a new PageRenderer according to the default values specified in the <see cref="Editor.Disposition.EditorSettings"/>.
        /// </summary>
        private PageRenderer GetPageRenderer()
        {
            // Made the first child so it draws beneath its siblings, such as the empty-state
            // overlay.
            PageRenderer newRenderer = Instantiate(pagePrefab, transform);
            newRenderer.transform.SetSiblingIndex(0);
            newRenderer.transform.localScale = Vector3.one;
            newRenderer.transform.localPosition = Vector3.zero;

            SetGutterWidth(defaultSettings.gutterWidth);
            PageColor = defaultSettings.pageColor;

            RectTransform rect = newRenderer.GetComponent<RectTransform>();
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
            // Width and Height read DefaultSettings here, because the pageRenderer field is
            // assigned only after this method returns.
            rect.sizeDelta = new Vector2(Width, Height);

            return newRenderer;
        }

        /// <summary>
        /// Currently returns a 1f value but potentially can return another zoom value according to the current page dimensions.
        /// </summary>
        public float GetDefaultZoomStatus()
        {
            return 1f;
        }

        public float GetCurrentScroll()
        {
            // ScrollRect normalized values run from 0 at the bottom to 1 at the top.
            return scroll.normalizedPosition.y;
        }

        public void ScrollTo(float target)
        {
            // Keeps the view horizontally centered at 0.5 and sets only the vertical position.
            scroll.normalizedPosition = new Vector3(0.5f, target);
        }


        /// <summary>
        /// Focuses case c, or returns to page view when c is null. On the first selection the live
        /// scroll value is recorded; on later ones the value is derived from the case's vertical
        /// position. Example: Height 1000 and a case at y = -250 give 1 - 0.25 = 0.75.
        /// </summary>
        public void SelectCase(WCase c)
        {
            if (c != null)
            {
                if (currentCase == null)
                {
                    ScrollStatus = GetCurrentScroll();
                }
                else
                {
                    ScrollStatus = 1.0f - Mathf.Clamp01(-c.GetPosition().y / Height);
                }

                if (c != currentCase)
                {
                    // The PageRenderer getter in the receiver is evaluated first, so the
                    // pageRenderer field used in the argument is already set. The transition runs
                    // only when the target case actually changes.
                    PageRenderer.StartCoroutine(pageRenderer.TransitionToCase(c));
                    currentCase = c;
                }

                currentState = EditorState.CASE;
                OnNewEditorState?.Invoke(EditorState.CASE);

                // In case mode scrolling is locked: mobile disables the ScrollRect entirely, while
                // desktop stops both axes and keeps the scrollbars visible.
                if (GameManager.IsMobileVersion)
                {
                    scroll.enabled = false;
                }
                else
                {
                    scroll.vertical = false;
                    scroll.horizontal = false;
                    scroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.Permanent;
                    scroll.horizontalScrollbarVisibility = ScrollRect.ScrollbarVisibility.Permanent;
                }
            }
            else
            {
                // Leaving a case resets the zoom to the default and plays the transition back to
                // the full page.
                if (currentCase != null)
                {
                    UpdateZoomStatus(GetDefaultZoomStatus());
                    PageRenderer.StartCoroutine(pageRenderer.TransitionToCase(null));
                }

                currentCase = null;
                currentState = EditorState.PAGE;
                OnNewEditorState?.Invoke(EditorState.PAGE);

                if (GameManager.IsMobileVersion)
                {
                    scroll.enabled = true;
                }
                else
                {
                    scroll.vertical = true;
                    scroll.horizontal = true;
                    scroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHideAndExpandViewport;
                    scroll.horizontalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHideAndExpandViewport;
                }
            }
        }

        /// <summary>
        /// Walks res from last to first, so the returned views are in reverse order of res; one
        /// redraw follows the whole batch.
        /// </summary>
        public List<WCase> AddCases(List<CaseNode> res)
        {
            List<WCase> list = new List<WCase>();

            for (int i = res.Count - 1; i >= 0; i--)
            {
                list.Add(AddCase(res[i]));
            }

            Handle.DispatchRedraw();
            return list;
        }
        public void RemoveCase(WCase wCase)
        {
            PageRenderer?.RemoveCase(wCase);
        }

        public void ZoomIn()
        {
            // Example: zoom 3.9 goes to 4.15 and is capped at 4.
            float normalizedZoom = zoomStatus + 0.25f;
            normalizedZoom = Mathf.Min(normalizedZoom, 4f);
            UpdateZoomStatus(normalizedZoom);
        }

        public void ZoomOut()
        {
            // Example: zoom 0.6 goes to 0.35 and is raised to 0.5.
            float normalizedZoom = zoomStatus - 0.25f;
            normalizedZoom = Mathf.Max(normalizedZoom, 0.5f);
            UpdateZoomStatus(normalizedZoom);
        }

        /// <summary>
        /// Passes z to the global editor, scales this object and sets the layout's preferred size
        /// to the scaled page so the scroll content matches; an 800 by 1200 page at 1.5 asks for
        /// 1200 by 1800. The vertical scrollbar value is read first and written back after the
        /// resize, which keeps the view at the same relative position.
        /// </summary>
        public void UpdateZoomStatus(float z)
        {
            float scrollVal = scroll.verticalScrollbar.value;
            EditorManager.Instance.Zoom = z;
            zoomStatus = z;
            layout.preferredWidth = Width * zoomStatus;
            layout.preferredHeight = Height * zoomStatus;
            transform.localScale = Vector3.one * zoomStatus;
            scroll.verticalScrollbar.value = scrollVal;
        }

        public WCase AddCase(CaseNode node)
        {
            return PageRenderer?.AddCase(node);
        }

        /// <summary>
        /// Opens page p in the renderer, or goes back to the project home step when p is null.
        /// Leaving case mode first restores the page zoom and scrolling before the new page is
        /// drawn.
        /// </summary>
        public void SelectPage(PageData p)
        {

            if (p != null)
            {
                if (currentCase != null)
                {
                    SelectCase(null);
                }
                // The undo history is dropped only when a different page is loaded. The Push below
                // then records the freshly loaded page as the first undo entry.
                if (currentPage != p)
                    ActionStack.Clear();
                currentPage = p;
                PageRenderer.Hydrate(p, false);
                PagePreview.Instance?.Init(p);
                StateManager.Instance.GoToStep(StateManager.ProjectCreationStep.EDITION_PAGE);
                ActionStack.Push();
                wasEdited = false;
                currentState = EditorState.PAGE;
                OnNewEditorState?.Invoke(EditorState.PAGE);
                HandleEmptyState();

                // On mobile the first case in graph order gets focus, which expects the page to
                // hold at least one case.
                if (GameManager.IsMobileVersion)
                {
                    List<Guid> order = currentPage.graph.GetOrderedCase();
                    WCase wCase = PageRenderer.Cases.Find(frame => frame.id == order[0]);
                    CaseSelector.Instance.FocusItem(wCase, true);
                }
            }
            else
            {
                StateManager.Instance.GoToStep(StateManager.ProjectCreationStep.EDITION_PROJECT);
                currentState = EditorState.HOME;
                OnNewEditorState?.Invoke(EditorState.HOME);
            }
            // Both branches end by syncing the project view focus and refreshing the page lists.
            PageProjectViewList.Instance?.FocusPageData(p);
            RefreshList();
        }

        /// <summary>
        /// Rebuilds the preview from the project's first page and refreshes the side bar and
        /// project view lists. It does nothing without an active project or page list.
        /// </summary>
        public void RefreshList()
        {
            if (ProjectManager.Instance.activeComicProject != null && ProjectManager.Instance.activeComicProject.Pages != null && ProjectManager.Instance.activeComicProject.Pages[0] != null)
            {
                PagePreview.Instance?.Init(ProjectManager.Instance.activeComicProject.Pages[0]);

                PageSideBarList.Instance?.RefreshList();
                PageProjectViewList.Instance?.RefreshList();
            }
        }

        public void CreatePage()
        {
            System.Action task = () =>
            {
                PageData p = PageGenerator.GeneratePage(ProjectManager.Instance.activeComicProject.format);
                // The page is numbered before it is added, so it becomes the last page: with three
                // pages the new one gets 4.
                p.pageNumber = ProjectManager.Instance.activeComicProject.Pages.Count + 1;
                ProjectManager.Instance.AddPage(p);

                List<PageData> pages = new List<PageData>();
                pages.Add(p);
                // The list is refreshed and the page opened only after its thumbnail export
                // finishes.
                Utilities.Export.ExportManager.Instance.ExportPages(pages, Utilities.Export.ExportManager.Quality.THUMBNAIL, () =>
                    {
                        RefreshList();
                        SelectPage(p);
                    });
            };
            // With a page open, its changes are saved before the new page is created.
            if (currentPage != null)
            {
                SaveChangeBefore(task);
                return;
            }
            task();
        }

        public void MovePageLeft(PageData page)
        {
            // A page that is already first, or absent so that IndexOf gives -1, stays where it is.
            int pageNumber = ProjectManager.Instance.activeComicProject.Pages.IndexOf(page);
            if (pageNumber <= 0)
                return;
            ProjectManager.Instance.activeComicProject.Pages.RemoveAt(pageNumber);
            ProjectManager.Instance.activeComicProject.Pages.Insert(pageNumber - 1, page);
            RefreshList();
        }

        public void MovePageRight(PageData page)
        {
            int pageNumber = ProjectManager.Instance.activeComicProject.Pages.IndexOf(page);
            // The last page cannot move further right.
            if (pageNumber >= ProjectManager.Instance.activeComicProject.Pages.Count - 1)
                return;
            ProjectManager.Instance.activeComicProject.Pages.RemoveAt(pageNumber);
            ProjectManager.Instance.activeComicProject.Pages.Insert(pageNumber + 1, page);
            RefreshList();
        }

        /// <summary>
        /// Builds a rectangle without inserting it, centered horizontally on offset with its top
        /// edge at offset.y and extending size.y downward. A zero size means the whole page.
        /// Example: size 800 by 1200 with no offset gives corners at x = plus or minus 400 and y =
        /// 0 and -1200.
        /// </summary>
        public CaseNode CreateFullSizeCase(Vector2 size = new Vector2(), Vector3 offset = new Vector3())
        {
            if (size == new Vector2())
                size = new Vector2(Width, Height);
            if (offset == new Vector3())
                offset = Vector3.zero;

            Vertice A = new Vertice(Vector3.right * size.x / 2 + offset);
            Vertice B = new Vertice(Vector3.left * size.x / 2 + offset);

            Vertice C = new Vertice(Vector3.down * size.y + Vector3.right * size.x / 2 + offset);
            Vertice D = new Vertice(Vector3.down * size.y + Vector3.left * size.x / 2 + offset);

            Segment top = new Segment(B, A);
            Segment left = new Segment(B, D);
            Segment bottom = new Segment(D, C);
            Segment right = new Segment(A, C);

            return new CaseNode(new Face(top, left, bottom, right));
        }

        /// <summary>
        /// Focuses the case before the current one in graph order and stops at the first. With no
        /// current case the index counts as 0, and a current case missing from the order also falls
        /// back to the first case.
        /// </summary>
        public void PreviousCase()
        {
            List<Guid> order = currentPage.graph.GetOrderedCase();
            int currentIndex = EditorManager.Instance.GetCurrentCase() == null ? 0 : order.IndexOf(((WCase)EditorManager.Instance.GetCurrentCase()).id);
            if (currentIndex >= 0)
            {
                WCase wCase = PageRenderer.Cases.Find(frame => frame.id == order[Mathf.Max(0, currentIndex - 1)]);
                CaseSelector.Instance.FocusItem(wCase, false);
            }
            else
            {
                WCase wCase = PageRenderer.Cases.Find(frame => frame.id == order[0]);
                CaseSelector.Instance.FocusItem(wCase, false);
            }
            RefreshMobileLabel();
        }

        /// <summary>
        /// Mirror of PreviousCase that stops at the last case: with four cases and the current one
        /// at index 3, Min(3, 4) keeps index 3.
        /// </summary>
        public void NextCase()
        {
            List<Guid> order = currentPage.graph.GetOrderedCase();
            int currentIndex = EditorManager.Instance.GetCurrentCase() == null ? 0 : order.IndexOf(((WCase)EditorManager.Instance.GetCurrentCase()).id);
            if (currentIndex >= 0)
            {
                WCase wCase = PageRenderer.Cases.Find(frame => frame.id == order[Mathf.Min(order.Count - 1, currentIndex + 1)]);
                CaseSelector.Instance.FocusItem(wCase, false);
            }
            else
            {
                WCase wCase = PageRenderer.Cases.Find(frame => frame.id == order[0]);
                CaseSelector.Instance.FocusItem(wCase, false);
            }

            RefreshMobileLabel();
        }

        public void RefreshMobileLabel()
        {
            if (GameManager.IsMobileVersion)
            {
                List<Guid> order = currentPage.graph.GetOrderedCase();
                int currentIndice = EditorManager.Instance.GetCurrentCase() == null ? 0 : order.IndexOf(((WCase)EditorManager.Instance.GetCurrentCase()).id);
                // Shows a one-based position under the localized label, so the third of five cases
                // reads 3/5.
                navigationLabel.text = GameManager.Instance.GetTextForKey("SB_cases") + "\n" + (currentIndice + 1) + "/" + order.Count;
            }
        }

        /// <summary>
        /// Uses the field, so nothing changes until a renderer has been resolved.
        /// </summary>
        public void SetGutterWidth(int w)
        {
            pageRenderer?.SetGutterWidth(w);
        }

        /// <summary>
        /// Ask <see cref="Handle"/> to display them according to the new <see cref="Layout"/>.
        /// </summary>
        public void RedrawHandles()
        {
            PageRenderer.RedrawHandles();
        }

        /// <summary>
        /// Flips handle mode. Turning it on redraws the handles and drops case focus, and case
        /// selection is allowed only while handle mode is off.
        /// </summary>
        public void ToggleHandles()
        {
            toggle = !toggle;
            if (toggle)
            {
                RedrawHandles();
                CaseSelector.Instance.LooseFocus();
            }
            CaseSelector.SelectionEnable = !toggle;

            handleFactory.gameObject.SetActive(toggle);
        }

        /// <summary>
        /// Same as ToggleHandles but sets the mode explicitly, and also hides the empty-state
        /// overlay.
        /// </summary>
        public void EnableHandle(bool b)
        {
            toggle = b;
            if (toggle)
            {
                RedrawHandles();
                CaseSelector.Instance.LooseFocus();
            }
            if (emptyState != null)
                emptyState.Hide();
            CaseSelector.SelectionEnable = !toggle;

            handleFactory.gameObject.SetActive(toggle);
        }

        /// <summary>
        /// Page moves and going home run after a save through SaveChangeBefore, while case moves
        /// and page view act at once without saving. The page index comes from pageNumber and wraps
        /// around: with 3 pages, next from index 2 gives 0 and previous from index 0 gives (0 + 3 -
        /// 1) % 3 = 2.
        /// </summary>
        public void Navigate(PageNavigationButton.PageNavigationAction action)
        {
            int nbPages = ProjectManager.Instance.activeComicProject.Pages.Count;
            int currentPageIndex = currentPage.pageNumber - 1;
            // Defaults to doing nothing, so an action not handled below only saves.
            System.Action task = () => { };
            switch (action)
            {
                case PageNavigationButton.PageNavigationAction.NEXT_PAGE:
                    task = () =>
                    {
                        SelectPage(ProjectManager.Instance.activeComicProject.Pages[(currentPageIndex + 1) % nbPages]);
                    };
                    break;
                case PageNavigationButton.PageNavigationAction.PREVIOUS_PAGE:
                    task = () =>
                    {
                        SelectPage(ProjectManager.Instance.activeComicProject.Pages[(currentPageIndex + nbPages - 1) % nbPages]);
                    };
                    break;
                case PageNavigationButton.PageNavigationAction.HOME_PAGE:
                    task = () =>
                    {
                        EditorManager.Instance.LooseFocus();
                        currentState = EditorState.HOME;
                        OnNewEditorState?.Invoke(EditorState.HOME);
                        StateManager.Instance.GoToStep(StateManager.ProjectCreationStep.EDITION_PROJECT);
                    };
                    break;
                case PageNavigationButton.PageNavigationAction.NEXT_CASE:
                    NextCase();
                    return;
                case PageNavigationButton.PageNavigationAction.PREVIOUS_CASE:
                    PreviousCase();
                    return;
                case PageNavigationButton.PageNavigationAction.PAGE_VIEW:
                    CaseSelector.Instance.FocusItem(null, false);
                    SelectCase(null);
                    return;
            }
            SaveChangeBefore(task);
        }

        public void NotifyChanged()
        {
            wasEdited = true;
        }

        public void Export(string path = default)
        {
            if (currentPage != null)
            {
                ExportCurrentPage(path);
            }
            else
            {
                ExportAllPages(path);
            }
        }

        /// <summary>
        /// While a page or case is open, returns only that page, rebuilt from the renderer's live
        /// data; otherwise returns the project's stored page list.
        /// </summary>
        public List<PageData> GetAllPages()
        {
            if (currentPage != null)
            {
                if (currentState == EditorState.PAGE || currentState == EditorState.CASE)
                {
                    List<PageData> pages = new List<PageData>();
                    pages.Add(pageRenderer.GetPageData());
                    return pages;
                }
            }
            return ProjectManager.Instance.activeComicProject.Pages;
        }

        public void ExportCurrentPage(string path = default)
        {
            Utilities.Export.ExportManager.Instance.ExportPage(pageRenderer.GetPageData(), Utilities.Export.ExportManager.Quality.MEDIUM, path, false);
        }

        public void ExportAllPages(string path = default)
        {
            // The loading overlay stays up until the export callback reaches DoneGenerating.
            LoadingManager.Instance.SetLoadingStatus(true, () =>
            {
                Utilities.Export.ExportManager.Instance.ExportPages(ProjectManager.Instance.activeComicProject.Pages, Utilities.Export.ExportManager.Quality.MEDIUM, () => DoneGenerating(), path);
            });
        }

        /// <summary>
        /// Writes the renderer's data back to its page before saving the project, so the saved
        /// project includes edits not yet written back.
        /// </summary>
        public void Save()
        {
            pageRenderer?.SaveData();
            ProjectManager.Instance.SaveActiveProject();
            wasEdited = false;
        }

        /// <summary>
        /// Saves whether or not wasEdited is set, then runs task.
        /// </summary>
        public void SaveChangeBefore(System.Action task)
        {
            Save();
            task();
        }

        /// <summary>
        /// This method pre-cuts the page and give it the number of frame specified.
        /// </summary>
        /// <param name="nbFrames"></param>
        public void PreCutPage(int nbFrames)
        {
            // Splits the page into ceil(sqrt(nbFrames)) columns, then gives each loop step height
            // rows, plus one extra row for the first modulo steps. Example: 7 frames give 3
            // columns with height 2 and modulo 1, so rows 3, 2 and 2 sum to 7; 5 frames give 2, 2
            // and 1.
            int dCaseWidth = Mathf.CeilToInt(Mathf.Sqrt(nbFrames));
            // Starts from the first case in graph order.
            CaseNode pageCase = currentPage.graph.FindCaseById(currentPage.graph.GetOrderedCase()[0]);
            List<CaseNode> allCases = new List<CaseNode>();

            allCases.Add(pageCase);
            allCases.AddRange(pageCase.SplitV(dCaseWidth));


            int dCaseHeight;

            int height = Mathf.FloorToInt(nbFrames / dCaseWidth);
            int modulo = nbFrames % dCaseWidth;

            for (int i = 0; i < dCaseWidth; i++)
            {
                int remainder = i < modulo ? 1 : 0;

                dCaseHeight = height + remainder;
                // A step with a single row needs no horizontal split.
                if (dCaseHeight > 1)
                    allCases.AddRange(allCases[i].SplitH(dCaseHeight));
            }

            // The original case is removed so that only the pieces are handed to AddCases.
            allCases.Remove(pageCase);
            List<WCase> list = AddCases(allCases);

            // Brings the overlay back above the newly added cases.
            if (emptyState != null)
                emptyState.transform.SetAsLastSibling();
        }

        /// <summary>
        /// Closes the loading overlay opened by ExportAllPages.
        /// </summary>
        private void DoneGenerating()
        {
            LoadingManager.Instance.SetLoadingStatus(false);
        }
    }
}
