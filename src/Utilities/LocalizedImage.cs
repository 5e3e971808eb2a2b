/*
 * Swaps an Image's sprite between a French and an English version, following the game manager's
 * current language. It subscribes to language changes and refreshes right away, but only when an
 * Image component is present.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Utilities
{
    public class LocalizedImage : MonoBehaviour
    {
        [SerializeField]
        private Sprite FR_Image;
        [SerializeField]
        private Sprite EN_Image;
        private Image image;

        private void Awake()
        {
            image = GetComponent<Image>();
            if (image != null)
            {
                LocalizationManager.OnLanguageChanged +=
                    UpdateValue;
                // The refresh applies the current language at once, without waiting for the next
                // change event.
                UpdateValue();
            }
        }
        // Start is called before the first frame update
        void Start()
        {
        }


        private void OnDestroy()
        {
            LocalizationManager.OnLanguageChanged -=
                 UpdateValue;
        }

        private void UpdateValue()
        {
            // Any language other than French gets the English sprite.
            image.sprite = GameManager.Instance.currentLanguage ==
                GameManager.Language.FRENCH
                ? FR_Image : EN_Image;
        }
    }
}
