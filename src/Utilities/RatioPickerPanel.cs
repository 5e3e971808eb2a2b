/*
 * Lets the user choose a width and a height and keeps each as an integer of at least 1, capped at
 * MaxSize only when isUnconstraint is false. Every change writes height/width into the active
 * project's caseRatio, resizes a preview rectangle to that shape, and shows the ratio reduced by
 * its greatest common divisor. SetHeight, SetWidth and Switch all go through the same
 * OnHeightChanged/OnWidthChanged handlers, and each handler ends in Refresh.
 */
using PELVOTIX.Navigation;
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Utilities {
    public class RatioPickerPanel : MonoBehaviour {

        [Header("Inspector settings : ")]
        [SerializeField] private InputField widthField;
        [SerializeField] private InputField heightField;
        [SerializeField] private Text heightLabel;
        [SerializeField] private Text widthLabel;
        [SerializeField] private RectTransform page;

        [Header("Visual settings : ")]
        [SerializeField, Range(1, 1024), Tooltip("Default width of the preview")] private int defaultPreviewWidth = 256;
        [SerializeField, Range(1, 1024), Tooltip("Default hieght of the preview")] private int defaultPreviewHeight = 256;
        [SerializeField, Range(1, 1024), Tooltip("Default width in pixel of the image to be created")] private int defaultValueWidth = 256;
        [SerializeField, Range(1, 1024), Tooltip("Default height in pixel of the image to be created")] private int defaultValueHeight = 256;
        /// <summary>
        /// Applied only when isUnconstraint is false.
        /// </summary>
        [SerializeField] private int MaxSize = 1024;
        /// <summary>
        /// Lower bound for the shorter side of the preview, so extreme ratios stay visible.
        /// </summary>
        [SerializeField, Range(1f, 100f)] private float minSize = 30f;
        /// <summary>
        /// When false, the labels show the raw values instead of the reduced ratio.
        /// </summary>
        [SerializeField] private bool isPGCD = true;
        [SerializeField] private bool isUnconstraint = true;

        private int width = 1;
        private int height = 1;

        void Start() {
            // Only copies the defaults into the fields; Refresh is not called directly here.
            width = defaultValueWidth;
            height = defaultValueHeight;
            heightField.text = height.ToString();
            widthField.text = width.ToString();
        }

        public void SetHeight(int value) {
            heightField.text = value.ToString();
            OnHeightChanged(value.ToString());
        }

        public void SetWidth(int value) {
            widthField.text = value.ToString();
            OnWidthChanged(value.ToString());
        }

        public void Switch() {
            // Swaps the field texts and then reparses both. For example, width "1920" and height
            // "1080" become height 1920 and width 1080.
            string tmp = widthField.text;
            widthField.text = heightField.text;
            heightField.text = tmp;
            OnHeightChanged(tmp);
            OnWidthChanged(widthField.text);
        }

        public void OnHeightChanged(string h) {
            int tmpH = height;
            // If parsing fails (empty text, non-numeric text or a value outside the int range),
            // height keeps its previous value. Otherwise "-5" becomes 1, and "5000" becomes 1024
            // when the cap applies.
            if (int.TryParse(h, out tmpH)) {
                height = isUnconstraint ? Mathf.Max(1, tmpH) : Mathf.Min(Mathf.Max(1, tmpH), MaxSize);
            }
            Refresh();
        }
        public void OnWidthChanged(string w) {
            int tmpW = width;
            // Same rules as OnHeightChanged, applied to width.
            if (int.TryParse(w, out tmpW)) {
                width = isUnconstraint ? Mathf.Max(1, tmpW) : Mathf.Min(Mathf.Max(1, tmpW), MaxSize);
            }

            Refresh();
        }

        private void Refresh() {
            // For example, width 1920 and height 1080 give ratio 0.5625.
            float ratio = (float)height / (float)width;
            if (ProjectManager.Instance != null && ProjectManager.Instance.activeComicProject != null) {
                ProjectManager.Instance.activeComicProject.caseRatio = ratio;
            }
            // Landscape: with the defaults this gives (256, max(30, 144)) = (256, 144). Portrait
            // 1080×1920 goes to the else branch: (max(30, 256/1.777…), 256) = (144, 256). A square
            // also takes the else branch and gives (256, 256). Both branches scale by
            // defaultPreviewWidth.
            if (height < width) {
                page.sizeDelta = new Vector3(defaultPreviewWidth, Mathf.Max(minSize, ratio * defaultPreviewWidth));
            } else {
                page.sizeDelta = new Vector3(Mathf.Max(minSize, 1f / ratio * defaultPreviewWidth), defaultPreviewWidth);
            }

            // 1920×1080 has gcd 120, so the labels read width 16 and height 9.
            int pgcd = isPGCD ? PGCD(height, width) : 1;
            heightLabel.text = (height / pgcd).ToString();
            widthLabel.text = (width / pgcd).ToString();
        }

        /// <summary>
        /// Euclid's algorithm by remainders. Example (1080, 1920): b=840, a=240, b=120, a=0, so it
        /// returns 120. Both inputs are at least 1 here, so the result is never 0.
        /// </summary>
        private int PGCD(int a, int b) {
            while (a != 0 && b != 0) {
                if (a > b)
                    a %= b;
                else
                    b %= a;
            }
            if (a != 0) {
                return a;
            } else {
                return b;
            }
        }
    }
}
