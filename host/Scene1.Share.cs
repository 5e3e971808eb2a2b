using PELVOTIX.Editor;
using PELVOTIX.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The download-by-code dialog with its error text, the project list's import entry
        /// (ImportProject) and the editor toolbar's backup button. The list items' export entries
        /// are the users' and avatars' areas, the share-code dialog the export area's.
        /// </summary>
        static void Build1_Share(Settings settings)
        {
            var modals = Get<ModalManager>();
            var import = Wiring.Prefab("ImportProjectModal", typeof(ImportProjectModal)).GetComponent<ImportProjectModal>();
            var code = Wiring.Add<InputField>("Code", import.transform);
            code.textComponent = Wiring.Add<Text>("Text", code.transform);
            Set(import, "code", code);
            Set(import, "ErrorMessage", Wiring.Add<Text>("ErrorMessage", import.transform));
            Set(import, "download", Btn("Download", import.transform, import.downloadProject));
            Btn("Close", import.transform, import.close);
            Set(modals, "importProjectModal", import);

            // The editor toolbar's backup: a 50x50 button at its right end.
            var backup = (RectTransform)Wiring.Add("BACKUP", Commands.Find("Toolbar").transform, typeof(Image), typeof(Button), typeof(ToolbarDefaultButton)).transform;
            backup.anchorMin = backup.anchorMax = backup.pivot = Vector2.one;
            backup.sizeDelta = new Vector2(50, 50);
            backup.anchoredPosition = new Vector2(-10, -10);
            Set(backup.GetComponent<ToolbarDefaultButton>(), "action", ToolbarManager.DefaultAction.BACKUP);
            backup.GetComponent<Button>().onClick.AddListener(backup.GetComponent<ToolbarDefaultButton>().OnClick);

            var importEntry = Wiring.Add("ImportProject", null, typeof(ImportProject), typeof(Button));
            importEntry.GetComponent<Button>().onClick.AddListener(importEntry.GetComponent<ImportProject>().ImportModal);
        }
    }
}
