using System.IO;
using UnityEngine;
using UnityEngine.UI;
using PELVOTIX.Editor.Graph;
using PELVOTIX.Serialization;
using PELVOTIX.Editor.Global;
using PELVOTIX.Utilities;
using PELVOTIX.Navigation;
using PELVOTIX.Utilities.Export;

namespace PELVOTIX.Editor.Disposition {
    public class PagePreview : MonoBehaviour {
        // **** SINGLETON PATTERN ****
        public static PagePreview Instance;

        [SerializeField]
        private Image thumbnail;
        [SerializeField]
        private LayoutElement element;

        // **** PRIVATE ATTRIBUTES ****
        private int pageNumber;
        private System.Guid pageId;
        private Texture2D image;

        // **** Singleton initialization ****
        private void Awake() {
            // Check if instance already exists...
            if (Instance == null){ 
                // If not, set instance to this
                Instance = this;
            }
            // If instance already exists and it's not this -> Destroy to enforce singleton
            else {
                // If instance already exists -> Destroy to enforce singleton
                Destroy(this);
            }
        }

        /// <summary>Initialises the preview with it's infos</summary>
        public void Init(PageData data) {
            pageId = data.id;

            // The thumbnail is looked up by page id under the active project's Exports/Thumbnails
            // folder; without a file the preview keeps its current sprite and size.
            string path = Path.Combine(ProjectManager.Instance.ActiveProjectPath, "Exports", "Thumbnails", data.id + ".png");
            if(File.Exists(path)) {
                Texture2D tex = FileImportManager.instance.Convert(File.ReadAllBytes(path), false, true);
                
                if(tex != null) {
                    image = tex;
                    // Pivot at Vector2.zero anchors the sprite at its bottom-left corner.
                    thumbnail.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);
                    // Width is fixed at 200 and height follows the image ratio, e.g. a 650x800
                    // thumbnail gives 200x246.15.
                    float ratio = (float) tex.width / (float) tex.height;
                    float width = 200;
                    float height = width / ratio;

                    element.preferredWidth = width;
                    element.preferredHeight = height;
                }
            }
        }
    }
}
