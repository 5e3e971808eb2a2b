/*
 * Builds scene 1's editor screen in code: UI objects are created under the shared canvas, placed
 * by RectTransform anchors and offsets, and handed to the editor's components by field name or as
 * button listeners. Local helpers keep placement uniform: Area insets a rect by four margins, Ui
 * pins a fixed-size rect to one anchor point, and Button and Part add clickable and decorative
 * pieces. Prefabs for the page, a frame, a divider and the list items are configured once and
 * given to the factories and lists that spawn them. The page, project and composing areas use the
 * same margins, and each is masked to one creation step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELVOTIX.Editor;
using PELVOTIX.Editor.Disposition;
using PELVOTIX.Editor.Global;
using PELVOTIX.Editor.Interfaces;
using PELVOTIX.Navigation;
using PELVOTIX.UI;
using PELVOTIX.Utilities;
using PELVOTIX.Utilities.EmptyState;
using PELVOTIX.Utilities.Export;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;
using Step = PELVOTIX.Navigation.StateManager.ProjectCreationStep;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The page layout editor: the page view (a scroll view holding PageEditor, its
        /// page, case and handle factories), the project view of pages, the page side bar, the
        /// toolbar, the properties panel, the navigation buttons, the pre-cut dialog and the
        /// export renderer that writes the thumbnails.
        /// </summary>
        static void Build1_Editor(Settings settings)
        {
            var canvas = Wiring.Canvas;
            // anchorMin, anchorMax and pivot all take the same point, so pos is the pivot's offset
            // from that point of the parent and size is the absolute width and height; with anchor
            // (0, 1) and pos (70, -10), the top-left corner sits 70 right of and 10 below the
            // parent's top-left corner.
            RectTransform Ui(string name, Transform parent, Vector2 anchor, Vector2 pos, Vector2 size, params Type[] types)
            {
                var rt = (RectTransform)Wiring.Add(name, parent, types).transform;
                rt.anchorMin = rt.anchorMax = rt.pivot = anchor;
                rt.anchoredPosition = pos;
                rt.sizeDelta = size;
                return rt;
            }
            // Only the offsets are set, so the margins count from the anchors the rect already
            // has; left and bottom go into offsetMin, while right and top are negated into
            // offsetMax, so with anchors stretched over the parent Area(..., 220, 320, 70, 0)
            // leaves 220 free at the left, 320 at the right and 70 at the top.
            RectTransform Area(string name, Transform parent, float left, float right, float top, float bottom, params Type[] types)
            {
                var rt = (RectTransform)Wiring.Add(name, parent, types).transform;
                rt.offsetMin = new Vector2(left, bottom);
                rt.offsetMax = new Vector2(-right, -top);
                return rt;
            }
            // Every button is 50 by 50 and pinned to its parent's top-left corner, so pos is
            // measured from there; Distinct drops the repeated type when T is Button itself, and
            // onClick receives the new T so the listener can be a method of that component.
            T Button<T>(string name, Transform parent, Vector2 pos, Func<T, UnityAction> onClick, params Type[] more) where T : Component
            {
                var rt = Ui(name, parent, new Vector2(0, 1), pos, new Vector2(50, 50), new[] { typeof(Image), typeof(Button), typeof(T) }.Concat(more).Distinct().ToArray());
                var c = rt.GetComponent<T>();
                rt.GetComponent<Button>().onClick.AddListener(onClick(c));
                return c;
            }
            // The mask is handed over as a new List<T> built from the params array, the same form
            // Build1_Library uses for its edition column.
            void Show<T>(StateElement<T> element, params T[] mask) => Set(element, "mask", new List<T>(mask));
            // Raycasts are switched off so these decorative graphics do not take clicks meant for
            // the frame or button they cover.
            Graphic Part(Type type, string name, Transform parent)
            {
                var g = (Graphic)Wiring.Add(name, parent, type).GetComponent(type);
                g.raycastTarget = false;
                return g;
            }
            // Top-centre point, used as anchor and pivot for the editor, its factories, the page
            // and the frames.
            var top = new Vector2(0.5f, 1);

            // Page view (page step): the scroll view whose content is the editor; the page, its
            // frames and the dividers share the editor's top centre as origin.
            var pageView = Area("PageView", canvas, 220, 320, 70, 0, typeof(CanvasGroup), typeof(StepElement));
            Show(pageView.GetComponent<StepElement>(), Step.EDITION_PAGE);
            // The ScrollRect goes on the page view itself, and its viewport is a child that fills
            // it with zero margins.
            var scroll = pageView.gameObject.AddComponent<ScrollRect>();
            scroll.viewport = Area("Viewport", pageView, 0, 0, 0, 0);
            var editor = Get<PageEditor>();
            var editorRect = (RectTransform)editor.transform;
            // SetParent with false keeps the editor's local values; anchors, position and size are
            // then reset, making a 650 by 800 content that hangs 40 below the viewport's top
            // centre.
            editorRect.SetParent(scroll.viewport, false);
            editorRect.anchorMin = editorRect.anchorMax = editorRect.pivot = top;
            editorRect.anchoredPosition = new Vector2(0, -40);
            editorRect.sizeDelta = new Vector2(650, 800);
            editor.gameObject.AddComponent<LayoutElement>();
            scroll.content = editorRect;
            // The bars are children of the page view, not the viewport, so they stay put while the
            // content scrolls; the vertical bar is 12 by 900 and centred on the right edge, and
            // the horizontal bar is 1300 by 12 and centred on the bottom edge.
            scroll.verticalScrollbar = Ui("VerticalScrollbar", pageView, new Vector2(1, 0.5f), Vector2.zero, new Vector2(12, 900), typeof(Image), typeof(Scrollbar)).GetComponent<Scrollbar>();
            scroll.horizontalScrollbar = Ui("HorizontalScrollbar", pageView, new Vector2(0.5f, 0), Vector2.zero, new Vector2(1300, 12), typeof(Image), typeof(Scrollbar)).GetComponent<Scrollbar>();
            Set(editor, "scroll", scroll);
            // A settings asset is created in memory with EditorSettings' default field values and
            // given to the editor as its defaults.
            var editorSettings = ScriptableObject.CreateInstance<EditorSettings>();
            editorSettings.name = "EditorSettings";
            Set(editor, "defaultSettings", editorSettings);
            // Each factory's rect is zero-sized at the editor's top centre, so it takes up no area
            // of the editor it is parented to.
            foreach (var factory in new Component[] { Get<CaseFactory>(), Get<HandleFactory>() })
            {
                var rt = (RectTransform)factory.transform;
                rt.SetParent(editorRect, false);
                rt.anchorMin = rt.anchorMax = rt.pivot = top;
                rt.anchoredPosition = rt.sizeDelta = Vector2.zero;
            }
            // The empty-state panel is a child of the editor rect, so it scrolls with the page;
            // its close button calls Hide, and the lambda ignores the button passed in.
            var empty = Wiring.Add("EmptyEditorState", editorRect, typeof(Image), typeof(CanvasGroup), typeof(EmptyEditorState)).GetComponent<EmptyEditorState>();
            Button<Button>("CloseEmptyState", empty.transform, new Vector2(10, -10), _ => empty.Hide);
            // These two are children of the page view rather than the editor, so they stay fixed
            // over the scrolling content.
            Set(editor, "navigationButtons", Wiring.Add("MobileNavigation", pageView, typeof(CanvasGroup)).GetComponent<CanvasGroup>());
            Set(editor, "navigationLabel", Part(typeof(Text), "MobileNavigationLabel", pageView));
            Set(editor, "emptyState", empty);

            // The page: its background image takes the page colour.
            var page = Wiring.Prefab("Page", typeof(Image), typeof(PageRenderer)).GetComponent<PageRenderer>();
            var pageRect = (RectTransform)page.transform;
            pageRect.anchorMin = pageRect.anchorMax = pageRect.pivot = top;
            Set(page, "pageBackground", page.GetComponent<Image>());
            Set(editor, "pagePrefab", page);

            // A frame: its own image is the selection background, the first procedural image the
            // outline; the background, the content (with its anchor) and the border follow.
            var frame = Wiring.Prefab("WCase", typeof(Image), typeof(CanvasGroup), typeof(WCase)).GetComponent<WCase>();
            ((RectTransform)frame.transform).anchorMin = ((RectTransform)frame.transform).anchorMax = top;
            // Both blues share (0.2, 0.5, 1): the frame's own image at alpha 0.2 gives a faint
            // tint, while the outline at alpha 1 is opaque.
            frame.GetComponent<Image>().color = new Color(0.2f, 0.5f, 1f, 0.2f);
            Part(typeof(ProceduralImage), "Outline", frame.transform).color = new Color(0.2f, 0.5f, 1f, 1f);
            Set(frame, "background", Part(typeof(Image), "Background", frame.transform));
            // The content object carries CaseContent and gets a child named ContentAnchor as its
            // contentAnchor; the frame holds the content GameObject itself.
            var content = Wiring.Add("Content", frame.transform, typeof(CaseContent));
            Set(content.GetComponent<CaseContent>(), "contentAnchor", Wiring.Add("ContentAnchor", content.transform));
            Set(frame, "content", content);
            Set(frame, "border", Part(typeof(ProceduralImage), "Border", frame.transform));
            // The label is created but handed to no field.
            Part(typeof(Text), "Label", frame.transform);
            Set(Get<CaseFactory>(), "casePrefab", frame);

            // A divider between two frames.
            var handle = Wiring.Prefab("Handle", typeof(Image), typeof(Handle)).GetComponent<Handle>();
            Set(Get<HandleFactory>(), "handlePrefab", handle);

            // Project view (project step): the pages, each with its delete button.
            var projectView = Area("ProjectView", canvas, 220, 320, 70, 0, typeof(CanvasGroup), typeof(StepElement));
            Show(projectView.GetComponent<StepElement>(), Step.EDITION_PROJECT);
            var projectList = Get<PageProjectViewList>();
            // The list is reparented into the view with its local values kept, and a
            // GridLayoutGroup lays its items out in 220 by 260 cells.
            projectList.transform.SetParent(projectView, false);
            projectList.gameObject.AddComponent<GridLayoutGroup>().cellSize = new Vector2(220, 260);
            var viewItem = Wiring.Prefab("PageProjectViewItem", typeof(Image), typeof(Button), typeof(PageProjectViewItem)).GetComponent<PageProjectViewItem>();
            viewItem.GetComponent<Button>().onClick.AddListener(viewItem.OnClick);
            Set(viewItem, "thumbnail", Part(typeof(Image), "Thumbnail", viewItem.transform));
            Set(viewItem, "label", Part(typeof(Text), "Label", viewItem.transform));
            // The delete button sits 5 in from the item's top-left corner, and its listener is the
            // prefab's Delete.
            Button<Button>("DeletePage", viewItem.transform, new Vector2(5, -5), _ => viewItem.Delete);
            Set(projectList, "item", viewItem);

            // Page side bar: a thumbnail per page, in a column.
            var sideList = Get<PageSideBarList>();
            var sideRect = (RectTransform)sideList.transform;
            // offsetMax.x is 200 - 1920 = -1720: on a 1920-wide parent with stretched anchors, the
            // right edge sits 1720 in from the right, giving a 200-wide column at the left edge
            // that runs from 70 below the top to the bottom.
            sideRect.offsetMin = new Vector2(0, 0);
            sideRect.offsetMax = new Vector2(200 - 1920, -70);
            // Child heights are not forced, so each item keeps the 120 it is given below.
            sideList.gameObject.AddComponent<VerticalLayoutGroup>().childForceExpandHeight = false;
            var sideItem = Wiring.Prefab("PageSideBarItem", typeof(Image), typeof(PageSideBarItem)).GetComponent<PageSideBarItem>();
            var sideItemRect = (RectTransform)sideItem.transform;
            sideItemRect.anchorMin = sideItemRect.anchorMax = sideItemRect.pivot = new Vector2(0, 1);
            sideItemRect.sizeDelta = new Vector2(200, 120);
            Set(sideItem, "NumText", Part(typeof(TextMeshProUGUI), "NumText", sideItem.transform));
            Set(sideList, "item", sideItem);

            // Toolbar: default actions, frame actions (shown while a frame is focused), page
            // navigation and the pre-cut dialog.
            var toolbar = Area("Toolbar", canvas, 0, 0, 0, 1010);
            // Each button adds 60 to x before using it, so the first sits at 70 and the next at
            // 130, leaving 10 between 50-wide buttons; the ten default actions end at 610, SPLIT_H
            // and SPLIT_V take 670 and 730, and the navigation and pre-cut buttons continue the
            // row.
            float x = 10;
            // Enum.Parse turns each name into its DefaultAction, so a string with no matching
            // member throws ArgumentException while the scene is built.
            foreach (var action in new[] { "SAVE", "UNDO", "REDO", "ADD_PAGE", "ADD_CASE", "DELETE", "ZOOM_IN", "ZOOM_OUT", "MOVELEFT", "MOVERIGHT" })
                Set(Button<ToolbarDefaultButton>(action, toolbar, new Vector2(x += 60, -10), b => b.OnClick), "action", Enum.Parse<ToolbarManager.DefaultAction>(action));
            foreach (var action in new[] { ToolbarManager.CaseAction.SPLIT_H, ToolbarManager.CaseAction.SPLIT_V })
            {
                // The case buttons also get a CanvasGroup and a ToolbarItem, whose mask is
                // CASE_VIEW.
                var b = Button<ToolbarCaseButton>(action.ToString(), toolbar, new Vector2(x += 60, -10), c => c.OnClick, typeof(CanvasGroup), typeof(ToolbarItem));
                Set(b, "action", action);
                Show(b.GetComponent<ToolbarItem>(), ToolbarManager.ToolBarMode.CASE_VIEW);
            }
            // One button is made per PageNavigationAction value, in the order Enum.GetValues
            // returns them, which is by value.
            foreach (var action in Enum.GetValues<PageNavigationButton.PageNavigationAction>())
                Set(Button<PageNavigationButton>(action.ToString(), toolbar, new Vector2(x += 60, -10), b => b.OnClick), "action", action);

            var preCut = Wiring.Prefab("PreCutModal", typeof(Image), typeof(PreCutPicker)).GetComponent<PreCutPicker>();
            // Nine buttons sit at x = 60n - 50, from 10 for n = 1 to 490 for n = 9; each gets
            // nbCase n, the shared picker, and a Highlight child as its selectable.
            for (int n = 1; n <= 9; n++)
            {
                var b = Button<PreCutButton>("PreCut" + n, preCut.transform, new Vector2(60 * n - 50, -10), c => c.OnClick);
                Set(b, "nbCase", n);
                Set(b, "picker", preCut);
                Set(b, "selectable", Wiring.Add("Highlight", b.transform));
            }
            // The confirm button sits 70 below the modal's top, under the row of nine.
            Button<Button>("PreCutConfirm", preCut.transform, new Vector2(10, -70), _ => preCut.OnClick);
            // The spawner gets the modal's GameObject, not the PreCutPicker, as
            // ProjectModalContent, and it takes the next slot in the toolbar row.
            Set(Button<ModalSpawner>("PRE_CUT", toolbar, new Vector2(x += 60, -10), s => s.ShowModal), "ProjectModalContent", preCut.gameObject);

            // Properties panel: page settings, then the frame settings locked while no frame is
            // focused (border, colour, padding), and the layout (dividers) mode switch.
            var panel = Get<PropertiesPanel>();
            var panelRect = (RectTransform)panel.transform;
            // offsetMin.x is 1920 - 300 = 1620, so with stretched anchors on a 1920-wide parent
            // the panel is the 300-wide column at the right, starting 70 below the top; the step
            // areas' 320 right margin keeps 20 clear of it.
            panelRect.offsetMin = new Vector2(1920 - 300, 0);
            panelRect.offsetMax = new Vector2(0, -70);
            var panelGroup = panel.gameObject.AddComponent<CanvasGroup>();
            // The layout group stacks the dropdowns and the layout toggle in the order they are
            // created below, without forcing their heights.
            panel.gameObject.AddComponent<VerticalLayoutGroup>().childForceExpandHeight = false;
            // Each dropdown is 300 by 200: a 30-high header whose button calls OnClick, an arrow,
            // an overlay, and a 170-high body 30 below the top. The body is returned so that
            // fields can be added to it, and the dropdown is registered on the panel only when
            // field is not null.
            Transform Dropdown(string name, string field)
            {
                var d = Ui(name, panelRect, top, Vector2.zero, new Vector2(300, 200), typeof(SideBarDropdown)).GetComponent<SideBarDropdown>();
                var header = Ui("Header", d.transform, top, Vector2.zero, new Vector2(300, 30), typeof(Image), typeof(Button));
                header.GetComponent<Button>().onClick.AddListener(d.OnClick);
                Set(d, "header", header);
                Set(d, "arrow", Wiring.Add("Arrow", header, typeof(Image)).GetComponent<Image>());
                Set(d, "overlay", Wiring.Add("Overlay", d.transform, typeof(Image)).GetComponent<Image>());
                var body = Ui("Content", d.transform, top, new Vector2(0, -30), new Vector2(300, 170), typeof(CanvasGroup), typeof(VerticalLayoutGroup));
                Set(d, "content", body);
                if (field != null) Set(panel, field, d);
                return body;
            }
            // The InputField raises onValueChanged on every edit of its text, so ValueChanged runs
            // on each keystroke rather than once per entry.
            void Numeric(Transform parent, string name, PropertiesPanel.NumericSettings action)
            {
                var f = Ui(name, parent, top, Vector2.zero, new Vector2(300, 30), typeof(Image), typeof(InputField), typeof(SideBarNumericField)).GetComponent<SideBarNumericField>();
                Set(f, "action", action);
                Set(f, "text", f.GetComponent<InputField>());
                f.GetComponent<InputField>().onValueChanged.AddListener(f.ValueChanged);
            }
            // Same pattern as Numeric, with the ColorPicker's onValueChanged calling UpdateData.
            void Colour(Transform parent, string name, PropertiesPanel.ColorSettings action)
            {
                var f = Ui(name, parent, top, Vector2.zero, new Vector2(300, 30), typeof(ColorPicker), typeof(SideBarColorField)).GetComponent<SideBarColorField>();
                Set(f, "action", action);
                Set(f, "colorPicker", f.GetComponent<ColorPicker>());
                f.GetComponent<ColorPicker>().onValueChanged.AddListener(f.UpdateData);
            }
            // The page dropdown is passed no field, so the panel keeps no reference to it; the
            // frame dropdowns that follow are registered as CaseItemList, CaseBorderProperties,
            // CaseColor and CaseMargin.
            var pageBody = Dropdown("PageProperties", null);
            Numeric(pageBody, "Gutter", PropertiesPanel.NumericSettings.GUTTER_WIDTH);
            Numeric(pageBody, "MarginLeft", PropertiesPanel.NumericSettings.PAGE_LEFT);
            Numeric(pageBody, "MarginRight", PropertiesPanel.NumericSettings.PAGE_RIGHT);
            Numeric(pageBody, "MarginTop", PropertiesPanel.NumericSettings.PAGE_TOP);
            Numeric(pageBody, "MarginBottom", PropertiesPanel.NumericSettings.PAGE_BOTTOM);
            Colour(pageBody, "PageColor", PropertiesPanel.ColorSettings.PAGE_COLOR);
            // CaseItems gets no fields here; only its empty body exists.
            Dropdown("CaseItems", "CaseItemList");
            var borderBody = Dropdown("CaseBorder", "CaseBorderProperties");
            Numeric(borderBody, "BorderWidth", PropertiesPanel.NumericSettings.BORDER_WIDTH);
            Colour(borderBody, "BorderColor", PropertiesPanel.ColorSettings.BORDER_COLOR);
            Colour(Dropdown("CaseColor", "CaseColor"), "FrameColor", PropertiesPanel.ColorSettings.CASE_COLOR);
            var paddingBody = Dropdown("CaseMargin", "CaseMargin");
            Numeric(paddingBody, "PaddingLeft", PropertiesPanel.NumericSettings.CASE_LEFT);
            Numeric(paddingBody, "PaddingRight", PropertiesPanel.NumericSettings.CASE_RIGHT);
            Numeric(paddingBody, "PaddingTop", PropertiesPanel.NumericSettings.CASE_TOP);
            Numeric(paddingBody, "PaddingBottom", PropertiesPanel.NumericSettings.CASE_BOTTOM);
            // The toggle carries ENABLE_HANDLE, a NumericSettings value, and receives the whole
            // panel's CanvasGroup as sideBar.
            var layoutMode = Ui("LayoutMode", panelRect, top, Vector2.zero, new Vector2(300, 40), typeof(Image), typeof(Toggle), typeof(SideBarBooleanField)).GetComponent<SideBarBooleanField>();
            Set(layoutMode, "action", PropertiesPanel.NumericSettings.ENABLE_HANDLE);
            Set(layoutMode, "sideBar", panelGroup);
            layoutMode.GetComponent<Toggle>().onValueChanged.AddListener(layoutMode.ValueChanged);
            // Pinned to the toolbar's top-right corner with its pivot there too, so its right edge
            // is 140 in from the toolbar's right and its top is 10 down; it calls the toggle's
            // Close, and its CanvasGroup goes to the toggle as exitModeButton.
            var exitLayout = Ui("ExitLayoutMode", toolbar, new Vector2(1, 1), new Vector2(-140, -10), new Vector2(120, 50), typeof(Image), typeof(CanvasGroup), typeof(Button));
            exitLayout.GetComponent<Button>().onClick.AddListener(layoutMode.Close);
            Set(layoutMode, "exitModeButton", exitLayout.GetComponent<CanvasGroup>());

            // The page generator (the composing step's button): the first pages of a project.
            var composing = Area("Composing", canvas, 220, 320, 70, 0, typeof(CanvasGroup), typeof(StepElement));
            Show(composing.GetComponent<StepElement>(), Step.COMPOSING);
            var generator = Button<PELVOTIX.Scripting.PageGenerator>("PageGenerator", composing, Vector2.zero, g => g.OnClick);
            // The callback is a UnityEvent built in code whose only listener is
            // StateManager.NextStep; alternativeCallback is an empty event, so invoking it does
            // nothing.
            var next = new UnityEvent();
            next.AddListener(Get<StateManager>().NextStep);
            Set(generator, "callback", next);
            Set(generator, "alternativeCallback", new UnityEvent());

            // Export renderer: a camera over a viewport (off screen) holding a page of its own.
            var export = Get<ExportManager>();
            // The renderer is added only when ExportManager has no PageRenderer among its
            // children, so building twice does not add a second page.
            if (export.GetComponentInChildren<PageRenderer>() == null)
            {
                var viewport = Wiring.Add("ExportViewport", export.transform);
                ((RectTransform)viewport.transform).anchoredPosition = new Vector2(-10000, 0);
                var exportPage = Wiring.Add("Page", viewport.transform, typeof(Image), typeof(PageRenderer)).GetComponent<PageRenderer>();
                Set(exportPage, "pageBackground", exportPage.GetComponent<Image>());
            }
            // Camera and PostProcessEffect are added only if missing; Build1_Export looks for the
            // same two components before adding them, so whichever builder runs first creates
            // them.
            if (export.GetComponent<Camera>() == null) export.gameObject.AddComponent<Camera>();
            if (export.GetComponent<PELVOTIX.Utilities.Effect.PostProcessEffect>() == null) export.gameObject.AddComponent<PELVOTIX.Utilities.Effect.PostProcessEffect>();
        }
    }
}
