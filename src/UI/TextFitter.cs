/*
 * When FitText is called, resizes this element to the width of its TextMeshPro text plus a fixed
 * offset, never wider than its parent.
 */
using UnityEngine;
using TMPro;

namespace PELVOTIX.UI {
    public class TextFitter : MonoBehaviour {

        [SerializeField] private TMP_Text text;
        [SerializeField] private int offset;

        private Rect rect;

        private RectTransform parent;

        private void Start() {
            rect = GetComponent<RectTransform>().rect;
            parent = transform.parent.GetComponent<RectTransform>();
        }

        public void FitText() {
            var width = GetTextRenderedWidth( text ) + offset;
            // The parent is looked up on every call, so an element that has been reparented is
            // clamped to its current parent.
            parent = transform.parent.GetComponent<RectTransform>();
            // A rendered width of 120 with an offset of 20 gives 140; inside a parent 100 wide,
            // that is clamped to 100.
            if ( width > parent.rect.width ) width = parent.rect.width;
            GetComponent<RectTransform>().SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, width );
        }


        private float GetTextRenderedWidth( TMP_Text txt ) {
            return txt.GetRenderedValues().x;
        }

    }
}
