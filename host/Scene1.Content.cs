using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PELVOTIX.Editor;
using PELVOTIX.Editor.Disposition;
using PELVOTIX.Editor.Global;
using PELVOTIX.UI;
using PELVOTIX.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mode = PELVOTIX.Editor.ToolbarManager.ToolBarMode;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Frame content: the item prefabs of ItemWrapperFactory (an image, a text bubble), the
        /// selection outline with its handles and the frames of a multiple selection, text mode, the
        /// 12 placeholder fonts, and the toolbar's item and text fields (a row at the bottom, each
        /// group shown in its toolbar modes).
        /// </summary>
        static void Build1_Content(Settings settings)
        {
            // An image: its own Image is the picture and the target a click selects.
            var asset = Centre(Wiring.Prefab("AssetItem", typeof(Image), typeof(AssetItem)), 100, 100);
            Set(asset.GetComponent<AssetItem>(), "assetPicture", asset.GetComponent<Image>());

            // A text bubble: its Image is the background; the input field holds the two text slots
            // and the placeholder, and starts and ends the text's edit.
            var text = Centre(Wiring.Prefab("TextItem", typeof(Image), typeof(TextItem)), 200, 100);
            var textItem = text.GetComponent<TextItem>();
            text.GetComponent<Image>().color = Color.clear;
            Set(textItem, "background", text.GetComponent<Image>());
            var input = Wiring.Add<TMP_InputField>("InputField", text.transform);
            TextMeshProUGUI Slot(string name)
            {
                var slot = Wiring.Add<TextMeshProUGUI>(name, input.transform);
                slot.raycastTarget = false;
                return slot;
            }
            Set(textItem, "textSlot", input.textComponent = Slot("Text"));
            Set(textItem, "arabicTextSlot", Slot("ArabicText"));
            var placeholder = Slot("Placeholder");
            placeholder.text = "...";
            Set(textItem, "paceHolder", input.placeholder = placeholder);
            Set(textItem, "inputField", input);
            input.onSelect.AddVoidPersistentListener(textItem.BeginEdit);
            input.onEndEdit.AddVoidPersistentListener(textItem.EndEdit);
            Set(Get<ItemWrapperFactory>(), "assetItemPrefab", asset);
            Set(Get<ItemWrapperFactory>(), "texteItemPrefab", text);

            // The outline of the selected item (move, resize at the corners, rotate) and the plain
            // frame around each item of a multiple selection (its corners resize with the group's).
            Set(Get<ItemOutlineManager>(), "outlinePrefab", Outline("ItemOutline", true));
            Set(Get<ItemOutlineManager>(), "selectionPrefab", Outline("SelectionOutline", false));

            var toolbar = Get<ToolbarManager>();
            toolbar.Fonts = Enum.GetNames(typeof(ToolbarManager.FontProperty)).Select(n =>
            {
                var font = ScriptableObject.CreateInstance<TMP_FontAsset>();
                font.name = n;
                return font;
            }).ToArray();

            // The bottom row: text mode (always), paste (frame), item actions (image or text), text styles (text).
            var row = (RectTransform)Wiring.Add("ItemToolbar", null).transform;
            row.offsetMin = new Vector2(220, 0);
            row.offsetMax = new Vector2(-320, 60 - 1080);
            float x = 5;
            GameObject Tool(string name, Transform parent, params Type[] types)
            {
                var go = Rect(Wiring.Add(name, parent, new[] { typeof(Image), typeof(Button) }.Concat(types).ToArray()), 50, 50, x, 5);
                x += 55;
                return go;
            }
            Transform Group(string name, params Mode[] modes)
            {
                var g = Wiring.Add(name, row, typeof(CanvasGroup), typeof(ToolbarItem));
                Set(g.GetComponent<ToolbarItem>(), "mask", new List<Mode>(modes));
                return g.transform;
            }
            CanvasGroup Look(string name, Transform parent, float alpha) { var c = Wiring.Add<CanvasGroup>(name, parent); c.alpha = alpha; return c; }

            var mode = Tool("TEXT", row, typeof(TextMode));
            var textMode = mode.GetComponent<TextMode>();
            mode.GetComponent<Button>().onClick.AddListener(textMode.SwitchTextMode);
            Set(textMode, "ToggleDisplay", Look("On", mode.transform, 0));
            Set(textMode, "StandardDimension", new Vector2(200, 100));
            Set(textMode, "textPreviewPrefabs", Wiring.Prefab("TextPreview", typeof(Image)));

            float start = x;
            var paste = Tool("PASTE", Group("FrameTools", Mode.CASE_VIEW), typeof(ToolbarCaseButton));
            Set(paste.GetComponent<ToolbarCaseButton>(), "action", ToolbarManager.CaseAction.PASTE);
            paste.GetComponent<Button>().onClick.AddListener(paste.GetComponent<ToolbarCaseButton>().OnClick);

            x = start;
            var items = Group("ItemTools", Mode.ITEM_VIEW, Mode.TEXT_VIEW);
            foreach (var action in Enum.GetValues<ToolbarManager.ItemAction>().Where(a => a != ToolbarManager.ItemAction.LOCK))
            {
                var b = Tool(action.ToString(), items, typeof(ToolbarAssetButton)).GetComponent<ToolbarAssetButton>();
                Set(b, "action", action);
                b.GetComponent<Button>().onClick.AddListener(b.OnClick);
            }
            var lockButton = Tool("LOCK", items, typeof(ToolbarBooleanItemAction));
            var lockAction = lockButton.GetComponent<ToolbarBooleanItemAction>();
            Set(lockAction, "action", ToolbarManager.ItemAction.LOCK);
            Set(lockAction, "toggle", lockButton.GetComponent<Button>());
            Set(lockAction, "pressedDisplay", Look("Pressed", lockButton.transform, 0));
            Set(lockAction, "actualDisplay", Look("Released", lockButton.transform, 1));
            lockButton.GetComponent<Button>().onClick.AddListener(lockAction.Switch);

            var styles = Group("TextTools", Mode.TEXT_VIEW);
            foreach (var (action, field) in new[] { ("BOLD", "BoldField"), ("ITALIC", "ItalicField"), ("UNDERLINE", "UnderLignedField"), ("ALIGN_LEFT", "LeftField"),
                         ("ALIGN_CENTER", "CenterField"), ("ALIGN_RIGHT", "RightField"), ("ALIGN_JUSTIFY", "JustifyField") })
            {
                var b = Tool(action, styles, typeof(ToolBarBooleanField)).GetComponent<ToolBarBooleanField>();
                Set(b, "action", Enum.Parse<ToolbarManager.TextAction>(action));
                Set(b, "toggle", b.GetComponent<Button>());
                Set(b, "pressedDisplay", Look("Pressed", b.transform, 0));
                b.GetComponent<Button>().onClick.AddListener(b.Switch);
                Set(toolbar, field, b);
            }
            var font = Tool("Font", styles, typeof(Dropdown), typeof(ToolbarDropdownField)).GetComponent<ToolbarDropdownField>();
            var fontList = font.GetComponent<Dropdown>();
            fontList.options = Enum.GetNames(typeof(ToolbarManager.FontProperty)).Select(n => new Dropdown.OptionData(n)).ToList();
            fontList.captionText = Wiring.Add<Text>("Caption", font.transform);
            fontList.onValueChanged.AddListener(font.ReceiveData);
            Set(font, "action", ToolbarManager.TextAction.FONT);
            Set(font, "dropdown", fontList);
            Set(font, "valueAnalized", false);
            Set(toolbar, "FontField", font);
            Wiring.LeftEmpty.Add((toolbar, "FontSizeField"));   // a second size list, which the code never reads
            var size = Tool("FontSize", styles, typeof(InputField), typeof(ToolBarNumericField)).GetComponent<ToolBarNumericField>();
            size.GetComponent<InputField>().textComponent = Wiring.Add<Text>("Text", size.transform);
            size.GetComponent<InputField>().onValueChanged.AddListener(size.ValueChanged);
            Set(size, "action", ToolbarManager.TextAction.FONTSIZE);
            Set(size, "field", size.GetComponent<InputField>());
            foreach (var (action, field) in new[] { (ToolbarManager.TextAction.FONTCOLOR, "FontColorField"), (ToolbarManager.TextAction.FONTBACKGROUND, "BackGroundColorField") })
            {
                var colour = Tool(action.ToString(), styles, typeof(ToolBarColorField)).GetComponent<ToolBarColorField>();
                colour.GetComponent<Button>().onClick.AddListener(colour.Switch);
                var swatch = Wiring.Add<Image>("Swatch", colour.transform);
                swatch.raycastTarget = false;
                var picker = Rect(Wiring.Add(colour.name + "Picker", colour.transform, typeof(CanvasGroup), typeof(ColorPicker)), 200, 200, 0, 55);
                picker.GetComponent<ColorPicker>().onValueChanged.AddListener(colour.SetColor);
                Set(colour, "action", action);
                Set(colour, "imageDisplay", swatch);
                Set(colour, "displays", new Text[0]);
                Set(colour, "picker", picker.GetComponent<ColorPicker>());
                Set(colour, "colorPickerDisplay", picker.GetComponent<CanvasGroup>());
                Set(toolbar, field, colour);
            }
        }

        /// <summary>
        /// What frame content needs of the page editor's objects (built by Build1_Editor, which this
        /// method follows by name): the page view above the item toolbar, the outlines over it (their
        /// rect is the viewport a frame zooms into), text mode's scroll view, the frame content as the
        /// target of drops, text mode and box selection, and the list of the focused frame's items in
        /// the properties panel.
        /// </summary>
        static void Build1_EditorContent(Settings settings)
        {
            var editor = Get<PageEditor>();
            var scroll = (ScrollRect)typeof(PageEditor).GetField("scroll", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(editor);
            // The page view leaves the bottom row to the item toolbar, and its viewport masks the
            // zoomed page, so that a press on a toolbar reaches no frame or item beyond the view.
            var view = (RectTransform)scroll.transform;
            view.offsetMin = new Vector2(view.offsetMin.x, 60);
            scroll.viewport.gameObject.AddComponent<RectMask2D>();
            var outlines = Get<ItemOutlineManager>().transform;
            outlines.SetParent(scroll.transform, false);
            outlines.SetAsLastSibling();
            Set(Get<TextMode>(), "scrollview", scroll);
            Set(Get<TextMode>(), "overlayTransform", outlines);

            var frame = (WCase)typeof(CaseFactory).GetField("casePrefab", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Get<CaseFactory>());
            var content = frame.GetComponentInChildren<CaseContent>(true);
            content.gameObject.AddComponent<Image>().color = Color.clear;
            content.gameObject.tag = "SelectionStarter";

            var dropdown = (SideBarDropdown)typeof(PropertiesPanel).GetField("CaseItemList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Get<PropertiesPanel>());
            var display = Wiring.Add<CaseAssetDisplay>("CaseAssetDisplay", dropdown.transform.Find("Content"));
            var rows = Wiring.Add<VerticalLayoutGroup>("Rows", display.transform);
            rows.childForceExpandHeight = false;
            var empty = Wiring.Add<Text>("NoItems", display.transform);
            empty.text = "No item in this frame";
            Set(display, "assetPrefab", CaseItemRow());
            Set(display, "emptyState", empty.gameObject);
            Set(display, "assetDisplay", rows.gameObject);
            Set(display, "assetPanel", rows);
            Set(display, "assetContent", display.transform);
            Set(display, "sidBarDropdown", dropdown);
            Wiring.LeftEmpty.Add((display, "selectedAsset"));
        }

        /// <summary>A row of the frame's item list: the image (or the text sign), the lock sign and the selection look.</summary>
        static AssetCaseItemList CaseItemRow()
        {
            var row = Rect(Wiring.Prefab("CaseItemRow", typeof(Image), typeof(AssetCaseItemList)), 280, 60, 0, 0, 0.5f).GetComponent<AssetCaseItemList>();
            Set(row, "assetImage", Centre(Wiring.Add("Image", row.transform, typeof(Image)), 50, 50).GetComponent<Image>());
            var textSign = Wiring.Add<Text>("TextSign", row.transform);
            textSign.text = "T";
            textSign.gameObject.SetActive(false);
            Set(row, "textImage", textSign.gameObject);
            Set(row, "lockImage", Rect(Wiring.Add("Lock", row.transform, typeof(Image)), 20, 20, -10, -10, 1));
            Set(row, "selectionDisplay", Wiring.Add<CanvasGroup>("Selection", row.transform));
            foreach (var g in row.GetComponentsInChildren<Graphic>(true)) g.raycastTarget = g.gameObject == row.gameObject;
            var preview = Centre(Wiring.Prefab("ItemPreview", typeof(Image), typeof(AssetPreview)), 100, 100);
            Set(preview.GetComponent<AssetPreview>(), "icon", preview.GetComponent<Image>());
            Set(row, "assetPreviewPrefab", preview);
            Set(row, "assetPreviewPrefabMobile", preview);
            return row;
        }

        /// <summary>An item outline: its preview and lock images, the corner handles (named alike in
        /// both outlines), and with handles the move handle over the item and the rotate handle above.</summary>
        static ItemOutline Outline(string name, bool handles)
        {
            var outline = Centre(Wiring.Prefab(name, typeof(ItemOutline)), 0, 0).GetComponent<ItemOutline>();
            var overView = Wiring.Add<Image>("OverView", outline.transform);
            overView.color = new Color(1, 1, 1, 0.3f);
            Set(outline, "overView", overView);
            if (handles) Wiring.Add("MoveHandle", outline.transform, typeof(Image), typeof(MoveHandle)).GetComponent<Image>().color = Color.clear;
            foreach (var (corner, ax, ay) in new[] { ("BottomLeft", 0, 0), ("TopLeft", 0, 1), ("TopRight", 1, 1), ("BottomRight", 1, 0) })
            {
                var rt = (RectTransform)Wiring.Add(corner, outline.transform, handles ? new[] { typeof(Image), typeof(ResizeHandle) } : new[] { typeof(ResizeHandle) }).transform;
                rt.anchorMin = rt.anchorMax = new Vector2(ax, ay);
                rt.sizeDelta = new Vector2(20, 20);
            }
            if (handles)
            {
                var rotate = (RectTransform)Wiring.Add("RotateHandle", outline.transform, typeof(Image), typeof(RotateHandle)).transform;
                rotate.anchorMin = rotate.anchorMax = new Vector2(0.5f, 1);
                rotate.sizeDelta = new Vector2(24, 24);
                rotate.anchoredPosition = new Vector2(0, 40);
            }
            var lockSign = Rect(Wiring.Add("Lock", outline.transform, typeof(Image)), 20, 20, -10, -10, 1).GetComponent<Image>();
            lockSign.raycastTarget = false;
            Set(outline, "lockImage", lockSign);
            return outline;
        }

        /// <summary>A rect of the given size centred on its parent.</summary>
        static GameObject Centre(GameObject go, float width, float height)
        {
            var rt = (RectTransform)go.transform;
            rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(width, height);
            rt.anchoredPosition = Vector2.zero;
            return go;
        }
    }
}
