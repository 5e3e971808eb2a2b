/*
 * Fills the three scene components found through Get (the editor manager, the draw properties and
 * the tool preview) with new children, and stores each new part into a field of the component that
 * uses it through Set. The root is split into three columns by anchors: tools over the left tenth,
 * the scrolling surface from 0.1 to 0.88 of the width, and options over the rest. Each button and
 * slider is bound at build time to a method of the manager, the texture editor, the draw
 * properties or a panel, so input goes straight from the controls to those objects. Local helpers
 * at the end of Build1_Drawing place rects and create buttons, sliders and hidden panels.
 */
using PELVOTIX.Drawings;
using PELVOTIX.Editor;
using PELVOTIX.Navigation;
using PELVOTIX.Utilities;
using UnityEngine;
using UnityEngine.UI;
using Tool = PELVOTIX.Drawings.DrawProperties.DrawTool;

namespace Host
{
    /// <summary>
    /// The drawing editor: the editor screen held by AssetEditorManager (tool bar on the left,
    /// drawing surface in the middle, options on the right), the tool preview, the colour picker and
    /// the modal that creates a blank image at a chosen size.
    /// </summary>
    public static partial class Scenes
    {
        /// <summary>
        /// settings goes unread; every part hangs off the three components fetched first.
        /// </summary>
        static void Build1_Drawing(Settings settings)
        {
            var manager = Get<AssetEditorManager>();
            var properties = Get<DrawProperties>();
            var preview = Get<ToolPreview>();
            var root = manager.transform;

            // The screen starts hidden; Initialise shows it.
            var canvas = manager.gameObject.AddComponent<CanvasGroup>();
            // All three fields are cleared, so the hidden screen is both invisible and lets no
            // press reach its controls.
            canvas.alpha = 0; canvas.interactable = false; canvas.blocksRaycasts = false;
            Set(manager, "canvas", canvas);

            // Drawing surface: "Drawing" (the editor's Target, the asset's sprite sized by the editor)
            // holds the guide background, the three layers and the wand/bucket zone outline, all of its size.
            var scroll = Box(Wiring.Add<ScrollRect>("Scroll", root), 0.1f, 0, 0.88f, 1);
            scroll.gameObject.AddComponent<CursorZone>();
            // Only a vertical scrollbar is made; no horizontal one is given to the ScrollRect.
            scroll.verticalScrollbar = Wiring.Add<Scrollbar>("Scrollbar", scroll.transform);
            var asset = Wiring.Add("Asset", scroll.transform).transform;
            var target = Wiring.Add("Drawing", asset, typeof(Image), typeof(TextureEditor));
            // The anchor box collapses to the centre of Asset, so the image has no area of its own
            // until its sizeDelta is set.
            Box(target.GetComponent<Image>(), 0.5f, 0.5f, 0.5f, 0.5f);
            var editor = target.GetComponent<TextureEditor>();
            var background = Wiring.Add<Image>("Background", target.transform);
            background.raycastTarget = false;
            background.gameObject.SetActive(false);
            // Each name is both the child object's name and the TextureEditor field it fills. The
            // order here is therefore the sibling order: source under draw under wand layer, with
            // ZonePreview added after them and drawn on top.
            foreach (var layer in new[] { "sourceLayer", "drawLayer", "magicWandLayer" })
                Set(editor, layer, Wiring.Add<Image>(layer, target.transform));
            Set(editor, "Target", target.GetComponent<Image>());
            var zone = Wiring.Add("ZonePreview", target.transform, typeof(Image), typeof(CanvasGroup)).GetComponent<Image>();
            zone.raycastTarget = false;
            Set(manager, "editor", editor);
            Set(manager, "background", background);
            Set(manager, "AssetTransform", asset);
            Set(manager, "scroll", scroll);

            // Tool bar: one toggle button a tool, undo/redo, zoom, save and quit.
            var tools = Wiring.Add("Tools", root).transform;
            Box(tools, 0, 0, 0.1f, 1);
            // Each tool button pairs a DrawTool value with the DrawProperties method that selects
            // it, and that value becomes the one-entry mask of its ToolToggle.
            ToolButton(tools, "PenTool", Tool.Pen, properties.SelectRoundTool);
            ToolButton(tools, "BiseauTool", Tool.Biseau, properties.SelectBizeauTool);
            ToolButton(tools, "EraserTool", Tool.Eraser, properties.SelectEraser);
            ToolButton(tools, "SprayTool", Tool.Spray, properties.SelectSpray);
            ToolButton(tools, "WandTool", Tool.MagicWand, properties.SelectMagicWand);
            ToolButton(tools, "BucketTool", Tool.PaintBucket, properties.SelectPaintBucket);
            ToolButton(tools, "EyeDropperTool", Tool.EyeDropper, properties.SelectEyeDrop);
            // Undo and redo are also handed to the manager as fields; no component keeps the zoom,
            // save or quit buttons.
            Set(manager, "UndoButton", AddButton(tools, "DrawUndo", editor.Undo));
            Set(manager, "RedoButton", AddButton(tools, "DrawRedo", editor.Redo));
            AddButton(tools, "DrawZoomIn", manager.ZoomIn);
            AddButton(tools, "DrawZoomOut", manager.ZoomOut);
            AddButton(tools, "DrawSave", editor.SaveIntoAsset);
            // A lambda is needed because DisplayConfirmationQuit takes an argument and a
            // UnityAction takes none.
            AddButton(tools, "DrawQuit", () => manager.DisplayConfirmationQuit(true));

            // Options: the pen/eraser/biseau panel with the size slider, the wand/bucket panel with
            // the sensitivity slider and the confirm bar, the colour, the quit confirmation.
            var options = Wiring.Add("Options", root).transform;
            Box(options, 0.88f, 0, 1, 1);
            var drawOptions = Wiring.Add<DrawOptionPanel>("DrawOptions", options);
            Box(drawOptions, 0, 0.8f, 1, 1);
            // Brush size runs from 1 to 100 in whole steps and is shown for pen, biseau, eraser
            // and spray. A change goes to SelectSize, then to the draw panel's display.
            AddSlider(options, "BrushSize", 0.7f, 1, 100, properties.DrawSize, true, new[] { Tool.Pen, Tool.Biseau, Tool.Eraser, Tool.Spray },
                properties.SelectSize, drawOptions.UpdateSensibilityDisplay);
            var wandOptions = Wiring.Add<ConfirmWandPanel>("WandOptions", options);
            Box(wandOptions, 0, 0.5f, 1, 0.65f);
            Set(manager, "wandOptions", wandOptions);
            // Wand sensitivity runs from 0 to 1 without rounding, is shown only for the wand and
            // the bucket, and shows on the wand panel.
            AddSlider(options, "WandSensitivity", 0.45f, 0, 1, properties.WandSensibility, false, new[] { Tool.MagicWand, Tool.PaintBucket },
                properties.SelectSensibilty, wandOptions.UpdateSensibilityDisplay);
            // Panel puts ConfirmWand from 0.35 to 0.45 of the column height, hidden until shown.
            var confirm = Panel(options, "ConfirmWand", 0.35f);
            Set(wandOptions, "ConfirmCanvas", confirm);
            AddButton(confirm.transform, "ConfirmWandButton", wandOptions.Confirm);
            AddButton(confirm.transform, "AbortWandButton", wandOptions.Abort);

            var picker = Panel(options, "DrawColorPicker", 0.15f);
            var hsv = picker.gameObject.AddComponent<ColorPicker>();
            // The picker starts on the current draw colour. This is set before its listener is
            // added below, so the start colour does not pass through the selector from here.
            hsv.SetColorNoEvent(properties.DrawColor);
            Set(properties, "picker", hsv);
            var colorButton = Wiring.Add("ColorButton", options, typeof(Image), typeof(ColorPickerDraw));
            Box(colorButton.transform, 0, 0.3f, 1, 0.33f);
            var selector = Wiring.Add<PELVOTIX.Drawings.ColorSelector>("DrawColorSelector", options);
            // The colour button's own Image is the selector's only main preview, so the chosen
            // colour shows on the button that opens the picker.
            Set(selector, "MainPreviews", new[] { colorButton.GetComponent<Image>() });
            Set(colorButton.GetComponent<ColorPickerDraw>(), "ColorPicker", picker);
            Set(colorButton.GetComponent<ColorPickerDraw>(), "ColorSelector", selector);
            hsv.onValueChanged.AddListener(selector.SelectPreviewColor);

            // The quit panel spans 0.05 to 0.15, meeting the picker's panel (0.15 to 0.25) at
            // 0.15.
            var quit = Panel(options, "ConfirmQuit", 0.05f);
            Set(manager, "confirmQuitButton", quit);
            // Both choices carry a ModalExitButton that refers to their own Button; only
            // QuitWithoutSaving gets a click listener here.
            ExitButton(AddButton(quit.transform, "SaveAndQuit", null));
            ExitButton(AddButton(quit.transform, "QuitWithoutSaving", manager.QuitWithoutSave));

            // The brush preview follows the pointer at the image's zoom; only the zone outline
            // lies on the image.
            Box(preview.transform, 0.5f, 0.5f, 0.5f, 0.5f);
            Set(manager, "PreviewTransform", preview.transform);
            // Each shape name is also the ToolPreview field it fills. None of them takes raycasts,
            // so the preview under the pointer never catches a press meant for the drawing.
            foreach (var shape in new[] { "spherePreview", "RectPreview", "texturePreview" })
            {
                var image = Wiring.Add(shape, preview.transform, typeof(Image), typeof(CanvasGroup)).GetComponent<Image>();
                image.raycastTarget = false;
                Box(image, 0.5f, 0.5f, 0.5f, 0.5f);
                Set(preview, shape, image);
            }
            Set(preview, "zonePreview", zone);
            // The spray's brush: a sparse dot pattern.
            var brush = new Texture2D(9, 9, TextureFormat.RGBA32, false);
            // i walks all 81 pixels row by row (x = i % 9, y = i / 9). Since 7 and 5 share no
            // factor, (i * 7) % 5 is 0 exactly when i is a multiple of 5. That gives 17 black
            // pixels: i = 5 lands at (5, 0), i = 10 at (1, 1), and the rest are transparent.
            for (int i = 0; i < 81; i++) brush.SetPixel(i % 9, i / 9, (i * 7) % 5 == 0 ? Color.black : Color.clear);
            // Apply uploads the SetPixel changes; without it the texture handed to properties
            // keeps its initial pixels.
            brush.Apply();
            Set(properties, "drawTexture", brush);

            // New drawing: a button spawns the size modal; its confirm creates the blank image.
            var dimension = Wiring.Prefab("DimensionSelector", typeof(DimensionSelector));
            var dim = dimension.GetComponent<DimensionSelector>();
            Set(dim, "nameSelector", Wiring.Add<InputField>("Name", dimension.transform));
            foreach (var side in new[] { "width", "height" })
            {
                // The object's name is the side with its first letter raised, so "width" becomes
                // "Width".
                var field = Wiring.Add<InputField>(char.ToUpper(side[0]) + side.Substring(1), dimension.transform);
                field.textComponent = Wiring.Add<Text>("Text", field.transform);
                // The selector's width and height fields get the Text inside each InputField, not
                // the InputField itself.
                Set(dim, side, field.textComponent);
            }
            Set(dim, "confirm", AddButton(dimension.transform, "Confirm", dim.CreateAsset));
            // Parented to null, like DRAW below, so neither sits under the editor root.
            var spawner = Wiring.Add<ModalSpawner>("NewDrawingButton", null);
            Set(spawner, "ProjectModalContent", dimension);
            spawner.gameObject.AddComponent<Button>().onClick.AddListener(spawner.ShowModal);

            // Drawing over the focused frame: the toolbar's DRAW action, shown in frame mode.
            var draw = Wiring.Add("DRAW", null, typeof(Image), typeof(Button), typeof(CanvasGroup), typeof(ToolbarItem), typeof(ToolbarCaseButton));
            // Anchored in the top twentieth of its parent, between 0.4 and 0.43 of the width.
            Box(draw.transform, 0.4f, 0.95f, 0.43f, 1);
            Set(draw.GetComponent<ToolbarCaseButton>(), "action", ToolbarManager.CaseAction.DRAW);
            Set(draw.GetComponent<ToolbarItem>(), "mask", new System.Collections.Generic.List<ToolbarManager.ToolBarMode> { ToolbarManager.ToolBarMode.CASE_VIEW });
            draw.GetComponent<Button>().onClick.AddListener(draw.GetComponent<ToolbarCaseButton>().OnClick);

            void ToolButton(Transform parent, string name, Tool tool, UnityEngine.Events.UnityAction select)
            {
                // The select action goes onto the Button's click first; the ToolToggle is then
                // added on the same object.
                var toggle = AddButton(parent, name, select).gameObject.AddComponent<ToolToggle>();
                Set(toggle, "mask", new System.Collections.Generic.List<Tool> { tool });
                foreach (var part in new[] { "backGround", "icon" })
                {
                    var image = Wiring.Add<Image>(part, toggle.transform);
                    // The decoration images take no raycasts, so they do not catch the press
                    // themselves.
                    image.raycastTarget = false;
                    Set(toggle, part, image);
                }
                Set(toggle, "text", Wiring.Add<Text>("Label", toggle.transform));
            }

            Button AddButton(Transform parent, string name, UnityEngine.Events.UnityAction action)
            {
                var button = Wiring.Add<Button>(name, parent);
                // With a null action the button is made with no click listener at all.
                if (action != null) button.onClick.AddListener(action);
                return button;
            }

            void ExitButton(Button button) => Set(button.gameObject.AddComponent<ModalExitButton>(), "exitButton", button);

            // A hidden CanvasGroup panel across the options column at height y.
            CanvasGroup Panel(Transform parent, string name, float y)
            {
                var group = Wiring.Add<CanvasGroup>(name, parent);
                Box(group, 0, y, 1, y + 0.1f);
                group.alpha = 0; group.interactable = false; group.blocksRaycasts = false;
                return group;
            }

            // A slider (with a graphic, so a pointer drag reaches it) shown for the given tools.
            void AddSlider(Transform parent, string name, float y, float min, float max, float value, bool whole, Tool[] tools,
                UnityEngine.Events.UnityAction<float> select, UnityEngine.Events.UnityAction<float> display)
            {
                var slider = Wiring.Add(name, parent, typeof(Image), typeof(Slider), typeof(ToolSlider)).GetComponent<Slider>();
                Box(slider, 0, y, 1, y + 0.03f);
                slider.minValue = min; slider.maxValue = max; slider.wholeNumbers = whole;
                // Setting the start value without notify keeps select and display from firing
                // during the build. After that, each change calls select before display, in the
                // order they are added below.
                slider.SetValueWithoutNotify(value);
                slider.onValueChanged.AddListener(select);
                slider.onValueChanged.AddListener(display);
                // The ToolSlider's mask is a new list copied from the tools array.
                Set(slider.GetComponent<ToolSlider>(), "mask", new System.Collections.Generic.List<Tool>(tools));
            }

            // Anchors the object's rect to a fraction of its parent.
            T Box<T>(T c, float x0, float y0, float x1, float y1) where T : Component
            {
                var rt = (RectTransform)c.transform;
                rt.anchorMin = new Vector2(x0, y0);
                rt.anchorMax = new Vector2(x1, y1);
                // A zero sizeDelta makes the rect exactly its anchor box. For example, (0.88, 0,
                // 1, 1) gives the right 12% of the parent, while equal corners such as (0.5, 0.5,
                // 0.5, 0.5) shrink the rect to a point.
                rt.sizeDelta = Vector2.zero;
                return c;
            }
        }
    }
}
