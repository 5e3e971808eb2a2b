/*
 * Edits one user profile through a working copy. SetUpEditor runs on UserSelector.OnUserSelected:
 * it records the chosen user as original, copies its name, avatar data and icon path into
 * temporaryUser, and fills the name field and icon preview. Name and avatar edits change only the
 * copy. SaveUser or SaveCurrentUser then asks UserManager.ModifyUser to put the copy in place of
 * original and, on success, writes the previewed icon as a PNG. Deletion goes through a
 * confirmation alert before UserManager.DeleteUser.
 */
using System.IO;
using PELVOTIX;
using PELVOTIX.Avatar;
using PELVOTIX.Serialization;
using PELVOTIX.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PELVOTIX.Navigation
{
    public class UserEditor : MonoBehaviour
    {
        //User data of the user being modified
        [SerializeField]
        UserData temporaryUser;
        //User data of the user being edited
        [SerializeField]
        UserData original;
        //Gets the user index in the data sctructure of UserManager
        [SerializeField]
        int userIndex;
        //UI element that shows the name of the user being modified
        [SerializeField]
        InputField InputName;
        //UI element that saves the user being modified
        [SerializeField]
        Button userSaveButton;
        //UI element that refers to the user's icon
        [SerializeField]
        Image iconSlot;
        //Texture shown when the user has no icon
        [SerializeField]
        Texture2D defaultTexture;
        /// <summary>
        /// Starts with an empty working copy, so name and avatar setters have an object to write to
        /// before any user is set up.
        /// </summary>
        private void Awake()
        {
            temporaryUser = new UserData();
        }
        void Start()
        {
            // UserSelector raises OnUserSelected only in its Edition and EditionInApp steps, so
            // the editor is filled only from those steps.
            UserSelector.OnUserSelected += SetUpEditor;
            iconSlot.preserveAspect = true;
        }

        /// <summary>
        /// Save is enabled only for a non-empty name with no character that is invalid in file
        /// names, because the name becomes both a folder name and a file name under Users. For
        /// example, "Ana/B" disables the button.
        /// </summary>
        public void UpdateUserName(string newName)
        {
            temporaryUser.name = newName;
            if (string.IsNullOrEmpty(temporaryUser.name) || temporaryUser.name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                userSaveButton.interactable = false;
            }
            else
            {
                userSaveButton.interactable = true;
            }
        }
        
        public void SetAvatarData(AvatarData data)
        {
            temporaryUser.avatarData = data;
        }

        public AvatarData GetAvatarData()
        {
            return temporaryUser.avatarData;
        }
		

        /// <summary>
        /// Encodes the texture of the current preview sprite to PNG and overwrites the file at
        /// temporaryUser.iconPath, so iconPath must be set first, as both save methods do. It then
        /// raises UserManager.OnAvailableUsersUpdated.
        /// </summary>
        private void SaveUserIcon()
        {
            byte[] image = iconSlot.sprite.texture.EncodeToPNG();
            FileStream fs = System.IO.File.Open(temporaryUser.iconPath, FileMode.Create);
            BinaryWriter bw = new BinaryWriter(fs);
            bw.Write(image);
            fs.Close();
            UserManager.OnAvailableUsersUpdated();
        }


        /// <summary>
        /// Builds the folder path the working copy would have under its current, possibly unsaved,
        /// name.
        /// </summary>
        public string GetPathTempUser()
        {
            return Path.Combine(GameManager.RootPath, "PELVOTIXProjects", "Users", temporaryUser.name);
        }

        public void SaveUser()
        {

            // Example: a user named "Ana" gets RootPath/PELVOTIXProjects/Users/Ana/Ana.png.
            temporaryUser.iconPath = Path.Combine(GameManager.RootPath, "PELVOTIXProjects", "Users", temporaryUser.name, temporaryUser.name + ".png");
            // ModifyUser returns false when original is not listed or when a folder already exists
            // for a changed name; both cases are shown as the name-exists toast.
            if (UserManager.Instance.ModifyUser(original, temporaryUser))
            {
                // ModifyUser has already deleted the old PNG and, on a rename, moved the folder,
                // so the icon is written into the folder under the new name.
                SaveUserIcon();
                // Goes back to Selection, or to FirstCreation if no users are listed.
                UserSelector.Instance.EnterSelectionMode();

            }
            else
            {
                ToastManager.Toast(GameManager.Instance.GetTextForKey("TO_name_exists"), ToastManager.ToastStyle.Alert);
            }


        }

        /// <summary>
        /// Variant for editing the active user; a failed save shows nothing. After
        /// ExitUserSelection the step is Out, so UserSelector.SelectUser takes its default branch
        /// and makes the saved copy the active user in UserManager.
        /// </summary>
        public void SaveCurrentUser()
        {
            temporaryUser.iconPath = Path.Combine(GameManager.RootPath, "PELVOTIXProjects", "Users", temporaryUser.name, temporaryUser.name + ".png");
            if (UserManager.Instance.ModifyUser(original, temporaryUser))
            {
                SaveUserIcon();
                UserSelector.Instance.ExitUserSelection();
                UserSelector.Instance.SelectUser(temporaryUser);
            }
        }

        /// <summary>
        /// The cancel action is an empty lambda, so only confirming leads to DeleteCurrentUser.
        /// </summary>
        public void AskDelete()
        {

            ModalManager.Alert(DeleteCurrentUser, () => { },
                GameManager.Instance.GetTextForKey("AL_profile_deletion_title"),
                GameManager.Instance.GetTextForKey("AL_profile_deletion_desc"),
                GameManager.Instance.GetTextForKey("Action_Confirm").ToUpper(),
                GameManager.Instance.GetTextForKey("GE_cancel").ToUpper()
            );
         }


        public void DeleteCurrentUser()
        {
            // Returns to selection only if the user's folder existed and the user was listed;
            // otherwise UserManager has already shown a failure toast.
            if (UserManager.Instance.DeleteUser(original))
            {
                UserSelector.Instance.EnterSelectionMode();
            }
        }

        //Puts the current UserData as original and a newly created UserData as temporary UserData
        public void SetUpEditor(UserData user)
        {

            // A user not in UserManager's list is ignored, and the editor keeps its previous
            // contents.
            if (UserManager.Instance.availableUsers.Contains(user))
            {
                original = user;

                temporaryUser = new UserData();
                temporaryUser.name = user.name;
                temporaryUser.avatarData = user.avatarData;
                temporaryUser.iconPath = user.iconPath;
                userIndex = UserManager.Instance.availableUsers.FindIndex((x) => { return x.name == user.name; });

                InputName.placeholder.GetComponent<Text>().text = user.name;
                InputName.text = user.name;


                //Verifies if the user doesn't have an icon
                if (!System.IO.File.Exists(user.iconPath))
                {
                    // Points both the original and the copy at the standard Users/name/name.png
                    // path before the existence check below.
                    user.iconPath = Path.Combine(GameManager.RootPath, "PELVOTIXProjects", "Users", user.name, user.name + ".png");
                    temporaryUser.iconPath = user.iconPath;
                }


                if (System.IO.File.Exists(user.iconPath))
                {
                    Texture2D texture = FileImportManager.instance.Convert(System.IO.File.ReadAllBytes(user.iconPath), false, true);
                    iconSlot.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
                    // The preview's short side is 270 units. For example, a 540x270 icon has ratio
                    // 2 and gets a 540x270 size; a 270x540 icon has ratio 0.5 and gets 270x540.
                    float ratio = texture.width / (float)texture.height;
                    if (ratio > 1)
                    {
                        iconSlot.rectTransform.sizeDelta = new Vector2(270 * ratio, 270);
                    }
                    else
                    {
                        iconSlot.rectTransform.sizeDelta = new Vector2(270, 270 / ratio);
                    }

                }
                else
                {
                    // Without an icon file on disk, the preview shows defaultTexture.
                    iconSlot.sprite = Sprite.Create(defaultTexture, new Rect(0, 0, defaultTexture.width, defaultTexture.height), Vector2.zero);
                    float ratio = defaultTexture.width / (float)defaultTexture.height;
                    if (ratio > 1)
                    {
                        iconSlot.rectTransform.sizeDelta = new Vector2(270, 270 / ratio);
                    }
                    else
                    {
                        iconSlot.rectTransform.sizeDelta = new Vector2(270 * ratio, 270);
                    }


                }


            }
        }
    }
}
