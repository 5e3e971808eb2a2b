using TMPro;
using UnityEngine;

namespace PELVOTIX.Editor
{
    /// <summary>
    /// This class manages the vocabularies and names filter functions.
    /// </summary>
    public class ClusterFilter : MonoBehaviour
    {
        /// <summary>
        /// The input field to filter.
        /// </summary>
        [SerializeField] private TMP_InputField filterInput;

        /// <summary>
        /// The display of vocabularies to filter.
        /// </summary>
        [SerializeField] private ClusterDisplay display;

        /// <summary>
        /// Called when the object become enabled and active.
        /// </summary>
        private void OnEnable()
        {
            // Each time the picker opens, the filter is cleared so no assets stay hidden from an
            // earlier search.
            UnFilter();
        }

        /// <summary>
        /// Filter the display.
        /// </summary>
        public void Filter()
        {
            // An empty input resets the filter in ClusterDisplay.
            display.Filter(filterInput.text);
        }

        /// <summary>
        /// Reset the filter the display.
        /// </summary>
        public void UnFilter()
        {
            filterInput.text = "";
            display.UnFilter();
        }
    }
}
