using System.Collections.Generic;
using PELVOTIX.Mobile;
using PELVOTIX.Mobile.Edition;
using PELVOTIX.Navigation;
using PELVOTIX.Scripting;
using PELVOTIX.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;
using Format = PELVOTIX.Serialization.ComicData.Format;
using State = PELVOTIX.Mobile.Edition.Bar.BarState;
using Step = PELVOTIX.Navigation.StateManager.ProjectCreationStep;
using Tab = PELVOTIX.Navigation.StateManager.NavBarTabState;

namespace Host
{
    /// <summary>
    /// The mobile variant, built only with the host's mobile switch: the project creation
    /// carousel (name, format tiles, step markers), the mobile title bar, the page editor's edit
    /// bar (anchors, buttons, panels), the image sheet and the pinch handle on the item outlines.
    /// The mobile pop-up is ModalManager's inform modal (built with the modals).
    /// </summary>
    public static partial class Scenes
    {
        static void Build1_Mobile(Settings settings)
        {
            if (!settings.Mobile) return;
            RectTransform At(GameObject go, float x, float y, float w, float h)
            {
                var rt = (RectTransform)go.transform;
                rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
                rt.anchoredPosition = new Vector2(x, y);
                rt.sizeDelta = new Vector2(w, h);
                return rt;
            }

            // Project creation (the home tab): a name, then a format picked in the carousel.
            var creation = Mask(Panel<TabElement>("ProjectCreation", Wiring.Canvas), Tab.OPEN_PROJECT).gameObject.AddComponent<ProjectCreation>();
            var name = Input("NameInput", creation.transform);
            At(name.gameObject, 0, 400, 800, 80);
            name.onValueChanged.AddListener(creation.ValueChange);
            Set(creation, "field", name);
            Set(creation, "formatLabel", UI("FormatLabel", creation.transform, typeof(Text)).GetComponent<Text>());
            var anchor = At(UI("Formats", creation.transform), 0, 0, 0, 0);
            Set(creation, "formatAnchor", anchor);
            var steps = new List<MobileStep>();
            foreach (var step in new[] { "NameStep", "FormatStep" })
            {
                var marker = At(UI(step, creation.transform, typeof(MobileStep)), steps.Count * 100 - 50, 480, 60, 60).GetComponent<MobileStep>();
                Set(marker, "circle", UI("Circle", marker.transform, typeof(ProceduralImage)).GetComponent<ProceduralImage>());
                Set(marker, "label", UI("Label", marker.transform, typeof(Text)).GetComponent<Text>());
                marker.transform.GetComponentInChildren<Text>().text = (steps.Count + 1).ToString();
                steps.Add(marker);
            }
            name.onEndEdit.AddListener(_ => steps[0].Complete());
            var tiles = new[] { Format.MEME, Format.COMIC_STRIP, Format.YON_KOMA, Format.PORTRAIT_STRIP, Format.PORTRAIT };
            for (int i = 0; i < tiles.Length; i++)
            {
                var tile = At(UI(tiles[i].ToString(), anchor, typeof(Image), typeof(Button), typeof(MobileFormat)), 700 * i, 0, 600, 400).GetComponent<MobileFormat>();
                Set(tile, "format", tiles[i]);
                Set(tile, "panel", creation);
                var selected = UI("Selected", tile.transform, typeof(Image));
                selected.SetActive(false);
                Set(tile, "Selected", selected);
                tile.GetComponent<Button>().onClick.AddListener(tile.OnClick);
                tile.GetComponent<Button>().onClick.AddListener(steps[1].Complete);
            }
            At(Btn("PreviousFormat", creation.transform, creation.PreviousFormat).gameObject, -400, 0, 80, 80);
            At(Btn("NextFormat", creation.transform, creation.NextFormat).gameObject, 400, 0, 80, 80);
            // Validating creates the project, then its page from the format (the editor opens on it).
            var validate = Btn("ValidateButton", creation.transform, creation.CreateProject);
            At(validate.gameObject, 0, -400, 300, 80);
            Set(creation, "validateButton", validate.gameObject.AddComponent<CanvasGroup>());
            var generator = validate.gameObject.AddComponent<PageGenerator>();
            Set(generator, "callback", new UnityEvent());
            Set(generator, "alternativeCallback", new UnityEvent());
            validate.onClick.AddListener(generator.OnClick);
            foreach (var marker in steps) validate.onClick.AddListener(marker.Todo);

            // The mobile title bar: the project name with its type and format line.
            var titleBar = UI("ProjectBarMobile", Wiring.Canvas, typeof(ProjectBarMobile)).GetComponent<ProjectBarMobile>();
            Set(titleBar, "projectTitle", UI("Title", titleBar.transform, typeof(Text)).GetComponent<Text>());

            // The edit bar (page step): its root slides to the anchor of the state; each panel
            // shows in its states; the buttons open a state or go back. It lies over the page
            // view, so a press on it selects no frame behind it (CaseSelector skips "Overlay").
            var edition = Mask(Panel<StepElement>("MobileEdition", Wiring.Canvas), Step.EDITION_PAGE).transform;
            var bar = At(UI("Bar", edition, typeof(Image), typeof(Bar)), 0, -440, 1920, 200).GetComponent<Bar>();
            bar.tag = "Overlay";
            var root = UI("Root", bar.transform).transform;
            Set(bar, "rootAnchor", root);
            T BarButton<T>(string buttonName, Transform parent, params State[] states) where T : BarButton
            {
                var b = Btn(buttonName, parent);
                var bb = b.gameObject.AddComponent<T>();
                Set(bb, "state", new List<State>(states));
                Set(bb, "graphic", b.GetComponentInChildren<Text>());
                Set(bb, "background", b.GetComponent<Image>());
                b.onClick.AddListener(bb.OnClick);
                return bb;
            }
            Transform BarPanel(string panelName, int index, State anchorState, params State[] shownIn)
            {
                var p = At(UI(panelName, root, typeof(BarAnchor)), 1920 * index, 0, 1920, 200);
                Set(p.GetComponent<BarAnchor>(), "state", anchorState);
                if (shownIn.Length > 0) Mask(p.gameObject.AddComponent<CanvasGroup>().gameObject.AddComponent<BarElement>(), shownIn);
                if (index > 0)
                {
                    var back = Btn("BackButton", p);
                    back.onClick.AddListener(back.gameObject.AddComponent<BarNavigationButton>().OnClick);
                }
                return p;
            }
            var main = BarPanel("MainPanel", 0, State.FOLD);
            var text = BarButton<BarTextButton>("TextButton", main, State.TEXT, State.TEXT_OPTION);
            BarButton<BarButton>("ImageButton", main, State.IMAGE);
            Btn("NewTextButton", BarPanel("TextPanel", 1, State.TEXT, State.TEXT), text.NewTextField);
            BarPanel("ImagePanel", 2, State.IMAGE, State.IMAGE);
            BarPanel("ItemPanel", 3, State.ITEM, State.ITEM);
            BarPanel("TextOptionPanel", 4, State.TEXT_OPTION, State.TEXT_OPTION);

            // The image sheet, dragged or tapped between its folded and open heights: it holds the
            // project's image list, whose images are dragged into a frame.
            var sheet = UI("AssetSheet", edition, typeof(Image), typeof(AssetHandleMobile));
            sheet.tag = "Overlay";
            Get<PELVOTIX.Editor.AssetDisplay>().transform.SetParent(sheet.transform, false);
            var sheetRect = At(sheet, 0, 0, 1920, 573);
            sheetRect.anchorMin = sheetRect.anchorMax = new Vector2(0.5f, 0);
            sheetRect.pivot = new Vector2(0.5f, 1);
            Set(sheet.GetComponent<AssetHandleMobile>(), "transform", sheetRect);

            // Two-finger resize on the item outlines (the editor's, else plain ones).
            var outlines = Get<ItemOutlineManager>();
            foreach (var field in new[] { "outlinePrefab", "selectionPrefab" })
            {
                var o = typeof(ItemOutlineManager).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(outlines) as ItemOutline;
                if (o == null) Set(outlines, field, o = Wiring.Prefab(field == "outlinePrefab" ? "ItemOutline" : "SelectionOutline", typeof(ItemOutline)).GetComponent<ItemOutline>());
                UI("TouchResize", o.transform, typeof(TouchResize));
            }
        }
    }
}
