/*
 * Holds the shared tab state of the format help modal and raises OnTabChanged so its tabs and
 * panels can follow the selected tab.
 */
using UnityEngine;

using PELVOTIX.Navigation;

namespace PELVOTIX.Utilities
{
    public class FormatModal : MonoBehaviour
    {
        public enum Tabs
        {
            OVERVIEW,
            RULES,
            EXEMPLES
        }

        public delegate void TabChanged(Tabs newTab);
        public event TabChanged OnTabChanged;
        public void DisplayTab(Tabs t)
        {
            // The check avoids a null call when no tab or panel has subscribed yet.
            if (OnTabChanged != null)
            {
                OnTabChanged(t);
            }

        }
    }
}
