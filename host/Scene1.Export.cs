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
        /// J19 comic export: ExportManager's camera, page renderer, effects, watermarks and video
        /// capture; the export dialog (ExportModal prefab) and the toolbar buttons that open it;
        /// the project-code dialog of the share path.
        /// </summary>
        static void Build1_Export(Settings settings)
        {
            // The camera, effects and page renderer may already be there for the editor's thumbnails.
            var manager = Get<ExportManager>();
            var go = manager.gameObject;
            Set(manager, "c", go.GetComponent<Camera>() ?? go.AddComponent<Camera>());
            Set(manager, "watermark", Wiring.Blank(64, 16));
            Set(manager, "watermark_EN", Wiring.Blank(64, 16));
            var effect = go.GetComponent<PostProcessEffect>() ?? go.AddComponent<PostProcessEffect>();
            foreach (var m in new[] { "standard", "colorized", "sepia", "grayscale", "negative", "cartoonize" })
                Set(effect, m, new Material(Shader.Find("PELVOTIX/" + m)) { name = m });
            go.AddComponent<FrameRateController>().enabled = false;
            go.AddComponent<CameraCapture>().enabled = false;
            // The viewport whose size the manager sets, holding the page renderer it draws pages with.
            if (go.GetComponentInChildren<PageRenderer>(true) == null)
            {
                var page = Wiring.Add("Page", Wiring.Add("ExportViewport", go.transform).transform, typeof(Image), typeof(PageRenderer));
                Set(page.GetComponent<PageRenderer>(), "pageBackground", page.GetComponent<Image>());
            }

            // The loading overlay that every export runs its work behind.
            var loading = Get<LoadingManager>().gameObject;
            if (loading.GetComponent<CanvasGroup>() == null)
            {
                var group = loading.AddComponent<CanvasGroup>();
                group.alpha = 0;
                group.blocksRaycasts = false;
                Wiring.Add("Message", loading.transform, typeof(Text), typeof(LocalizedText));
            }

            // The export dialog.
            var modalGo = Wiring.Prefab("ExportModal", typeof(ExportModal));
            var modal = modalGo.GetComponent<ExportModal>();
            var main = Wiring.Add<CanvasGroup>("MainPanel", modalGo.transform);
            var effects = Wiring.Add<CanvasGroup>("EffectPanel", modalGo.transform);
            Set(modal, "mainPanel", main);
            Set(modal, "effectPanel", effects);
            var preview = Wiring.Add<Image>("Preview", effects.transform);
            Set(modal, "preview", preview);
            foreach (ExportFormat f in Enum.GetValues(typeof(ExportFormat)))
            {
                var b = Wiring.Add("Format" + f, main.transform, typeof(Button), typeof(ExportModalFormatButton)).GetComponent<ExportModalFormatButton>();
                Set(b, "format", f);
                Set(b, "modal", modal);
                Set(b, "image", Wiring.Add<Image>("Icon", b.transform));
                Set(b, "label", Wiring.Add<TextMeshProUGUI>("Label", b.transform));
                b.GetComponent<Button>().onClick.AddListener(b.OnClick);
            }
            var strip = Wiring.Add("Effects", effects.transform);
            foreach (Effect e in Enum.GetValues(typeof(Effect)))
            {
                var b = Wiring.Add("Effect" + e, strip.transform, typeof(Button), typeof(ExportModalEffectButton)).GetComponent<ExportModalEffectButton>();
                Set(b, "effect", e);
                Set(b, "modal", modal);
                Set(b, "Selected", Wiring.Add("Selected", b.transform));
                Set(b, "label", Wiring.Add<TextMeshProUGUI>("Label", b.transform));
                Set(b, "preview", Wiring.Add<Image>("Preview", b.transform));
                b.GetComponent<Button>().onClick.AddListener(b.OnClick);
            }
            var sliders = Wiring.Add("Sliders", effects.transform);
            foreach (var (name, set) in new (string, Action<float>)[] { ("saturation", modal.UpdateSaturation), ("contrast", modal.UpdateContrast),
                         ("brightness", modal.UpdateBrightness), ("lineWidth", modal.UpdateLineWitdh) })
            {
                var s = Wiring.Add<Slider>(char.ToUpper(name[0]) + name.Substring(1), sliders.transform);
                s.maxValue = 200;
                s.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<float>(set));
                Set(modal, name, s);
            }
            var toggle = Wiring.Add<Toggle>("ImportAfterward", main.transform);
            toggle.onValueChanged.AddListener(modal.ImportAfterward);
            Set(modal, "toggle", toggle.gameObject);
            var share = ExportButton("Share", main.transform, modal.ShareProject);
            Set(modal, "share", share);
            ExportButton("Next", main.transform, modal.DisplayEffectPanel);
            ExportButton("Back", effects.transform, modal.DisplayMainPanel);
            ExportButton("PreviousEffect", effects.transform, modal.PreviousEffect);
            ExportButton("NextEffect", effects.transform, modal.NextEffect);
            ExportButton("Export", effects.transform, modal.ManageExport);

            // The toolbar buttons that open the dialog.
            var toolbar = Get<ToolbarManager>();
            var bar = StandIn.Player.Objects.FirstOrDefault(o => o.name == "Toolbar")?.transform ?? toolbar.transform;
            Set(toolbar, "exportModalPrefab", modal);
            Set(toolbar, "exportTabletPrefab", modal);
            foreach (var action in new[] { ToolbarManager.DefaultAction.EXPORT, ToolbarManager.DefaultAction.SHARE })
            {
                var b = Wiring.Add(action.ToString(), bar, typeof(Button), typeof(ToolbarDefaultButton)).GetComponent<ToolbarDefaultButton>();
                Set(b, "action", action);
                b.GetComponent<Button>().onClick.AddListener(b.OnClick);
            }

            // The dialog that shows the code of a shared project.
            var code = Wiring.Prefab("ExportProjectModal", typeof(ExportProjectModal)).GetComponent<ExportProjectModal>();
            Set(code, "code", Wiring.Add<InputField>("Code", code.transform));
            ExportButton("Copy", code.transform, code.copyCode);
            ExportButton("Close", code.transform, code.close);
            Set(Get<ModalManager>(), "exportProjectModal", code);
        }

        static Button ExportButton(string name, Transform parent, UnityEngine.Events.UnityAction onClick)
        {
            var b = Wiring.Add<Button>(name, parent);
            b.onClick.AddListener(onClick);
            return b;
        }
    }
}
