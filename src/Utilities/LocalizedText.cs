/*
 * Fills a TextMeshPro or legacy Text component with the localized string for a key from the game
 * manager, in upper case if asked. It subscribes to language changes and clears the text at once.
 * Until the localization manager reports ready, a coroutine waits before the first fill. When the
 * lookup returns an empty string, the fill is retried every 0.5 s until it yields text; meanwhile
 * the legacy component shows the raw key. The key can be changed or reset to its inspector value,
 * and both refresh at once.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Utilities
{
    public class LocalizedText : MonoBehaviour
    {

        [SerializeField]
        private bool isCaps;

        [SerializeField]
        private string key;

        /// <summary>
        /// Inspector key captured in Awake, which ResetKey restores.
        /// </summary>
        private string initialKey;

        private TextMeshProUGUI text;
        private Text UIText;

        /// <summary>
        /// Only stores the key, without a refresh; SetKey refreshes.
        /// </summary>
        public void setKey(string newKey)
        {
            key = newKey;
        }

        private void Awake()
        {
             text = GetComponent<TextMeshProUGUI>();
            if (text != null)
            {
                LocalizationManager.OnLanguageChanged +=
                    UpdateValue;

                text.text = "";
            }
            else
            {
                UIText = GetComponent<Text>();
                LocalizationManager.OnLanguageChanged +=
                    UpdateUIValue;
                UIText.text = "";
            }

            initialKey = key;

            // The first fill waits until the localization manager reports ready.
            if (!LocalizationManager.GetIsReady())
            {
                StartCoroutine(AwakeCoroutine());
            }
            else
            {
                if (text != null)
                {
                    UpdateValue();
                }
                else
                {
                    UpdateUIValue();
                }
            }
        }

        private System.Collections.IEnumerator AwakeCoroutine()
        {
            yield return new WaitUntil(() =>
            {
                return LocalizationManager.GetIsReady();
            });

            if (text != null)
            {
                UpdateValue();
            }
            else
            {
                UpdateUIValue();
            }
        }


        public void SetKey(string newKey)
        {
            key = newKey;

            if (text != null)
            {
                UpdateValue();
            }
            else
            {
                UpdateUIValue();
            }
        }

        public void ResetKey()
        {
            key = initialKey;

            if (text != null)
            {
                UpdateValue();
            }
            else
            {
                UpdateUIValue();
            }
        }


        /// <summary>
        /// Both handlers are removed, since only the one matching the component was added.
        /// </summary>
        private void OnDestroy()
        {
            LocalizationManager.OnLanguageChanged -=
                 UpdateValue;
            LocalizationManager.OnLanguageChanged -=
                 UpdateUIValue;
        }

        /// <summary>
        /// An empty lookup result is treated as not loaded yet and is retried later.
        /// </summary>
        private void UpdateValue()
        {
            string result = GameManager.Instance.
                    GetTextForKey(key);

            if (result != "")
            {
                if (isCaps)
                {
                    result = result.ToUpper();
                }
                text.text = result;
            }
            else
            {
                StartCoroutine(UpdateLater());
            }
        }

        /// <summary>
        /// Retries every half second, through the update methods, until the lookup returns a
        /// non-empty string.
        /// </summary>
        System.Collections.IEnumerator UpdateLater()
        {
            yield return new WaitForSeconds(0.5f);
            
            if (text != null)
            {
                UpdateValue();
            }
            else
            {
                UpdateUIValue();
            }
        }

        private void UpdateUIValue()
        {
            string result = GameManager.Instance.
                GetTextForKey(key);

            if (result != "")
            {
                if (isCaps)
                {
                    result = result.ToUpper();
                }
                UIText.text =result ;
            }
            else
            {
                // Shows the raw key while the localized text is not available.
                UIText.text = key;
                StartCoroutine(UpdateLater());
            }
        }
    }
}
