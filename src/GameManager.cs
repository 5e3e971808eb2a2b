/*
 * Holds the single persistent manager that survives scene loads and owns app-wide settings: the UI
 * language, the mobile flag, the project root path and the stored data version. Start runs the
 * boot order: it restores the saved language, picks the project root, compares the version file
 * with TargetVersion to set the upgrade flags, and then loads scene 1. Other classes reach this
 * state through the static Instance. RootPath needs Awake to have run first, while IsMobileVersion
 * simply returns false until then.
 */
using PELVOTIX.Serialization;
using PELVOTIX.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PELVOTIX
{
    public class GameManager : MonoBehaviour
    {
        [SerializeField]
        bool isMobileVersion;

        public static GameManager Instance;
        public Language currentLanguage;

        [SerializeField]
        SystemInfo TargetVersion;

        [SerializeField]
        public string API_Url;
        [SerializeField]
        private string key = "undefined";

        public string Key {
            get {
                return key;
            }
            set {
                key = value;
            }
        }

        /// <summary>
        /// Dotted numeric version string that is saved to and loaded from the version file; each
        /// part must parse as an int or Compare throws.
        /// </summary>
        [Serializable]
        public class SystemInfo
        {
            public string version = "1.0.0";
            public SystemInfo()
            {
                version = "1.0.0";
            }

            public SystemInfo(string _version)
            {
                version = _version;
            }

            public bool HigherOrEqual(SystemInfo versionCompare)
            {
                return Compare(versionCompare.version);
            }

            /// <summary>
            /// Walks the parts both strings share and stops at the first difference. With this =
            /// "1.2.0" and cmp = "1.1.9" it stops at the second part and returns true; with "1.1.0"
            /// against "1.2.0" it returns false. Extra trailing parts are ignored, so "1.0" and
            /// "1.0.5" count as equal.
            /// </summary>
            bool Compare(string cmp)
            {
                string[] cmpV = cmp.Split('.');
                string[] thisV = version.Split('.');

                var n = Math.Min(cmpV.Length, thisV.Length);
                bool higherOrEqual = true;
                for (int i = 0; i < n; ++i)
                {
                    if (int.Parse(cmpV[i]) > int.Parse(thisV[i]))
                    {
                        higherOrEqual = false;
                        break;
                    }
                    if (int.Parse(cmpV[i]) < int.Parse(thisV[i]))
                        break;
                }

                return higherOrEqual;
            }
        }

        public enum Language
        {
            ENGLISH,
            FRENCH
        }

        [SerializeField]
        PathManager pathManager;
        
        /// <summary>
        /// Requires Instance and its pathManager to be set.
        /// </summary>
        public static string RootPath {
            get {
                return Instance.pathManager.Root;
            }
        }

        public static bool IsMobileVersion {
            get {
                if (Instance == null)
                    return false;
                return  Instance.isMobileVersion;
            }   
        }
        public bool globalAssetUpgrade = false;
        public bool avatarAssetUpgrade = false;

        LocalizationManager Localization;
        int firstRun = 0;
        void Awake()
        {
            // A duplicate removes only its component; the first instance keeps its GameObject
            // across scenes and listens for low-memory warnings until OnDestroy.
            if (Instance != null)
            {
                DestroyImmediate(this);
            }
            else
            {
                Instance = this;
                Localization = GetComponent<LocalizationManager>();
                DontDestroyOnLoad(gameObject);
                Application.lowMemory += HandleLowMemoryEvent;
            }
        }

        private void HandleLowMemoryEvent() {
            CleanMemory();
        }

        /// <summary>
        /// Unloads unreferenced assets, then forces a garbage collection; it also runs when the
        /// platform reports low memory.
        /// </summary>
        public static void CleanMemory() {
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
        }

        private void Start()
        {
            globalAssetUpgrade = false;
            avatarAssetUpgrade = false;

            // An empty string means no language was saved, so the serialized default stays; a
            // saved name that does not parse sets currentLanguage to ENGLISH, the enum's default.
            string lang = PlayerPrefs.GetString("Localization");
            if (lang != "")
            {
                Enum.TryParse(lang, out currentLanguage);
            }
            // Called even when the language is unchanged, so the localized text is loaded at every
            // startup.
            SetLanguage(currentLanguage);

            AskForAppPath();

            CheckVersion();

            SceneManager.LoadScene(1);
        }

        public void HandlePopUpMobile()
        {
            // Only the presence of the key is checked, so accepting once stops the prompt;
            // cancelling stores nothing, and the prompt appears again on the next call.
            if (IsMobileVersion && !PlayerPrefs.HasKey("Mobile_Version_Accept"))
            {
                System.Action taskAccept = () => {
                    PlayerPrefs.SetInt("Mobile_Version_Accept", 0);
                };
                System.Action taskCancel = () => {

                };
                ModalManager.Inform(taskAccept, taskCancel);
            }
        }

        public void SetLanguage(Language newLanguage)
        {
            if (currentLanguage != newLanguage)
            {
                currentLanguage = newLanguage;
                PlayerPrefs.SetString("Localization", currentLanguage.ToString());
            }

            // Any value other than ENGLISH loads the French content.
            Localization.LoadLocalizedText(newLanguage == Language.ENGLISH ?
                                           "content-EN" :
                                          "content-FR");
        }

        public string GetTextForKey(string key, Dictionary<string, string> textParams = null)
        {
            string ret = Localization.GetLocalizedValue(key);
            if (textParams != null)
            {
                // Each key is replaced literally everywhere in the text, in dictionary order; for
                // example, "Page {n}" with {"{n}": "3"} becomes "Page 3".
                foreach (var kvp in textParams)
                {
                    ret = ret.Replace(kvp.Key, kvp.Value);
                }
                return ret;
            }
            return ret;

        }

        public string GetSafeTextForKey(string key)
        {
            return Localization.GetProtectedLocalizedValue(key);
        }

        void AskForAppPath()
        {
            pathManager.SelectDefaultProjectRoot();
        }

        void CheckVersion()
        {
            // A missing version file counts as outdated, as does a stored version below
            // TargetVersion, and either case sets both upgrade flags. The target version is then
            // written back, so the flags are raised only on the first start after a version
            // change.
            if (File.Exists(pathManager.VersionPath))
            {
                SystemInfo info;
                SerialisationManager.Load<SystemInfo>(pathManager.VersionPath, out info);

                if (!info.HigherOrEqual(TargetVersion)) { Upgrade(); }
            }
            else { Upgrade(); }

            SerialisationManager.Save<SystemInfo>(pathManager.VersionPath, TargetVersion);
        }

        void OnDestroy() {
            Application.lowMemory -= HandleLowMemoryEvent;
        }

        public void Upgrade()
        {
            globalAssetUpgrade = true;
            avatarAssetUpgrade = true;
        }

        public void Upgrade(SystemInfo oldVersion, SystemInfo targetVersion)
        {
            globalAssetUpgrade = true;
        }

    }

}
