using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using PELVOTIX.Serialization;
using PELVOTIX.Utilities.Export;
using System.Collections;
using PELVOTIX.Editor.Graph;
using System.Collections.Generic;
using PELVOTIX.Utilities;
using PELVOTIX.Editor.Global;
using PELVOTIX.Navigation;

namespace PELVOTIX.Editor.Disposition {
    /// <summary>
    /// Draws one page from its PageData: owns the WCase list, keeps margins and gutter in sync with
    /// the graph, and drives zooming onto a panel and the panel-by-panel animation.
    /// </summary>
    public class PageRenderer : MonoBehaviour {
        public delegate void Redraw();
        public event Redraw OnRedraw;

        // Serialized form
        private PageData data;

        // Referenced Page data
        private PageGraph graph;
        private List<WCase> cases;
        [SerializeField]
        private Color pageColor, defaultColor;
        [SerializeField]
        private Image pageBackground; // For page format in image render
        private int marginLeft = 0, marginRight = 0, marginTop = 0, marginBottom = 0;

        [Header("Page settings :")]
        [SerializeField] [Range(0, 100)]
        private int gutterWidth = 10;

        [Header("Ratio :")]
        [SerializeField]
        private float width = 650f;
        [SerializeField]
        private float height = 800f;
        [SerializeField]
        private float zoomStatus = 1;

        private bool toggle = false;

        // External components
        private HandleFactory handleFactory;
        private LayoutElement layout;

        public bool isToggle { get { return toggle; } }

        public int GutterWidth { get { return gutterWidth; } }

        /// <summary>Gets or sets the pagecolor of the page by changing the background image</summary>
        public Color PageColor { 
            get { return pageColor; }
            set { 
                pageBackground.color = value;
                pageColor = value;
            }
        } 
        /// <summary>Base dimensions of a page</summary>
        public float Width {
            get {
                if(ProjectManager.Instance != null && ProjectManager.Instance.activeComicProject != null
                    && ProjectManager.Instance.activeComicProject.format == ComicData.Format.INFINITE_SCROLLER
                    && ProjectManager.Instance.activeComicProject.isOrientationVertical) {
                    return width;
                }
                return width;
            } 
            set { width = value; }
        }
        /// <summary>Base dimensions of a page</summary>
        public float Height {
            get { return height; }
            set { height = value; }
        }
        /// <summary>List of the WCases in this page</summary>
        public List<WCase> Cases { get { return cases; } }

        /// <summary>Left margin of the page</summary>
        public int MarginLeft { 
            get { return marginLeft; }
            set {
                marginLeft = value;
                RefreshMargins();
            }
        }
        /// <summary>Right margin of the page</summary>
        public int MarginRight { 
            get { return marginRight; }
            set {
                marginRight = value;
                RefreshMargins();
            }
        }
        /// <summary>Top margin of the page</summary>
        public int MarginTop { 
            get { return marginTop; }
            set {
                marginTop = value;
                RefreshMargins();
            }
        }
        /// <summary>Bottom margin of the page</summary>
        public int MarginBottom { 
            get { return marginBottom; }
            set {
                marginBottom = value;
                RefreshMargins();
            }
        }

        public void Awake() {
            layout = GetComponent<LayoutElement>();
            cases = new List<WCase>();
        }

        /// <summary>Refreshes the page layout and triggers hooked events</summary>
        public void HandleRedraw() {
            // Nothing is redrawn, resized or zoomed while no handler is hooked to OnRedraw.
            if(OnRedraw != null) {
                DrawLabel();    // Page subdiv identifiers

                // If it's infinite scroller, resize page according to content
                if(ProjectManager.Instance != null && ProjectManager.Instance.activeComicProject != null
                    && ProjectManager.Instance.activeComicProject.format == ComicData.Format.INFINITE_SCROLLER) {
                    if(ProjectManager.Instance.activeComicProject.isOrientationVertical) {
                        // Vertical infinite scroller: the page height follows the content, so it
                        // must be recomputed before sizeDelta is set below.
                        Height = Mathf.Abs(graph.root.GetBottomLeft().Position.y + graph.root.GetTopLeft().Position.y);    // Height is the height of all the subdiv + TopMargin (Which will always be positive since the page is built from top to bot)
                    }
                    else {
                        Width = Mathf.Abs(graph.root.GetTopLeft().Position.x - graph.root.GetTopRight().Position.x);    // Width is the width of all the subdiv + LeftMargin (Which will always be negative since the page is built from left to right)
                    }
                }

                // Size is applied after the infinite scroller adjustment so the RectTransform
                // matches the recomputed Width or Height.
                GetComponent<RectTransform>().sizeDelta = new Vector2(Width, Height);
                PageEditor.instance.UpdateZoomStatus(zoomStatus);
                OnRedraw();    // Cases borders
            }
        }

        // Dispose of cases
        private void ClearCases() {
            // Iterates backwards and unhooks each Redraw before the case goes back to the factory,
            // so a pooled case is no longer redrawn by this page.
            for (int i = cases.Count - 1; i >= 0; i--) {
                OnRedraw -= cases[i].Redraw;
                CaseFactory.ReturnCase(cases[i]);
            }
            cases.Clear();
        }

        public void RemoveCase(WCase wCase) {
            // Only the first frame with a matching node id is removed; the loop breaks right away
            // because the list was changed during enumeration.
            foreach(FrameData fr in data.frames) {
                if(fr.nodeId == wCase.id) {
                    data.frames.Remove(fr);
                    break;
                }
            }
            cases.Remove(wCase);
            CaseFactory.ReturnCase(wCase);
        }

        /// <summary>Plays a fullscreen animation of the comic page</summary>
        public void Animate(Action record, Action endRecording) {
            StartCoroutine(PlayAnimation(record, endRecording));
        }

        /// <summary>Add a WCase to this page using a caseNode as reference</summary>
        public WCase AddCase(CaseNode node) {

            WCase frame = CaseFactory.GetWCase();
            frame.transform.SetParent(transform, false);
            frame.transform.localScale = Vector3.one;
            // Hooked before Init so the case follows the next redraw; ClearCases unhooks it again.
            OnRedraw += frame.Redraw;
            if(!frame.gameObject.activeSelf) {
                frame.gameObject.SetActive(true);
            }
            // The factory may hand back a case that is already listed, so the check keeps Cases
            // free of duplicates.
            if(!Cases.Contains(frame)) {
                Cases.Add(frame);
            }
            frame.Init(node);
            return frame;
        }

        /// <summary>Iterate through the tree and assign a letter and number id to each case.</summary>
        /// <param name="rootLetter">The char id to start with</param>
        public void DrawLabel(int rootLetter = 0) { graph.root.DrawLabel(rootLetter, 0); }

        /// <summary>Refresh the generic margins based on the page previous size and new margins dimension</summary>
        public void RefreshMargins() {
            // Margins cannot be applied until a graph is set, so margin setters called earlier
            // only store the value.
            if(graph == null) return;
            
            // Each edge is pulled in by its margin minus half a gutter, e.g. gutter 10 and margin
            // 30 gives 25.
            float Left = -gutterWidth / 2f + MarginLeft;
            float Right = -gutterWidth / 2f + MarginRight;
            float Top = -gutterWidth / 2f + MarginTop;
            float Bot = -gutterWidth / 2f + MarginBottom;

            // The vertices that we want to change ...
            Vertice TopRight = new Vertice(Vector3.up * -Top / 2 + Vector3.right * (Width - Right) / 2);
            Vertice TopLeft = new Vertice(Vector3.up * -Top / 2 + Vector3.left * (Width - Left) / 2);
            Vertice BotRight = new Vertice(Vector3.down * (Height - Bot / 2) + Vector3.right * (Width - Right) / 2);
            Vertice BotLeft = new Vertice(Vector3.down * (Height - Bot / 2) + Vector3.left * (Width - Left) / 2);
            
            // Set right and left vertical ratios to be gutterWidth/2 apart from both ends (up and down) ...
            graph.root.InitRightRatios(0, 1, Handle.HandleType.VERTICAL);
            graph.root.UpdateLeft(TopLeft, graph.root.GetBottomRight(), Handle.HandleType.VERTICAL);
            graph.root.InitLeftRatios(0, 1, Handle.HandleType.VERTICAL);
            graph.root.UpdateRight(BotLeft, graph.root.GetTopRight(), Handle.HandleType.VERTICAL);

            // Set up and down horizontal ratios to be gutterWidth/2 apart from both ends (right and left)
            graph.root.InitRightRatios(0, 1, Handle.HandleType.HORIZONTAL);
            graph.root.UpdateLeft(TopLeft, graph.root.GetBottomRight(), Handle.HandleType.HORIZONTAL);
            graph.root.InitLeftRatios(0, 1, Handle.HandleType.HORIZONTAL);
            graph.root.UpdateRight(TopRight, graph.root.GetBottomLeft(), Handle.HandleType.HORIZONTAL);
            
            Handle.DispatchRedraw();
        }

        /// <summary>Update the referenced graph</summary>
        public void SetGraph(PageGraph newGraph) {
            data.graph = newGraph;
            graph = newGraph;
        }

        /// <summary>Set the gutter width and refresh the layout</summary>
        public void SetGutterWidth(int w) {
            gutterWidth = w;
            RefreshMargins();
        }

        /// <summary>Redraw the page handles</summary>
        public void RedrawHandles() {
            graph.root.DrawHandles();
        }

        /**
         * GETTERS and SETTERS
         */

        /// <summary>Get the page's graph</summary>
        /// <returns>PageGraph</returns>
        public PageGraph GetGraph() {
            return data.graph;
        }
        
        /// <summary>Extract data from from the page</summary>
        /// <returns>Serializable PageData</returns>
        public PageData GetPageData() {
            // A page without loaded data gets a fresh PageData numbered 0 so it can still be
            // saved.
            if(data == null) {
                data = new PageData();
                data.pageNumber = 0;
            }
            data.gutterWidth = gutterWidth;
            data.height = height;
            data.width = width;
            data.pageColor = new ColorData(pageColor);
            data.frames = GetFrameDatas();
            data.graph = graph;
            data.marginBottom = MarginBottom;
            data.marginLeft = MarginLeft;
            data.marginRight = MarginRight;
            data.marginTop = MarginTop;
                        
            return data;
        }

        /// <summary>Add a case to the page</summary>
        public void AddCase(WCase wcase) { cases.Add(wcase); }

        /// <summary>Hydrates page using a Serialized form</summary>
        /// <param name="p">Serialized data of the page</param>
        public void Hydrate(PageData p, bool keepOldReference = false) {
            // Clear most things
            ClearCases();
            // Handles of the previous graph are cleared before data may be replaced below.
            data?.graph?.root?.ClearHandles();

            // Update data reference
            if(!keepOldReference) { data = p; }

            // Update own values
            graph = p.graph;
            // Width and Height are set before the gutter and margins because RefreshMargins places
            // the corners from them.
            Width = p.width; Height = p.height;
            SetGutterWidth(p.gutterWidth);
            MarginBottom = p.marginBottom;
            MarginLeft = p.marginLeft;
            MarginRight = p.marginRight;
            MarginTop = p.marginTop;
            PageColor = p.pageColor.GetColor();

            // Placing UI components
            foreach(FrameData frame in p.frames) {
                // Every frame id is expected to exist in the graph; its case is created first,
                // then filled from the frame.
                AddCase(p.graph.FindCaseById(frame.nodeId))
                .Hydrate(frame);
            }

            // Resize page according to checks
            GetComponent<RectTransform>().sizeDelta = new Vector2(Width, Height);
            PageEditor.instance.UpdateZoomStatus(PageEditor.instance.GetDefaultZoomStatus());

            OnRedraw?.Invoke();
        }

        /// <summary>Extracts Serializable Case data from all cases part of the page</summary>
        /// <returns>Serializable FrameData[]</returns>
        private List<FrameData> GetFrameDatas() {
            List<FrameData> list = new List<FrameData>();
            foreach(WCase c in cases) {
                list.Add(c.GetFrameData());
            }
            return list;
        }

        /// <summary>Loads a binary saved Page's data using a id</summary>
        /// <param name="id">The id of the page</param>
        public void LoadData(Guid id) {
            PageData data;
            SerialisationManager.LoadBinary<PageData>(Path.Combine(GameManager.RootPath, id + ".pelvotix"), out data);
            Hydrate(data);
        }

        /// <summary>Save the current page as a binary using the ID</summary>
        public void SaveData() {
            List<PageData> target = new List<PageData>();
            target.Add(GetPageData());
            ExportManager.Instance.ExportPages(target, ExportManager.Quality.THUMBNAIL, PageEditor.instance.RefreshList, null, false);
        }

        /// <summary>Full screen display a case based on it's reference</summary>
        /// <param name="c">The WCase to display</param>
        /// <returns>The updated size of the page</returns>
        public Vector2 DisplayCaseFullScreen(WCase c) {
            Vector3 initialScale = transform.localScale;
            RectTransform parentRect = GetComponent<RectTransform>();

            if(c == null) {
                Debug.Log("There is a mismatch between ordered id lists and frame lists !");
                LoadingManager.Instance.SetLoadingStatus(false);
                return Vector2.zero;
            }

            // Scale that makes the case fill the page along one axis, e.g. a 200 wide case on a
            // 650 wide page gives 3.25; the smaller of x and y keeps the whole case visible.
            float x = 1 / (c.Rect.sizeDelta.x / parentRect.sizeDelta.x);
            float y = 1 / (c.Rect.sizeDelta.y / parentRect.sizeDelta.y);
            Vector3 finalScale = Mathf.Min(x, y) * Vector3.one;
            // Moves the scaled case centre to the origin, then shifts by half the page height.
            Vector3 finalPosition = -Vector3.Scale(finalScale, c.transform.localPosition) - Vector3.up * 0.5f * parentRect.sizeDelta.y;

            transform.localScale = finalScale;
            transform.localPosition = finalPosition;

            return c.Rect.sizeDelta * finalScale;
        }

        public void ClearCaseFilter() {
            foreach(WCase c in cases) {
                c.SetOpacity(1);
            }
        }

        public Vector2 DisplaySpecificCaseFullScreen(Guid caseId) {
            Vector3 initialScale = transform.localScale;
            RectTransform parentRect = GetComponent<RectTransform>();
            
            // All cases are hidden first so only the target stays visible once shown.
            foreach(WCase c in cases) {
                c.SetOpacity(0);
            }

            WCase targetCase = cases.Find( delegate(WCase frame) {
                return frame.id == caseId;
            });

            if(targetCase == null) {
                Debug.Log("There is a mismatch between ordered id lists and frame lists !");
                LoadingManager.Instance.SetLoadingStatus(false);
                return Vector2.zero;
            }
            float x = 1 / (targetCase.Rect.sizeDelta.x / parentRect.sizeDelta.x);
            float y = 1 / (targetCase.Rect.sizeDelta.y / parentRect.sizeDelta.y);
            float newScale = Mathf.Min(x, y);
            Vector3 finalScale = newScale * initialScale;
            Vector3 finalPosition = -Vector3.Scale(newScale * initialScale, targetCase.transform.localPosition);

            targetCase.SetOpacity(1);
            transform.localScale = finalScale;
            transform.localPosition = finalPosition;

            return targetCase.Rect.sizeDelta * finalScale;
        }

        public IEnumerator TransitionToCase(WCase target) {
            Vector3 initialScale = transform.localScale;
            RectTransform parentRect = GetComponent<RectTransform>();
            const float animationDuration = 0.2f;
            float scrollInitial = PageEditor.instance.GetCurrentScroll();

            Vector3 finalScale;
            Vector3 finalPosition;
            float scrollDestination;

            if(target != null) {
                // The case is fitted to a share of the viewport, leaving a border around it.
                float zoomFactor = GameManager.IsMobileVersion ? 0.92f / PageEditor.instance.GetDefaultZoomStatus() : 0.85f;
                Vector2 aim = PageEditor.instance.GetViewportSize() * zoomFactor;
                float x = 1 / (target.Rect.sizeDelta.x / aim.x);
                float y = 1 / (target.Rect.sizeDelta.y / aim.y);
                float newScale = Mathf.Min(x, y);
                scrollDestination = 1;  // Whole scrollable area is needed to show a single case
                finalScale = newScale * Vector3.one;
                finalPosition = -Vector3.Scale(newScale * Vector3.one, target.transform.localPosition) - Vector3.up * 0.5f * aim.y;
            }
            else {
                // With no target the page returns to unit scale, the origin and the editor's
                // stored scroll.
                scrollDestination = PageEditor.instance.ScrollStatus;
                finalScale = Vector3.one;
                finalPosition = Vector3.zero;
            }

            float t = 0;
            Vector3 initialPosition = transform.localPosition;
            while(t < animationDuration) {
                PageEditor.instance.ScrollTo(Mathf.Lerp(scrollInitial, scrollDestination, Mathf.SmoothStep(0, 1, t / animationDuration)));
                transform.localScale = Vector3.Lerp(initialScale, finalScale, Mathf.SmoothStep(0, 1, t / animationDuration));
                transform.localPosition = Vector3.Lerp(initialPosition, finalPosition, Mathf.SmoothStep(0, 1, t / animationDuration));
                t += Time.deltaTime;
                yield return null;
            }

            // Final values are set after the loop because t rarely lands exactly on the duration.
            transform.localScale = finalScale;
            transform.localPosition = finalPosition;
            PageEditor.instance.ScrollTo(scrollDestination);
        }

        public IEnumerator PlayAnimation(Action AnimationStarted, Action AnimationEnded) {
            // Waits for the end of the frame so the layout and size read below are current.
            yield return new WaitForEndOfFrame();
            Vector3 origin = transform.localPosition, scale = transform.localScale;
            const float caseDuration = 4f;
            const float animationDuration = 1;
            float t = 0f;
            AnimationStarted();

            foreach(WCase c in cases) {
                c.SetOpacity(0f);
            }
            
            RectTransform pr = GetComponent<RectTransform>();

            // Panel order follows the project's reading direction.
            List<Guid> orderedId = ProjectManager.Instance.activeComicProject.isReadingLeftToRigth ? data.graph.GetOrderedCase() : data.graph.GetRightOrderedCase();

            LoadingManager.Instance.SetLoadingProgress(0);

            
            for (int i = 0; i < orderedId.Count; i++) {
                WCase currentCase = cases.Find( delegate(WCase frame) {
                    return frame.id == orderedId[i];
                });

                // A panel id with no matching case stops the animation at once; AnimationEnded is
                // called and the transform is restored.
                if(currentCase == null) {
                    Debug.Log("There is a mismatch between ordered id lists and frame lists !");
                    LoadingManager.Instance.SetLoadingStatus(false);
                    AnimationEnded();
                    transform.localPosition = origin;
                    transform.localScale = scale;
                    yield break;
                }

                float x = 1 / (currentCase.Rect.sizeDelta.x / pr.sizeDelta.x);
                float y = 1 / (currentCase.Rect.sizeDelta.y / pr.sizeDelta.y);

                float newScale = Mathf.Min(x, y);
                Vector3 finalScale = newScale * scale;
                Vector3 finalPosition = -Vector3.Scale(newScale * scale, currentCase.transform.localPosition);

                Vector3 initialScale = transform.localScale, initialPosition = transform.localPosition;
                while(t < animationDuration) {
                    // Opacity reaches full in the first half of the transition because t is
                    // doubled.
                    currentCase.SetOpacity(Mathf.SmoothStep(0f, 1f, t * 2 / animationDuration));
                    // The first panel jumps straight to its framing, with no transition from the
                    // full page.
                    if(i == 0) {
                        transform.localScale = finalScale;
                        transform.localPosition = finalPosition;
                    }
                    else {
                        transform.localScale = Vector3.Lerp(initialScale, finalScale, Mathf.SmoothStep(0, 1, t / animationDuration)); 
                        transform.localPosition = Vector3.Lerp(initialPosition, finalPosition, Mathf.SmoothStep(0, 1, t / animationDuration));
                    }
                    t += Time.deltaTime;
                    yield return null;
                }

                currentCase.SetOpacity(1);
                t = 0;
                transform.localScale = finalScale;
                transform.localPosition = finalPosition;

                // Progress is reported before the hold, so the last panel reports (n-1)/n and
                // never 1.
                LoadingManager.Instance.SetLoadingProgress(i / (float) orderedId.Count);
                yield return new WaitForSeconds(caseDuration);
            }
            AnimationEnded();
            // The page transform is put back to its values from before the animation.
            transform.localPosition = origin;
            transform.localScale = scale;
            yield return null;
        }
    }
}
