/*
 * Switches between a French and an English child object when the language changes, and once when
 * it wakes.
 */
using UnityEngine;

namespace PELVOTIX.Utilities
{
    public class LocalizedItem : MonoBehaviour
    {
        [SerializeField]
        private GameObject FR;
        [SerializeField]
        private GameObject EN;

        private void Awake()
        {
            LocalizationManager.OnLanguageChanged +=
              UpdateValue;
            UpdateValue();
        }

        private void OnDestroy()
        {
            LocalizationManager.OnLanguageChanged -=
                 UpdateValue;
        }

        private void UpdateValue()
        {
            // Each object is active only for its own language, so any other language hides both.
            FR.SetActive(
                GameManager.Instance.currentLanguage ==
                GameManager.Language.FRENCH);
            EN.SetActive(
                GameManager.Instance.currentLanguage ==
                GameManager.Language.ENGLISH);

        }
    }
}
