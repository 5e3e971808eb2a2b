/*
 * A singleton that pools toasts under an anchor. NewToast takes a toast from the pool (or
 * instantiates one), queues it, colors it by style, then slides its content up while fading it in.
 * When a toast's timer expires it calls RemoveToast, which waits for any running removal, dequeues
 * the oldest toast, moves the whole anchor up while fading that toast out, returns it to the pool
 * and snaps the anchor back. The static Toast method forwards to Instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PELVOTIX.UI;

namespace PELVOTIX.Utilities {
    public class ToastManager : MonoBehaviour {
        public static ToastManager Instance { get; private set; }

        [SerializeField] private Toast toastPrefab;
        [SerializeField] private Transform anchor;
        [SerializeField] private float removeDuration = 0.5f;
        [SerializeField] private float animationOffset = 500f;
        [SerializeField] private float addDuration = 0.5f;

        /// <summary>
        /// Inactive toasts that are ready to reuse.
        /// </summary>
        private Stack<Toast> AvailableToasts;
        /// <summary>
        /// The displayed toasts in the order they were shown, which is also the order they are
        /// removed.
        /// </summary>
        private Queue<Toast> DisplayedToastQueue;
        private Vector3 initialPosition;
        /// <summary>
        /// Only one removal animates at a time, because the removal animation moves the shared
        /// anchor.
        /// </summary>
        private bool removedLock;

        public enum ToastStyle {
            Classic,
            Alert,
        }

        private void Awake() {
            if (Instance == null) {
                Instance = this;
            } else {
                DestroyImmediate(this);
            }
            AvailableToasts = new Stack<Toast>();
            DisplayedToastQueue = new Queue<Toast>();
            // The anchor's world position, captured once and restored after every removal.
            initialPosition = anchor.position;
        }

        private Toast GetToast() {
            Toast toast;
            if (AvailableToasts.Count > 0) {
                toast = AvailableToasts.Pop();
            } else {
                toast = Instantiate(toastPrefab);
            }
            toast.gameObject.SetActive(true);
            // SetParent keeps the world transform by default, so the local scale is reset to one
            // afterwards.
            toast.transform.SetParent(anchor);
            toast.transform.SetAsLastSibling();
            toast.transform.localScale = Vector3.one;
            DisplayedToastQueue.Enqueue(toast);
            return toast;
        }
        private void DiscardToast(Toast toast) {
            toast.gameObject.SetActive(false);
            AvailableToasts.Push(toast);
        }

        private IEnumerator AddToastAnim(Toast toast) {
            float t = 0;
            Vector3 finalposition = Vector3.zero;
            // The content starts animationOffset units below its resting local position.
            Vector3 initialtoastposition = Vector3.up * -animationOffset;
            toast.content.localPosition = initialtoastposition;
            while (t < addDuration) {
                // t advances before the lerp, so the first frame is already partway. Vector3.Lerp
                // and Mathf.Lerp clamp at 1, and the values are set exactly after the loop.
                t += Time.deltaTime;
                toast.content.localPosition = Vector3.Lerp(initialtoastposition, finalposition, t / addDuration);
                toast.canvas.alpha = Mathf.Lerp(0f, 1f, t / addDuration);
                yield return null;
            }

            toast.content.localPosition = finalposition;
            toast.canvas.alpha = 1f;
            yield return null;
        }
        private IEnumerator RemoveLastToast() {
            float t = 0;
            // StartCoroutine runs synchronously up to the first yield, so a removal that finds the
            // lock free dequeues and takes the lock in the same step. A second removal started in
            // the same frame waits here.
            while (removedLock) {
                yield return null;
            }
            Toast toast = DisplayedToastQueue.Dequeue();
            removedLock = true;
            // Lifts every toast under the anchor together while the outgoing toast fades. The
            // timing uses addDuration.
            Vector3 finalPosition = anchor.position + Vector3.up * animationOffset;
            while (t < addDuration) {
                t += Time.deltaTime;
                anchor.position = Vector3.Lerp(initialPosition, finalPosition, t / addDuration);
                toast.canvas.alpha = Mathf.Lerp(1f, 0f, t / addDuration);
                yield return null;
            }
            anchor.position = finalPosition;
            toast.canvas.alpha = 0f;
            DiscardToast(toast);
            // The anchor jumps back in the same frame that the outgoing toast is deactivated.
            anchor.position = initialPosition;
            removedLock = false;
            yield return null;
        }
        public void RemoveToast() {
            // Does nothing when no toast is displayed.
            if (DisplayedToastQueue.Count > 0) {
                StartCoroutine(RemoveLastToast());
            }
        }
        
        public void TestToast() {
            NewToast("hello there", ToastStyle.Classic);
        }

        public void NewToast(string content = "hello", ToastStyle style = ToastStyle.Classic) {
            Toast toast = GetToast();
            toast.SetContent(content);
            Color color;
            // Both styles use white text and differ only in their background color.
            switch (style) {
                case ToastStyle.Classic:
                    color = ColorManager.Instance.GetColor(ColorManager.ColorType.GREEN);
                    toast.SetBackground(color);
                    toast.SetTextColor(Color.white);
                    break;
                case ToastStyle.Alert:
                    color = ColorManager.Instance.GetColor(ColorManager.ColorType.MAIN);
                    toast.SetBackground(color);
                    toast.SetTextColor(Color.white);
                    break;
            }
            StartCoroutine(AddToastAnim(toast));
        }

        /// <summary>
        /// Requires Instance to have been set in Awake.
        /// </summary>
        public static void Toast(string content = "hello", ToastStyle style = ToastStyle.Classic) {
            Instance.NewToast(content, style);
        }

    }
}
