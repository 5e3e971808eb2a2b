/*
 * Serializable shape of a JSON localization file: an array of key and value string pairs.
 */
using UnityEngine;

namespace PELVOTIX.Utilities
{
    [System.Serializable]
    public class LocalizationData
    {
        public LocalizationItem[] items;
    }
    [System.Serializable]
    public class LocalizationItem
    {
        public string key;
        public string value;
    }
}
