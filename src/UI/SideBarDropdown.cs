/*
 * Collapsible sidebar section. Folded, it sizes itself to the header alone; open, it sizes itself
 * to the header plus the content. OnClick toggles the fold, and SetLock blocks interaction with
 * the content and shows an overlay.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.UI {
    public class SideBarDropdown : MonoBehaviour {

        [SerializeField] private RectTransform content, header;
        [SerializeField] private Image overlay, arrow;
        private Button button;
        private RectTransform rect;
        private CanvasGroup contentGroup;
        private bool isFold;

        private void Awake() {
            rect = GetComponent<RectTransform>();
            button = header.gameObject.GetComponent<Button>();
            contentGroup = content.GetComponent<CanvasGroup>();
        }

        private void Start() {
            // The section starts open.
            Fold(false);
        }
        private void Update() {
            if(!isFold) {
                // Resized every frame while open, so it follows changes in the content's height.
                UpdateSizeDelta();
            }
        }

        private void Fold(bool isFold) {
            this.isFold = isFold;
            UpdateSizeDelta();
            content.gameObject.SetActive(!isFold);
            // The arrow turns 90 degrees about Z when folded and back to zero when open.
            arrow.transform.localRotation = Quaternion.Euler(isFold ? Vector3.forward * 90f : Vector3.zero);
        }

        public void Refresh() { UpdateSizeDelta(); }

        private void UpdateSizeDelta() {
            if(rect != null) {
                // Width is kept. With a header of 40 and content of 200, the height is 240 when
                // open and 40 when folded.
                rect.sizeDelta = new Vector2(rect.rect.width, isFold ? header.rect.height : header.rect.height + content.rect.height);
            }
        }

        public void SetLock(bool isLock) {
            contentGroup.interactable = !isLock;
            ColorBlock colors = button.colors;
            // While locked, the header button's normal color takes the overlay's color; it returns
            // to white on unlock.
            colors.normalColor = (isLock) ? overlay.color : Color.white;
            button.colors = colors;
            overlay.gameObject.SetActive(isLock);
        }

        public void OnClick() {
            Fold(!isFold);
        }
    }
}
