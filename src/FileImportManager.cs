/*
 * Loads image files into Unity textures, either from the Data/Images folder under the project root
 * at startup or from native file dialogs opened on demand. Convert is the shared decoder.
 * ImportImage decodes the first chosen file and passes the texture to the caller's callback, while
 * ImportImages and ImportZip only hand back the chosen paths. Start reads GameManager.RootPath, so
 * GameManager's instance and path manager must already be set up.
 */
using PELVOTIX.Drawings;
using PELVOTIX.Navigation;
using SFB;
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PELVOTIX {
    public class FileImportManager : MonoBehaviour {
        public static FileImportManager instance;
        public TextureEvent OnTextureLoaded;

        /// <summary>
        /// A second copy removes only its own component, leaving its GameObject and the first
        /// instance in place.
        /// </summary>
        private void Awake() {
            if (instance != null) {
                DestroyImmediate(this);
                return;
            }
            instance = this;
        }

        void Start() {
            OnTextureLoaded = new TextureEvent();
            // Creates the images folder if it is missing, so the listing below always has a
            // directory to read.
            if (!Directory.Exists(Path.Combine(GameManager.RootPath, "Data", "Images"))) {
                Directory.CreateDirectory(Path.Combine(GameManager.RootPath, "Data", "Images"));
            }
            foreach (var fi in new DirectoryInfo(Path.Combine(GameManager.RootPath, "Data", "Images")).GetFiles()) {
                // The comparison is exact, so a file ending in ".PNG" is not picked up.
                if (fi.Extension == ".png") {
                    Convert(File.ReadAllBytes(fi.FullName));
                }
            }
        }

        public class TextureEvent : UnityEvent<Texture2D> { };

        public void AddItem(string path) {
            byte[] res = File.ReadAllBytes(path);
        }

        public void AddItems(string[] paths) {
            foreach (string path in paths) {
                AddItem(path);
            }
        }
        private float ImageSizeMax = 256;
        public void ImportImage(Action<Texture2D> callback, bool constraint = false) {
            // Single selection; the callback receives null when the dialog returns nothing or the
            // first path does not exist.
            StandaloneFileBrowser.OpenFilePanelAsync("Import Image", GameManager.RootPath, new[] { new ExtensionFilter("Image Files", "png", "jpg", "jpeg") }, false, (string[] paths) => {
                if (paths != null && paths.Length > 0 && File.Exists(paths[0])) {
                    callback(Convert(File.ReadAllBytes(paths[0]), constraint));
                    return;
                }
                else {
                    callback(null);
                    return;
                }
            });
        }

        public void ImportImages(Action<string[]> callback) {
            StandaloneFileBrowser.OpenFilePanelAsync("Import Image", GameManager.RootPath, new[] { new ExtensionFilter("Image Files", "png", "jpg", "jpeg") }, true, callback);
        }

        public void ImportZip(Action<string[]> callback) {
            StandaloneFileBrowser.OpenFilePanelAsync("Import Corpus", GameManager.RootPath, new[] { new ExtensionFilter("Zip Files", "zip", "tar") }, true, callback);
        }

        public Texture2D Convert(byte[] bytes, bool constraint = false, bool bilinear = true) {
            Texture2D tex = new Texture2D(8, 8, TextureFormat.RGBA32, false);
            Texture2D FullSizeTexture = new Texture2D(8, 8, TextureFormat.RGBA32, false);
            if(constraint){

            FullSizeTexture.LoadImage(bytes);

            // Scale that brings the longer side to ImageSizeMax: a 1024x512 image gives 256/1024 =
            // 0.25 and becomes 256x128, while a 128x64 image gives 2 and is enlarged.
            float AddRatio = ImageSizeMax /(Mathf.Max(FullSizeTexture.height, FullSizeTexture.width));


            tex = DrawTools.ResizeTexture(FullSizeTexture, DrawTools.ImageFilterMode.Biliner, AddRatio);


            // Only the resized copy is kept, so the decoded full-size texture is released here.
            UnityEngine.Object.Destroy(FullSizeTexture);
            tex.Apply();
            }
            else{
            // The bilinear flag applies only in this branch; LoadImage then resizes the 8x8
            // placeholder to the image's own dimensions.
            tex.filterMode = bilinear ? FilterMode.Bilinear : FilterMode.Point;
            tex.LoadImage(bytes);
            tex.Apply();
            
            }
            return tex;
        }


    }
}
