/*
 * Lets the user name a new avatar and start creating it. Each edit of the input field checks the
 * name and enables the create button only for valid names. A click opens a new avatar project with
 * that name through the ShowAvatarModal on the same object, behind a loading screen. Start must
 * run first, since it wires both listeners.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using PELVOTIX.Avatar;
using PELVOTIX.Utilities;

namespace PELVOTIX.Navigation
{
    public class CreateAvatarCharacterButton : MonoBehaviour
    {
        [SerializeField]
        private InputField field;

        [SerializeField]
        private Button createButton;

        private string temporaryName;

        public void Start()
        {
            // The button starts disabled, so a click cannot happen before a valid name is typed.
            temporaryName = "";
            createButton.interactable = false;
            field.onValueChanged.AddListener(UpdateName);
            createButton.onClick.AddListener(OnClick);
        }

        public void UpdateName(string name)
        {
            temporaryName = name;
            // A name is refused when empty, when it has a character invalid in file names, or when
            // it is over 40 characters. For example, "Hero" passes, while "a/b" fails because '/'
            // cannot appear in a file name.
            if (string.IsNullOrEmpty(temporaryName) || temporaryName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || temporaryName.Length > 40)
            {
                createButton.interactable = false;
            }
            else
            {
                createButton.interactable = true;
            }
        }


        public void OnClick()
        {
            // Without a ShowAvatarModal on this object, the click does nothing.
            var mod = GetComponent<ShowAvatarModal>();

            if (mod != null)
            {
                LoadingManager.Instance.SetLoadingStatus(true, () =>
                {
                    // field.text is the same text the listener last checked; the loading screen is
                    // hidden when the modal reports completion.
                    mod.NewAvatarProject(field.text, () =>
                    {
                        LoadingManager.Instance.SetLoadingStatus(false, null);
                    });
                });
                
            }
        }

    }
}
