/*
 * Creates a new blank local asset and opens it in the asset editor. The editor slides in as a
 * full-screen modal whose close callback quits editing and deactivates the editor.
 */
namespace PELVOTIX.Drawings
{
    using PELVOTIX.Navigation;
    using PELVOTIX.Serialization;
    using PELVOTIX.Utilities;
    using System;
    using System.IO;
    using UnityEngine;
    using UnityEngine.UI;

    public class DimensionSelector : MonoBehaviour
    {
        [SerializeField] private InputField nameSelector;
        [SerializeField] private Button confirm;

        [SerializeField] private Text width, height;

        private void Awake()
        {

        }

        public void CreateAsset()
        {
            AssetSourceData data = new AssetSourceData();

            // A six-character random name is tried first. If that file already exists in the
            // project's LocalAssets folder, names built from the input text with a counter are
            // tried: name(1).png, name(2).png and so on.
            string fileName = Guid.NewGuid().ToString().Substring(0, 6) + ".png";
            int fileNumber = 1;

            while (File.Exists(Path.Combine(ProjectManager.Instance.ActiveProjectPath, "LocalAssets", fileName)))
            {
                fileName = nameSelector.text + "(" + fileNumber.ToString() + ").png";
                fileNumber++;
            }

            data.sourceAdress = fileName;

            // int.Parse throws if either text is not an integer; each pixel of the new texture is
            // then set to opaque white.
            Texture2D newTexture = new Texture2D(int.Parse(width.text), int.Parse(height.text), TextureFormat.RGBA32, false);
            Color[] texturePixel = newTexture.GetPixels();

            for (int i = texturePixel.Length - 1; i >= 0; i--)
            {
                texturePixel[i] = Color.white;
            }
            newTexture.SetPixels(texturePixel);
            newTexture.Apply();

            AssetManager.instance.AddNewLocalAsset(data, newTexture);

            // Initialise looks this id up in the local assets dictionary, so the call comes after
            // AddNewLocalAsset.
            AssetEditorManager.Instance.Initialise(data.id);
            ModalManager.DissMissModal();

            AssetEditorManager.Instance.gameObject.SetActive(true);
            ModalManager.SlideFullScreenModal(AssetEditorManager.Instance.gameObject, () =>
            {
                AssetEditorManager.Instance.QuitAssetEdition();
                AssetEditorManager.Instance.gameObject.SetActive(false);
            });
        }

        private void Update()
        {

        }
    }
}
