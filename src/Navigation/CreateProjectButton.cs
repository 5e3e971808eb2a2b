/*
 * Drives the new-project dialog: the button stays disabled until the typed name is usable as a
 * file name, and a click creates a project with no format, empties the field, closes the modal and
 * advances the creation flow.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using PELVOTIX.Utilities;
using PELVOTIX.Serialization;
using UnityEngine.SceneManagement;

namespace PELVOTIX.Navigation
{

    public class CreateProjectButton : MonoBehaviour
    {
        [SerializeField] InputField field;
        [SerializeField] Button createButton;
        private string temporaryName;
        private ProjectManager manager;

        // Start is called before the first frame update
        public void Start()
        {
            manager = ProjectManager.Instance;
            temporaryName = "";
            createButton.interactable = false;
            field.onValueChanged.AddListener(UpdateName);
            createButton.onClick.AddListener(OnClick);
        }

        public void UpdateName(string name)
        {
            temporaryName = name;
            // Rejects empty names, names containing any character invalid in a file name, and
            // names over 40 characters; e.g. "Ch/1" fails on the slash.
            if (string.IsNullOrEmpty(temporaryName) || temporaryName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || temporaryName.Length > 40)
                createButton.interactable = false;
            else
                createButton.interactable = true;
        }

        public void OnClick()
        {
            manager.NewProject(field.text,ComicData.Format.NONE);
            // Emptying the field raises onValueChanged, which runs UpdateName and disables the
            // button again for the next use.
            field.text = "";
            ModalManager.DissMissModal();
            StateManager.Instance.NextCreationStep();
            return;
        }
    }
}
