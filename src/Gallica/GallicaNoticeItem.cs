/*
 * Shows one asset's image, author and title, and GoToLink opens the asset's stored arklink with
 * Application.OpenURL.
 */
using PELVOTIX.Serialization;
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Gallica
{
    public class GallicaNoticeItem : MonoBehaviour
    {
        [SerializeField] private Image AssetDisplay;
        [SerializeField] private Text AuthorDisplay;
        [SerializeField] private Text TitleDisplay;

        [SerializeField] private string Url;
        
        public void SetContent(AssetSourceData Asset)
        {
            AssetDisplay.preserveAspect = true;
            AssetDisplay.sprite = Asset.Sprite;
            // Only an empty string triggers the localized fallback text from GameManager; a null
            // author or title is assigned as it is.
            AuthorDisplay.text = Asset.author != "" ? Asset.author : GameManager.Instance.GetTextForKey("Author Unknown");
            TitleDisplay.text = Asset.title != "" ? Asset.title : GameManager.Instance.GetTextForKey("Title Unknown");
            Url = Asset.arklink;
        }
        
        public void GoToLink()
        {
            Application.OpenURL(Url);
        }
    }
}
