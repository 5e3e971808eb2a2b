/*
 * Renders one step of the footer strip: its 1-based number, its label, and a colour style chosen
 * by comparing the step's index with the current step. The separator drawn after it belongs to the
 * handler and is attached through the Separator property, which caches its Image so every style
 * can tint it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;

namespace PELVOTIX.Navigation
{
    public class FooterFlowItem : MonoBehaviour
    {
        [Header("Color settings to apply")]
        [SerializeField] private Color green;
        [SerializeField] private Color red;
        [SerializeField] private Color grey;

        [Header("Scene parameters required")]
        [SerializeField] private ProceduralImage circle;
        [SerializeField] private Text label;
        [SerializeField] private Text innerLabel;
        [SerializeField] private Image checkMark;

        /// <summary>
        /// Setting this also looks up an Image on the separator or its children; the cache stays
        /// null until a separator is assigned.
        /// </summary>
        public GameObject Separator
        {
            get => separator;
            set
            {
                separator = value;
                separatorImage = value.GetComponentInChildren<Image>();
            }
        }

        private GameObject separator;
        private Image separatorImage;

        public void Init(int id, string label, int currentStep)
        {
            this.label.text = label;
            innerLabel.text = (id + 1).ToString();

            // Earlier steps get the checked style, the current step the current style, and later
            // steps the future style. For id 1 and current step 3, delta is -2, so the item is
            // checked and shows the number 2.
            int delta = id - currentStep;

            if (id - currentStep < 0) DisplayChecked();
            if (delta == 0) DisplayCurrent();
            if (delta > 0) DisplayFuture();
        }

        private void DisplayChecked()
        {
            label.color = red;
            // Border width 1 draws an outlined circle; the current style uses 0 for a filled
            // circle with a white number.
            circle.color = red;
            circle.BorderWidth = 1;

            innerLabel.color = red;
            if (separatorImage != null) separatorImage.color = grey;

            innerLabel.gameObject.SetActive(true);
            checkMark.gameObject.SetActive(false);
        }

        private void DisplayCurrent()
        {
            label.color = red;
            circle.color = red;
            circle.BorderWidth = 0;
            innerLabel.color = Color.white;
            if (separatorImage != null) separatorImage.color = grey;

            innerLabel.gameObject.SetActive(true);
            checkMark.gameObject.SetActive(false);
        }

        private void DisplayFuture()
        {
            label.color = grey;
            circle.color = grey;
            circle.BorderWidth = 1;
            innerLabel.color = grey;
            if (separatorImage != null) separatorImage.color = grey;

            innerLabel.gameObject.SetActive(true);
            checkMark.gameObject.SetActive(false);
        }
    }
}
