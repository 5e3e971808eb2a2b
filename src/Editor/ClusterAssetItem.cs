/*
 * Shows one asset sprite as a tile, fitted inside a size-by-size square without distorting it. A
 * click forwards the tile to its owning ClusterDisplay through Select. SetContent must run before
 * any click, because it stores that display reference.
 */
using PELVOTIX.Serialization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace PELVOTIX.Editor {
    public class ClusterAssetItem : MonoBehaviour, IPointerClickHandler {
        private ClusterDisplay display;
        [SerializeField] private Image assetImage;
        [SerializeField] private Image shadow;
        [SerializeField] private Image background;
        private AssetSourceData content;
        [SerializeField] private CanvasGroup highlight;

        public AssetSourceData Content {
            get { return content; }
            private set { content = value; }
        }

        // Start is called before the first frame update
        void Start() { }

        // Update is called once per frame
        void Update() { }

        /// <summary>
        /// Shows or hides the highlight overlay by setting its alpha to 1 or 0.
        /// </summary>
        public void Highlight(bool On) {
            highlight.alpha = On ? 1 : 0;
        }

        public void SetContent(ClusterDisplay display, AssetSourceData newContent, float size) {
            Content = newContent;
            // The longer side gets the full size and the other side is scaled by the aspect ratio.
            // With size 80, a 200 by 100 texture gives a ratio of 2 and a tile of 80 by 40, and a
            // 100 by 200 texture gives a ratio of 0.5 and a tile of 40 by 80.
            float Ratio = (float) newContent.Sprite.texture.width / newContent.Sprite.texture.height;
            Vector2 newSize = Vector2.zero;
            if (Ratio > 1) {
                newSize.x = size;
                newSize.y = size / Ratio;
            }
            else {
                newSize.y = size;
                newSize.x = size * Ratio;
            }

            assetImage.rectTransform.sizeDelta = newSize;
            assetImage.sprite = newContent.Sprite;
            this.display = display;
        }

        /// <summary>
        /// Forwards the click to the ClusterDisplay given in SetContent.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) { display.Select(this); }
    }
}
