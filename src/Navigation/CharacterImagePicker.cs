/*
 * Manages the portrait slot of the character editor. An image arrives either from a file import or
 * from the asset editor, and both routes end in SetCharacterImage. That method scales the image so
 * its longest side is at most 512 pixels, puts it in the slot and asks the editor to push it to
 * the selected item. isInSelection blocks a second import while one is pending. isImagePicked
 * decides whether the asset editor starts from a blank white canvas or from the current slot
 * image, and the editor's reset event keeps that flag matched to the selected character.
 */
using PELVOTIX.Drawings;
using PELVOTIX.Utilities;
using UnityEngine;
using UnityEngine.UI;


namespace PELVOTIX.Navigation
{
    public class CharacterImagePicker : MonoBehaviour
    {
        bool isInSelection;
        [SerializeField] Image imageSlot;
        [SerializeField] CharacterEditor editor;

        [SerializeField] CanvasGroup hover;
        bool isAnimating;

        [SerializeField] bool isDisplay;
        bool isImagePicked;

        private void Start()
        {
            editor.OnCharacterReset += ResetImagePicked;
        }

        public void SetCharacterImage(Texture2D tex)
        {
            if (tex != null)
            {
                // The scale factor is 512 divided by the longest side: a 1024×768 image gets 0.5
                // and becomes 512×384. Images whose longest side is 512 or less are used unscaled.
                int maxSize = Mathf.Max(tex.height, tex.width);
                Sprite texSprite;
                if (maxSize > 512)
                {
                    ///Resize !!!
                    Texture2D resizedImage = DrawTools.ResizeTexture(tex, DrawTools.ImageFilterMode.Biliner, 512.0f / maxSize);
                    texSprite = Sprite.Create(resizedImage, new Rect(Vector2.zero, new Vector2(resizedImage.width, resizedImage.height)), Vector2.zero);
                }
                else
                {
                    texSprite = Sprite.Create(tex, new Rect(Vector2.zero, new Vector2(tex.width, tex.height)), Vector2.zero);
                }
                imageSlot.sprite = texSprite;
                editor.UpdateProfilePic();
            }
            // Cleared even when tex is null, so a failed or cancelled import does not block the
            // next one.
            isInSelection = false;
        }

        /// <summary>
        /// Opens the character profile pic entirely in the asset panel.
        /// </summary>
        public void OpenCharacterEditor()
        {
            AssetEditorManager.Instance.gameObject.SetActive(true);
            Texture2D tex;
            if(!isImagePicked)
            {
                // Starts from a blank 512×512 canvas filled with white.
                tex = new Texture2D(512, 512) ;
                Color32[] pixels = tex.GetPixels32() ;
                for (int i = pixels.Length - 1; i >= 0 ; i--)
                {
                    pixels[i] = Color.white;
                }
                tex.SetPixels32(pixels);
            }
            else
            {
                // Copies the slot's pixels into a new texture of the same size, so the asset
                // editor works on a separate texture.
                tex = new Texture2D(imageSlot.sprite.texture.width,imageSlot.sprite.texture.height);
                tex.SetPixels32(imageSlot.sprite.texture.GetPixels32());
            }

            AssetEditorManager.Instance.Initialise(tex, SetCharacterImage);
            // Set once editing starts, so the next opening of the asset editor begins from the
            // slot image.
            isImagePicked = true;
            // Closing the full-screen modal ends asset edition and hides the asset editor object.
            ModalManager.SlideFullScreenModal(AssetEditorManager.Instance.gameObject, () => { AssetEditorManager.Instance.QuitAssetEdition(); AssetEditorManager.Instance.gameObject.SetActive(false); });
        }

        /// <summary>
        /// Finds an external image in the computer to build the profile pic.
        /// </summary>
        public void FindNewImage()
        {
            // The serialized isDisplay flag turns imports off for this instance; isInSelection
            // blocks a second import while one is in progress.
            if (!isInSelection && !isDisplay)
            {
                isInSelection = true;

                bool mustConstrain = false;
                LoadingManager.Instance.SetLoadingStatus(true, () => {
                    // The import runs inside the loading-screen callback, and the loading status
                    // is cleared after the result arrives, whether or not an image was picked.
                    FileImportManager.instance.ImportImage((Texture2D tex) => {
                        if (tex != null)
                        {
                            isImagePicked = true;
                        }
                        SetCharacterImage(tex);
                        LoadingManager.Instance.SetLoadingStatus(false, null);
                    }, mustConstrain);
                });
            }
        }

        public void ResetImagePicked(bool ImagePicked)
        {
            isImagePicked = ImagePicked;
        }
    }
}
