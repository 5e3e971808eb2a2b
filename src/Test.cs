/*
 * Test harness that swaps an add button for an image view when Import runs, and shows any texture
 * passed to ApplyTexture in the image's RawImage.
 */
using PELVOTIX;
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX {
    public class Test : MonoBehaviour {
        private FileImportManager import;
        [SerializeField]
        private GameObject img,AddButton;
        void Start() {
            import = FileImportManager.instance;
            img.SetActive(false);
            AddButton.SetActive(true);
        }

        public void Import() {
            AddButton.SetActive(false);
            img.SetActive(true);
        }

        public void testTexture() {
            Import();
        }

        public void ApplyTexture(Texture2D tex) {
            // A null texture, such as ImportImage passes when the dialog is cancelled, leaves the
            // current image in place.
            if (tex != null) {
                img.GetComponent<RawImage>().texture = tex;
            }
        }
    }
}
