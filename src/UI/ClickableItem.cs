/*
 * Pointer-driven button behavior that animates a shadow image on hover and fires events. Entering
 * or leaving starts a Hovering coroutine that blends the shadow's color, scale and falloff between
 * base and hover values along hoverCurve, and raises focusEvent with true or false. When enabled,
 * a click runs unityEvent and opens a short Clicking window that ignores repeat clicks. Awake
 * records the base scale and falloff that leaving the button returns to.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI.ProceduralImage;

namespace PELVOTIX.UI {
    public class ClickableItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler {

        /// <summary>
        /// Gates only clicks; the hover animation and focus events still run while this is false.
        /// </summary>
        [SerializeField] private bool isEnable = true;

        public bool IsEnable {
            get => isEnable;
            set => isEnable = value;
        }

        public enum ButtonType { SPRITE_SWAP, COLOR_SWAP }

        [SerializeField] private bool isSelectable;
        [SerializeField] private ProceduralImage shadow, selection;
        [Space]
        [SerializeField] private Color standardColor = Color.gray;
        [SerializeField] private Color hoverColor = Color.red;
        [SerializeField, Range(0f,10f)] private float hoverFallOff = 3f;
        /// <summary>
        /// Multiplies the scale stored in Awake, so 1.02 on a base of (1,1,1) hovers at
        /// (1.02,1.02,1.02).
        /// </summary>
        [SerializeField, Range(0.95f, 1.05f)] private float hoverScaleFactor = 1.02f;
        [SerializeField, Range(0f,.5f)] private float hoverAnimationDuration = 0.1f;

        [SerializeField] private AnimationCurve hoverCurve;
        [SerializeField] private UnityEvent unityEvent;
        [SerializeField] private FocusEvent focusEvent;

        private bool isHovering;
        private bool isClicking;
        private Color targettedColor;
        private Vector3 localScale;
        private float fallOff;

        [System.Serializable]
        class FocusEvent : UnityEvent<bool> { }

        public Color GetColor() {
            return shadow.color;
        }

        public void SetColor(Color color) {
            shadow.color = color;
        }


        public void OnPointerEnter(PointerEventData eventData) {
            StartCoroutine(Hovering(true));
            focusEvent.Invoke(true);
        }

        public void OnPointerExit(PointerEventData eventData) {
            StartCoroutine(Hovering(false));
            focusEvent.Invoke(false);
        }

        public void OnPointerClick(PointerEventData eventData) {
            if(isEnable) {
                // Clicks within 0.1 s of an accepted click are ignored.
                if ( !isClicking ) {
                    StartCoroutine( Clicking() );
                    unityEvent.Invoke();
                }
            }
        }

        private void Awake() {
            if ( unityEvent == null ) unityEvent = new UnityEvent();
            if ( focusEvent == null ) focusEvent = new FocusEvent();
            
            // Base values are read once here, so changing the shadow's scale or falloff later
            // won't change what leaving the button returns to.
            localScale = shadow.transform.localScale;
            targettedColor = standardColor;
            fallOff = shadow.FalloffDistance;

        }

        private void OnEnable() {
            // Deactivating the object stops a running Clicking coroutine, which would leave
            // isClicking true; resetting it here keeps clicks working after the object is enabled
            // again.
            isClicking = false;
        }

        IEnumerator Hovering(bool current) {

            // An enter or exit that repeats the current state starts no new animation.
            if ( isHovering == current ) yield break;
            isHovering = current;

            float t = 0f;

            // Starts from the current values, so an animation cut off halfway blends back from
            // where it stopped.
            Color initialColor = GetColor();
            Color targetColor = isHovering ? hoverColor : standardColor;

            Vector3 initialScale = shadow.transform.localScale;
            Vector3 targetScale = isHovering ? localScale * hoverScaleFactor : localScale;

            float initialFallOff = shadow.FalloffDistance;
            float targetFallOff = isHovering ? hoverFallOff : fallOff;

            while ( t < hoverAnimationDuration ) {
                // A newer call with the opposite state flips isHovering, which ends this loop on
                // its next frame.
                if ( isHovering != current )  yield break;

                // Elapsed fraction is mapped through hoverCurve. Nothing is assigned after the
                // loop, so the final values are those of the last frame's sample and not exactly
                // the targets.
                float r = hoverCurve.Evaluate( t / hoverAnimationDuration );

                SetColor( Color.Lerp( initialColor, targetColor, r ) );
                shadow.transform.localScale = Vector3.Lerp( initialScale, targetScale, r );
                shadow.FalloffDistance = Mathf.Lerp( initialFallOff, targetFallOff, r );

                t += Time.deltaTime;
                yield return null;
            }

        }
        IEnumerator Clicking() {
            isClicking = true;
            yield return new WaitForSeconds(0.1f);
            isClicking = false;
        }

    }
}
