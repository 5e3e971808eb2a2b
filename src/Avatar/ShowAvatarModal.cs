/*
 * Opens the avatar editor modal from a prefab and handles what it returns. Each public entry point
 * shows a fresh modal and passes AvatarEditor.Init an edition mode, a body part, a finish handler,
 * optional input data and a callback. When the editor finishes, SetTextureImage hands the result
 * to the user components, or FillSaveClose saves it under the active user's folder. Both handlers
 * copy the output, dismiss the modal and unload unused assets. editionMode and avatarCreationOut
 * outlive the session, so the save methods act on the last one.
 */
using PELVOTIX.Navigation;
using PELVOTIX.Utilities;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PELVOTIX.Avatar
{
    public class ShowAvatarModal : MonoBehaviour
    {
       

        [Header("Requisite parameter")]
        [SerializeField]
        private GameObject AvatarModalPrefab;

        [Header("Pptional parameter")]
        [SerializeField]
        private UserEditor userEditor;

        [SerializeField]
        private UserCreator userCreator;

        [SerializeField]
        private UserImagePicker userImagePicker;

        private AvatarEditor avatarEditor;

        /// <summary>
        /// Set by each entry point and read later by the save methods, which pass it to
        /// SaveAnatomyProject.
        /// </summary>
        private AvatarEditor.EditionMode editionMode;

        /// <summary>
        /// Copy of the editor's output. The save methods read it after the modal has been
        /// dismissed.
        /// </summary>
        private AvatarEditor.AvatarCreationOut avatarCreationOut;





        /*
         * Create avatar project (this method use for the frist time profil creation)
         */

        public void CreattHeadAvatarProfil() {
            // The editor is built inside the loading callback, and its completion callback turns
            // the loading status back off.
            Action action = () => {

                CreatAvatarProjectForProfil(AvatarManager.BodyPart.Head, () => {
                    LoadingManager.Instance.SetLoadingStatus(false);
                });
         
            };
            LoadingManager.Instance.SetLoadingStatus(true, action);
        }

        public void EditHeadAvatarProfil()
        {
            Action action = () => {

                EditAvatarProjectForProfil(AvatarManager.BodyPart.Head, () =>
                {
                    LoadingManager.Instance.SetLoadingStatus(false);
                });

            };
            LoadingManager.Instance.SetLoadingStatus(true, action);


        }
        private void CreatAvatarProjectForProfil(AvatarManager.BodyPart bodyPart, System.Action callback = null)
        {
            
            initAvatarEditor();
            if  (avatarEditor == null) {
                Debug.LogError("Can't find avatarEditor Component");
                return;
            }
            editionMode = AvatarEditor.EditionMode.NewAvatar;

            // SetTextureImage is the finish handler here, so the result goes to the profile
            // components instead of being saved.
            avatarEditor.Init(editionMode, AvatarManager.BodyPart.Head, SetTextureImage, null, callback);


        }

        private void EditAvatarProjectForProfil(AvatarManager.BodyPart bodyPart, System.Action callback = null)
        {
            
            initAvatarEditor();
            if (avatarEditor == null) {
                Debug.LogError("Can't find avatarEditor Component");
                return;
            }
            editionMode = AvatarEditor.EditionMode.EditAvatar;

            // Starts from userEditor's avatar data, so userEditor must be assigned for this path.
            avatarEditor.Init(editionMode, AvatarManager.BodyPart.Head, SetTextureImage, userEditor.GetAvatarData(), callback);

        }






        /*
         * Create new avatar project (this method can be used in all the scene )
         */


        public void NewAvatarProject(string  avatarName = null,System.Action callback = null)
        {
       
            initAvatarEditor();
            if (avatarEditor == null)
            {
                Debug.LogError("Can't find avatarEditor Component");
                return;
            }

            editionMode = AvatarEditor.EditionMode.NewAvatar;

            // A null name leaves the editor's name as it is.
            if (avatarName != null) {
                avatarEditor.SetAvatarName(avatarName);
            }
           
            avatarEditor.Init(editionMode, AvatarManager.BodyPart.Head, FillSaveClose,null,callback);


        }

        public void NewPositionAvatar(AvatarData avatarDataIn, System.Action callback = null)
        {


            editionMode = AvatarEditor.EditionMode.CreatVersion;
            initAvatarEditor();
            if (avatarEditor == null)
            {
                Debug.LogError("Can't find avatarEditor Component");
                return;
            }

            // Uses the Chest body part with the given data as input. The CreatVersion mode reaches
            // SaveAnatomyProject when FillSaveClose saves.
            avatarEditor.Init(editionMode, AvatarManager.BodyPart.Chest, FillSaveClose, avatarDataIn, callback);


        }


        public void EditHeadAvatarProject(AvatarData avatarDataIn, System.Action callback = null)
        {
           
       
            editionMode = AvatarEditor.EditionMode.EditAvatar;
            initAvatarEditor();
            if (avatarEditor == null)
            {
                Debug.LogError("Can't find avatarEditor Component");
                return;
            }

            avatarEditor.Init(editionMode, AvatarManager.BodyPart.Head, FillSaveClose, avatarDataIn, callback);


        }


        private void initAvatarEditor()
         {
            // Each call makes and shows a new modal instance, so avatarEditor always points at the
            // latest one. It is null when the prefab holds no AvatarEditor, and callers check for
            // that.
            GameObject avatarModalInstance = Instantiate(AvatarModalPrefab);

            ModalManager.ShowModal(avatarModalInstance);
            avatarEditor = avatarModalInstance.GetComponentInChildren<AvatarEditor>();
        }

        private void FillTextureDataOut()
        {
            // Takes the output before the modal is dismissed, because the later steps read
            // avatarCreationOut rather than the editor.
            avatarCreationOut = AvatarEditor.GetCopyAvatarCreationOut(avatarEditor.avatarCreationOut);
        }

        
        private void SetTextureImage() {

            FillTextureDataOut();
            // userImagePicker must be assigned for this path. userEditor and userCreator are
            // optional and are skipped when null.
            userImagePicker.SetUserImage(avatarCreationOut.textureOut);
            userEditor?.SetAvatarData(avatarCreationOut.avatarDataOut);
            userCreator?.SetAvatarData(avatarCreationOut.avatarDataOut);

            avatarEditor.DismissAvatarModal();
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
        }



        public void SaveAvatarToPng() {

            // Does nothing until an editor session has produced a texture.
            if (avatarCreationOut.textureOut != null) {
                // A nameless avatar takes the active user's name. ActiveUser is read here without
                // a check, which TryToSaveAvatarToPng supplies.
                if (avatarCreationOut.avatarDataOut.name == null) { 
                    avatarCreationOut.avatarDataOut.name = UserManager.Instance.ActiveUser.name;                
                }
                string pathSave = UserManager.Instance.ActiveUserPath;
                AvatarEditor.SaveAnatomyProject(editionMode, avatarCreationOut, pathSave);
            }
           

            
        }


        public void TryToSaveAvatarToPng() {
            // Skips saving when no user is active.
            if (UserManager.Instance.ActiveUser != null) { 
                SaveAvatarToPng();
            }
        
        }


        public void SaveTempEditUserAvatarToPng()
        {
            // Saves only the output of an EditAvatar session, into userEditor's temporary user
            // folder.
            if (avatarCreationOut.textureOut != null && editionMode == AvatarEditor.EditionMode.EditAvatar )
            {
                string pathSave = userEditor.GetPathTempUser();
                AvatarEditor.SaveAnatomyProject(editionMode, avatarCreationOut, pathSave);
            }
            
        }


        public void FillSaveClose()
        {
            // The output must be copied before saving, and the modal is dismissed only after the
            // save has read it.
            FillTextureDataOut();
            SaveAvatarToPng();         
            avatarEditor.DismissAvatarModal();
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
        }
 
    }
}
