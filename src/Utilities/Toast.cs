/*
 * One pooled toast. OnEnable resets it to transparent with a fresh timer. Update advances the
 * timer and, once it passes duration, asks ToastManager to remove a toast, only once per
 * activation because of the removed flag. Its text, colors and fades are set by ToastManager.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Utilities {
    public class Toast : MonoBehaviour {
        [SerializeField] public Transform content;
        [SerializeField] private Text text;
        [SerializeField] public CanvasGroup canvas;
        [SerializeField] private float duration = 3f;
        [SerializeField] public Image background;

        private bool removed = false;
        private float t = 0;

        public void SetContent(string content) {
            text.text = content;
        }

        public void SetBackground(Color color) {
            background.color = color;
        }

        public void SetTextColor(Color color) {
            text.color = color;
        }

        private void OnEnable() {
            canvas.alpha = 0f;
            removed = false;
            t = 0f;
        }

        private void Update() {
            // The comparison is strict, so with duration 3 the request is sent on the first frame
            // after t exceeds 3 seconds.
            if (t > duration && !removed) {
                removed = true;
                // RemoveToast removes the oldest displayed toast, which need not be this one. With
                // equal durations and queue order matching activation order, the oldest expires
                // first.
                ToastManager.Instance.RemoveToast();
            } else if (!removed) {
                t += Time.deltaTime;
            }

        }

        private void OnDisable() {
            // Resets here as well, so a pooled toast starts transparent even before OnEnable runs
            // again.
            canvas.alpha = 0f;
            t = 0f;
        }

    }
}
