/*
 * Connects a text box to ProjectsDisplay filtering and tracks whether a filter is applied; opening
 * a project resets the box and the flag.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using UnityEngine.Localization;

using PELVOTIX.Serialization;
using PELVOTIX.Utilities;
using TMPro;

namespace PELVOTIX.Navigation
{
    public class ProjectFilter : MonoBehaviour
    {
        [SerializeField] TMP_InputField filterInput;

        [SerializeField] ProjectsDisplay display;

        private bool isFilterActif;
        public bool IsFilterActif { get => isFilterActif; }

        // Start is called before the first frame update
        void Start()
        {
            ProjectManager.OnProjectOpened += HandleProjectOpened;
            isFilterActif = false;
        }

        void OnDestroy()
        {
            ProjectManager.OnProjectOpened -= HandleProjectOpened;
        }

        private void HandleProjectOpened(ComicData project)
        {
            UnFilter();
        }

        public void Filter()
        {
            // The input text is passed on exactly as typed, including an empty string.
            display.Filter(filterInput.text);
            isFilterActif = true;
        }

        public void UnFilter()
        {
            // Clears the box and the flag; display is not called from here.
            filterInput.text = "";
            isFilterActif = false;
        }
    }
}
