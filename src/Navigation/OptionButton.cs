/*
 * Opens the Unity Analytics data privacy page. The URL is fetched asynchronously and opened in the
 * system browser; on failure, a warning with the reason is logged.
 */
using UnityEngine;

namespace PELVOTIX.Navigation
{
    public class OptionButton : MonoBehaviour
    {
        public void OnClick()
        {
            OpenAnalyticPanel();
        }

        public void OpenAnalyticPanel()
        {
            UnityEngine.Analytics.DataPrivacy.FetchPrivacyUrl(OnURLReceived, OnFailure);
        }

        private static void OnFailure(string reason)
        {
            Debug.LogWarning(string.Format("Failed to get data privacy page URL: {0}", reason));
        }

        private void OnURLReceived(string url)
        {
            Application.OpenURL(url);
        }
    }
}
