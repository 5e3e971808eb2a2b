/*
 * Sets up comic export in code. ExportManager gets its camera, blank watermarks, one material per
 * effect shader, and two capture components left disabled; components are looked up before being
 * added, as Build1_Editor does for the same object. The export dialog is built from a prefab with
 * a format panel and an effect panel, wired to the modal's DisplayEffectPanel and
 * DisplayMainPanel, with one button per format and per effect and four sliders feeding the modal's
 * update methods. Two toolbar buttons open it, and the project-code dialog is registered with
 * ModalManager. ExportOverScreens, ExportRect and ExportButton give the pieces their sorting
 * canvas and centred placement.
 */
using System;
using System.Linq;
using FFmpegOut;
using PELVOTIX.Editor;
using PELVOTIX.Editor.Disposition;
using PELVOTIX.Utilities;
using PELVOTIX.Utilities.Effect;
using PELVOTIX.Utilities.Export;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Effect = PELVOTIX.Utilities.Effect.PostProcessEffect.Effect;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Comic export: ExportManager's camera, page renderer, effects, watermarks and video
        /// capture; the export dialog (ExportModal prefab) and the toolbar buttons that open it;
        /// the project-code dialog of the share path.
        /// </summary>
        static void Build1_Export(Settings settings)
        {
            // Its page renderer (the editor's export renderer), camera and effects serve the editor's thumbnails too.
            var manager = Get<ExportManager>();
            var go = manager.gameObject;
            Set(manager, "c", go.GetComponent<Camera>() ?? go.AddComponent<Camera>());
            Set(manager, "watermark", Wiring.Blank(64, 16));
            Set(manager, "watermark_EN", Wiring.Blank(64, 16));
            var effect = go.GetComponent<PostProcessEffect>() ?? go.AddComponent<PostProcessEffect>();
            // Each name is used three times: as the shader path under PELVOTIX/, as the material's
            // name, and as the PostProcessEffect field that receives it, so all three must match.
            foreach (var m in new[] { "standard", "colorized", "sepia", "grayscale", "negative", "cartoonize" })
            {
                // The shaders' default values: neutral colour factors, a middle line width.
                var material = new Material(Shader.Find("PELVOTIX/" + m)) { name = m };
                foreach (var (property, value) in new[] { ("_Saturation", 1f), ("_Contrast", 1f), ("_Brightness", 1f), ("_Level", 0.5f) })
                    material.SetFloat(property, value);
                Set(effect, m, material);
            }
            // Both components are added disabled, so neither runs Unity callbacks such as Update
            // until something enables it.
            go.AddComponent<FrameRateController>().enabled = false;
            go.AddComponent<CameraCapture>().enabled = false;

            // The export dialog (1000x700): the format page, then the effect page.
            var modalGo = ExportOverScreens(Wiring.Prefab("ExportModal", typeof(Image), typeof(ExportModal)));
            ExportRect(modalGo, 0, 0, 1000, 700);
            var modal = modalGo.GetComponent<ExportModal>();
            var main = Wiring.Add<CanvasGroup>("MainPanel", modalGo.transform);
            var effects = Wiring.Add<CanvasGroup>("EffectPanel", modalGo.transform);
            Set(modal, "mainPanel", main);
            Set(modal, "effectPanel", effects);
            // The effect preview sits 180 above the effect panel's centre and is 400 by 300.
            Set(modal, "preview", ExportRect(Wiring.Add("EffectPreview", effects.transform, typeof(Image)), 0, 180, 400, 300).GetComponent<Image>());
            // x is raised by 200 before each button, so the first 180-wide format button is
            // centred at -300 and the next at -100, leaving 20 between them.
            float x = -500;
            foreach (ExportFormat f in Enum.GetValues(typeof(ExportFormat)))
            {
                var b = ExportRect(Wiring.Add("Format" + f, main.transform, typeof(Image), typeof(Button), typeof(ExportModalFormatButton)), x += 200, 150, 180, 180).GetComponent<ExportModalFormatButton>();
                Set(b, "format", f);
                Set(b, "modal", modal);
                Set(b, "image", b.GetComponent<Image>());
                Set(b, "label", Wiring.Add<TextMeshProUGUI>("Label", b.transform));
                b.GetComponent<Button>().onClick.AddListener(b.OnClick);
            }
            var strip = ExportRect(Wiring.Add("Effects", effects.transform), 0, -30, 900, 80);
            // Same pattern with a step of 150: the 140-wide effect buttons are centred at -375,
            // -225, -75 and onwards, 10 apart, within the 900-wide strip.
            x = -525;
            foreach (Effect e in Enum.GetValues(typeof(Effect)))
            {
                var b = ExportRect(Wiring.Add("Effect" + e, strip.transform, typeof(Image), typeof(Button), typeof(ExportModalEffectButton)), x += 150, 0, 140, 80).GetComponent<ExportModalEffectButton>();
                Set(b, "effect", e);
                Set(b, "modal", modal);
                Set(b, "Selected", Wiring.Add("Selected", b.transform));
                Set(b, "label", Wiring.Add<TextMeshProUGUI>("Label", b.transform));
                Set(b, "preview", b.GetComponent<Image>());
                b.GetComponent<Button>().onClick.AddListener(b.OnClick);
            }
            var sliders = ExportRect(Wiring.Add("Sliders", effects.transform), 0, -180, 600, 160);
            // y drops by 40 before each slider, so the four sliders sit at 60, 20, -20 and -60
            // within the 160-high Sliders rect.
            float y = 100;
            foreach (var (name, set) in new (string, UnityEngine.Events.UnityAction<float>)[] { ("saturation", modal.UpdateSaturation), ("contrast", modal.UpdateContrast),
                         ("brightness", modal.UpdateBrightness), ("lineWidth", modal.UpdateLineWitdh) })
            {
                // The object name capitalises the first letter, so lineWidth becomes LineWidth,
                // while the unchanged name is the modal field the slider is stored in.
                var s = ExportRect(Wiring.Add(char.ToUpper(name[0]) + name.Substring(1), sliders.transform, typeof(Image), typeof(Slider)), 0, y -= 40, 600, 30).GetComponent<Slider>();
                // Only the maximum is set; the minimum stays at the Slider default of 0.
                s.maxValue = 200;
                s.onValueChanged.AddListener(set);
                Set(modal, name, s);
            }
            var toggle = ExportRect(Wiring.Add("ImportAfterward", main.transform, typeof(Image), typeof(Toggle)), -300, -150, 300, 50).GetComponent<Toggle>();
            toggle.onValueChanged.AddListener(modal.ImportAfterward);
            // The modal keeps the toggle's GameObject, not the Toggle component.
            Set(modal, "toggle", toggle.gameObject);
            Set(modal, "share", ExportButton("ShareProject", main.transform, 150, -300, modal.ShareProject));
            // ChooseEffect and ConfirmExport share the position (380, -300) but sit in different
            // panels, and ChooseFormat mirrors them at -380.
            ExportButton("ChooseEffect", main.transform, 380, -300, modal.DisplayEffectPanel);
            ExportButton("ChooseFormat", effects.transform, -380, -300, modal.DisplayMainPanel);
            ExportButton("PreviousEffect", effects.transform, -470, -30, modal.PreviousEffect);
            ExportButton("NextEffect", effects.transform, 470, -30, modal.NextEffect);
            ExportButton("ConfirmExport", effects.transform, 380, -300, modal.ManageExport);

            // The toolbar buttons that open the dialog.
            var toolbar = Get<ToolbarManager>();
            // The bar is the object named Toolbar among StandIn.Player.Objects when one exists,
            // and otherwise the ToolbarManager's own transform.
            var bar = StandIn.Player.Objects.FirstOrDefault(o => o.name == "Toolbar")?.transform ?? toolbar.transform;
            Set(toolbar, "exportModalPrefab", modal);
            foreach (var action in new[] { ToolbarManager.DefaultAction.EXPORT, ToolbarManager.DefaultAction.SHARE })
            {
                // At the right of the editor's toolbar buttons.
                var b = ExportRect(ExportButton(action.ToString(), bar, 0, 0, null).gameObject, action == ToolbarManager.DefaultAction.EXPORT ? 560 : 470, 0, 80, 50).AddComponent<ToolbarDefaultButton>();
                Set(b, "action", action);
                b.GetComponent<Button>().onClick.AddListener(b.OnClick);
            }

            // The dialog that shows the code of a shared project.
            var code = ExportRect(ExportOverScreens(Wiring.Prefab("ExportProjectModal", typeof(Image), typeof(ExportProjectModal))), 0, 0, 600, 300).GetComponent<ExportProjectModal>();
            // The code field is 400 by 60 and sits 50 above the dialog's centre, with the copy and
            // close buttons side by side below it.
            Set(code, "code", ExportRect(Wiring.Add("ProjectCode", code.transform, typeof(Image), typeof(InputField)), 0, 50, 400, 60).GetComponent<InputField>());
            ExportButton("CopyCode", code.transform, -100, -80, code.copyCode);
            ExportButton("CloseCode", code.transform, 100, -80, code.close);
            Set(Get<ModalManager>(), "exportProjectModal", code);
        }

        /// <summary>A dialog drawn over the screens; a click in it selects no frame behind it (CaseSelector skips "Overlay").</summary>
        static GameObject ExportOverScreens(GameObject go)
        {
            // Unity accepts only tags defined in the project, so "Overlay" has to exist there.
            go.tag = "Overlay";
            // A nested Canvas with overrideSorting uses its own sortingOrder of 10 instead of its
            // parent's, so it draws above canvases with lower orders.
            var canvas = go.AddComponent<Canvas>();
            canvas.overrideSorting = true;
            canvas.sortingOrder = 10;
            return go;
        }

        /// <summary>A centred rect: position and size in its parent.</summary>
        static GameObject ExportRect(GameObject go, float x, float y, float width, float height)
        {
            // The pivot is left untouched, so x and y place the pivot relative to the parent's
            // centre.
            var rt = (RectTransform)go.transform;
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = new Vector2(x, y);
            rt.sizeDelta = new Vector2(width, height);
            return go;
        }

        /// <summary>
        /// Every button is 150 by 60; a null onClick adds no listener, leaving the caller to attach
        /// one.
        /// </summary>
        static Button ExportButton(string name, Transform parent, float x, float y, UnityEngine.Events.UnityAction onClick)
        {
            var b = ExportRect(Wiring.Add(name, parent, typeof(Image), typeof(Button)), x, y, 150, 60).GetComponent<Button>();
            if (onClick != null) b.onClick.AddListener(onClick);
            return b;
        }
    }
}
