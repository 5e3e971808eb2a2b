using System.Reflection;
using PELVOTIX.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// J6/J7: the question dialog (share online or export to a file), the dialog showing a
        /// share code, the download-by-code dialog with its error text, and the project list's
        /// import entry (ImportProject), the editor toolbar's backup button.
        /// </summary>
        static void Build1_Share(Settings settings)
        {
            var loading = Get<LoadingManager>();
            if (loading.GetComponent<CanvasGroup>() == null) loading.gameObject.AddComponent<CanvasGroup>();
            if (loading.GetComponentInChildren<LocalizedText>() == null) Wiring.Add("Message", loading.transform, typeof(Text), typeof(LocalizedText));

            var modals = Get<ModalManager>();
            if (Field(modals, "questionModal") == null)
            {
                var question = Wiring.Prefab("QuestionModal", typeof(QuestionModal)).GetComponent<QuestionModal>();
                Set(question, "title", Wiring.Add<Text>("Title", question.transform));
                Set(question, "description", Wiring.Add<Text>("Description", question.transform));
                Set(question, "Button1", ShareButton("Button1", question.transform, question.callBack1));
                Set(question, "Button2", ShareButton("Button2", question.transform, question.callBack2));
                Set(question, "textBtn1", ((Button)Field(question, "Button1")).GetComponentInChildren<Text>());
                Set(question, "textBtn2", ((Button)Field(question, "Button2")).GetComponentInChildren<Text>());
                Set(modals, "questionModal", question);
            }

            var export = Wiring.Prefab("ExportProjectModal", typeof(ExportProjectModal)).GetComponent<ExportProjectModal>();
            Set(export, "code", CodeField(export.transform));
            ShareButton("Copy", export.transform, export.copyCode);
            ShareButton("Close", export.transform, export.close);
            Set(modals, "exportProjectModal", export);

            var import = Wiring.Prefab("ImportProjectModal", typeof(ImportProjectModal)).GetComponent<ImportProjectModal>();
            Set(import, "code", CodeField(import.transform));
            Set(import, "ErrorMessage", Wiring.Add<Text>("ErrorMessage", import.transform));
            Set(import, "download", ShareButton("Download", import.transform, import.downloadProject));
            ShareButton("Close", import.transform, import.close);
            Set(modals, "importProjectModal", import);

            var toolbar = Get<PELVOTIX.Editor.ToolbarManager>();
            var backup = Wiring.Add("BackupButton", toolbar.transform, typeof(Button), typeof(PELVOTIX.Editor.ToolbarDefaultButton));
            Set(backup.GetComponent<PELVOTIX.Editor.ToolbarDefaultButton>(), "action", PELVOTIX.Editor.ToolbarManager.DefaultAction.BACKUP);
            backup.GetComponent<Button>().onClick.AddListener(backup.GetComponent<PELVOTIX.Editor.ToolbarDefaultButton>().OnClick);

            var importEntry = Wiring.Add("ImportProject", null, typeof(ImportProject), typeof(Button));
            importEntry.GetComponent<Button>().onClick.AddListener(importEntry.GetComponent<ImportProject>().ImportModal);
        }

        static Button ShareButton(string name, Transform parent, UnityAction onClick)
        {
            var button = Wiring.Add<Button>(name, parent);
            Wiring.Add<Text>("Text", button.transform);
            button.onClick.AddListener(onClick);
            return button;
        }

        static InputField CodeField(Transform parent)
        {
            var field = Wiring.Add<InputField>("Code", parent);
            field.textComponent = Wiring.Add<Text>("Text", field.transform);
            return field;
        }

        static object Field(object target, string name) =>
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target) is var v && !(v is Object o && o == null) ? v : null;
    }
}
