/*
 * One result tile in the search grid. The display calls SetContent for each shown result; it wraps
 * the texture in a sprite and stores the item's text fields and the owning display. A click then
 * asks that display to toggle selection, and the display calls SetHighlight back. GetTexture hands
 * the sprite's texture to the import step.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PELVOTIX.Gallica
{
    public class GallicaItem : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] Image content;
        GallicaDisplay display;

        [SerializeField] CanvasGroup highlightOverlay;
        public string itemName { get; private set; }
        public string title { get; private set; }
        public string author { get; private set; }
        public string url { get; private set; }
        public string ark { get; private set; }

        void Start()
        {
            SetHighlight(false);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (display != null)
                display.SelectItem(this);
        }

        public void SetContent(GallicaDisplay newDisplay, Texture2D newTexture, string name, string _title, string _author, string _url, string _ark)

        {
            content.sprite = Sprite.Create(newTexture, new Rect(0, 0, newTexture.width, newTexture.height), Vector2.zero);
            display = newDisplay;

            itemName = name;
            author = _author;
            title = _title;
            url = _url;
            ark = _ark;
        }

        public void SetHighlight(bool On)
        {
            highlightOverlay.alpha = On ? 1 : 0;
            highlightOverlay.interactable = On;
            highlightOverlay.blocksRaycasts = On;
        }

        public Texture2D GetTexture()
        {
            return (this.content.sprite.texture);
        }
    }
}
