using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using System.Text;

namespace PELVOTIX.Utilities
{
    public class LocalizationManager : MonoBehaviour
    {
        private Dictionary<string, string> localizedText;

        public delegate void LanguageChanged();

        public static event LanguageChanged OnLanguageChanged;

        static bool isReady = false;

        string missingTextString = "";

        public void LoadLocalizedText(string fileName)
        {
            localizedText = new Dictionary<string, string>();

            string filePath = Path.Combine(Application.streamingAssetsPath,
                fileName + ".json");

#if !UNITY_ANDROID || UNITY_EDITOR
            if (File.Exists(filePath))
            {
                byte[] dataAsJson = File.ReadAllBytes(filePath);

                string dataString = Encoding.UTF8.GetString(dataAsJson);
                LocalizationData loadedData =
                    JsonUtility.FromJson<LocalizationData>(
                        dataString);

                for (int i = 0; i < loadedData.items.Length; i++)
                {
                    localizedText.Add(
                        loadedData.items[i].key,
                        loadedData.items[i].value
                        );
                }
            }
#else
            StartCoroutine(LoadAndroidText(filePath));
#endif
            isReady = true;

            if (OnLanguageChanged != null)
            {
                OnLanguageChanged();
            }
        }

        IEnumerator LoadAndroidText(string path)
        {
            UnityWebRequest www = UnityWebRequest.Get(path);
            yield return www.SendWebRequest();

            if (!www.isNetworkError && !www.isHttpError)
            {
                string dataString = Encoding.UTF8.GetString(
                        www.downloadHandler.data);
                LocalizationData loadedData =
                    JsonUtility.FromJson<LocalizationData>(
                        dataString);

                for (int i = 0; i < loadedData.items.Length; i++)
                {
                    localizedText.Add(
                        loadedData.items[i].key,
                        loadedData.items[i].value
                        );
                }
            }
            isReady = true;

            if (OnLanguageChanged != null)
            {
                OnLanguageChanged();
            }
        }

        public string GetLocalizedValue(string key)
        {
            string result = missingTextString;
            if (localizedText != null &&
                localizedText.ContainsKey(key))
            {
                result = localizedText[key];
            }

            return result;
        }

        public string GetProtectedLocalizedValue(string key)
        {
            string result = key;
            if (localizedText != null &&
                localizedText.ContainsKey(key))
            {
                result = localizedText[key];
            }

            return result;
        }

        public static bool GetIsReady()
        {
            return isReady;
        }
    }
}
