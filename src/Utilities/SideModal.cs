/*
 * A Modal that slides its wrapper horizontally. Awake records the resting position and parks the
 * wrapper to the right by a fixed offset. Opening slides the wrapper to rest. Closing slides it
 * back out, then runs EndCallBack and, unless keepAlive is set, destroys the content and
 * deactivates the container.
 */
using System.Collections;
using UnityEngine;
namespace PELVOTIX.Utilities {
    public class SideModal : Modal {

        public void Awake() {
            wrapperPosition = wrapper.transform.localPosition;
            // The same offset is used for the parked start position and for the closing target.
            wrapperOffset = Vector3.right * 1366f;
            wrapper.transform.localPosition = wrapperPosition + wrapperOffset;
        }
        public override void OnModalClose() {
            StartCoroutine(Slide(wrapperPosition + wrapperOffset));
        }
        public override void OnModalOpen() {
            StartCoroutine(Slide(wrapperPosition));
        }
        private IEnumerator Slide(Vector3 targetPosition) {
            // Each new Slide flips the shared flag, and any older Slide sees the mismatch and
            // stops. A close started during an opening therefore takes over from the wrapper's
            // current position.
            coroutineSwitcher = !coroutineSwitcher;
            bool tmpSwitch = coroutineSwitcher;

            float animationDuration = 0.5f;
            float t = 0;
            Vector3 initialPosition = wrapper.transform.localPosition;

            while (t < animationDuration) {
                if (tmpSwitch != coroutineSwitcher)
                    yield break;

                // Eases over 0.5 s with SmoothStep.
                wrapper.transform.localPosition = Vector3.Lerp(initialPosition, targetPosition, Mathf.SmoothStep(0, 1, t / animationDuration));
                t += Time.deltaTime;
                yield return null;
            }
            // Cleanup runs only for the outgoing slide. An interrupted slide exits early and skips
            // both this block and the final snap.
            if (targetPosition != wrapperPosition) {
                EndCallBack?.Invoke();
                if (!keepAlive) {
                    Destroy(content);
                    gameObject.SetActive(false);
                }
            }
            // The loop ends just before t reaches the duration, so the exact target is set here.
            wrapper.transform.localPosition = targetPosition;
        }
    }
}
