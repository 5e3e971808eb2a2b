/*
 * One option in a pre-cut picker. It shows or hides its selectable object as a highlight, asks the
 * picker to focus it on click, and on Select passes nbCase (1 to 9) to
 * PageEditor.instance.PreCutPage and then dismisses the top modal.
 */
using PELVOTIX.Editor.Disposition;
using UnityEngine;

namespace PELVOTIX.Utilities {
    public class PreCutButton : MonoBehaviour {
        [Header("Button settings: ")]
        [SerializeField, Range(1, 9)] private int nbCase = 1;
        [SerializeField] private bool focusOnStart;
        [Header("Scene settings: ")]
        [SerializeField] private GameObject selectable;
        [SerializeField] private PreCutPicker picker;
        public void Start() {
            // Every option starts unhighlighted. If several set focusOnStart, the one whose Start
            // runs last keeps the focus.
            Highlight(false);
            if (focusOnStart) {
                picker.Focus(this);
            }
        }
        public void Highlight(bool b) {
            selectable.SetActive(b);
        }
        public void OnClick() {
            picker?.Focus(this);
        }
        public void Select() {
            PageEditor.instance.PreCutPage(nbCase);
            ModalManager.DissMissModal();
        }
    }
}
