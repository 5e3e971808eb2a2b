/*
 * A language-picker button: clicking it sets its language on the game manager, and it shows at
 * full opacity only while that language is the current one.
 */
using UnityEngine;
namespace PELVOTIX.Utilities
{
    public class LocalizationButton : MonoBehaviour
    {
        [SerializeField]
        private GameManager.Language language;

        CanvasGroup c;

        private void Awake()
        {
            c = GetComponent<CanvasGroup>();
            LocalizationManager.OnLanguageChanged += RefreshUI;
        }

        private void Start()
        {
            RefreshUI();
        }

        void RefreshUI()
        {
            if (c != null)
            {
                // The current language is drawn at alpha 1 and the others at 0.25.
                c.alpha = language ==
                    GameManager.Instance.currentLanguage ? 1 : 0.25f;
            }
        }

        public void OnClick()
        {
            GameManager.Instance.SetLanguage(language);
        }
    }
}
