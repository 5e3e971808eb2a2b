/*
 * Slides a mobile editing toolbar to one anchor per BarState. BarAnchor children register by state
 * in Start. SetState stores the state, raises the static OnStateChanged event and starts a
 * coroutine that moves rootAnchor to bring that anchor into view. Editor focus changes pick a
 * state automatically, and Instance exposes the single live Bar.
 */
using System.Collections;
using System.Collections.Generic;
using PELVOTIX.Editor.Global;
using PELVOTIX.Editor.Interfaces;
using PELVOTIX.Navigation;
using UnityEngine;

namespace PELVOTIX.Mobile.Edition
{

    public class Bar : MonoBehaviour
    {
        public enum BarState
        {
            FOLD,
            TEXT,
            IMAGE,
            ITEM,
            TEXT_OPTION,
            DRAGGING
        }

        [SerializeField]
        private Transform rootAnchor;

        [SerializeField]
        private AnimationCurve curve;

        private Dictionary<BarState, Transform> anchors;

        private BarState state;

        public BarState State => state;

        private bool isRunning;
        private bool toggle;

        private static Bar instance;

        public static Bar Instance => instance;

        public static event StateManager.StateChanged<BarState> OnStateChanged;

        void Awake()
        {
            // A second Bar removes only its own component and returns before subscribing, so the
            // first instance stays the one every caller reaches.
            if (instance != null) {
                Destroy(this);
                return;
            }

            anchors = new Dictionary<BarState, Transform>();
            instance = this;

            EditorManager.OnFocusChanged += HandleFocusChanged;
        }

        void Start()
        {
            BarAnchor[] anchorElements = GetComponentsInChildren<BarAnchor>();
            foreach (var anchor in anchorElements)
            {
                // Dictionary.Add throws when two BarAnchor children share a state, so each state
                // may have at most one anchor.
                anchors.Add(anchor.State, anchor.transform);
            }
        }

        void OnDestroy()
        {
            EditorManager.OnFocusChanged -= HandleFocusChanged;
        }


        public void SetState(BarState s)
        {
            state = s;
            OnStateChanged?.Invoke(s);
            StartCoroutine(TransitionToNewState(s));
        }

        void HandleFocusChanged()
        {
            // With an asset focused, a text item gives TEXT_OPTION and any other asset gives ITEM.
            // With no asset focused, IMAGE and TEXT are kept and every other state folds.
            SetState(EditorManager.Instance.Get<IAssetItem>() != null ? EditorManager.Instance.Get<ITextItem>() != null ? BarState.TEXT_OPTION : BarState.ITEM : state == BarState.IMAGE || state == BarState.TEXT ? state : BarState.FOLD);
        }

        IEnumerator TransitionToNewState(BarState stateTarget)
        {
            // Each run flips toggle and keeps its own copy. An older run that sees a different
            // value stops, so only the latest transition moves rootAnchor.
            toggle = !toggle;
            bool myToggle = toggle;
            isRunning = true;

            float animationDuration = .5f;
            float t = 0;

            Transform targetAnchor;
            anchors.TryGetValue(stateTarget, out targetAnchor);
            if (targetAnchor == null)
            {
                isRunning = false;
                yield break;
            }

            yield return new WaitForEndOfFrame();

            Vector3 initialPosition = rootAnchor.localPosition;
            // This is the target anchor's position in rootAnchor's local space, negated. With
            // rootAnchor unscaled at the origin and the anchor at local (300, 0), the bar ends at
            // (-300, 0).
            Vector3 finalPosition = -rootAnchor.InverseTransformPoint(targetAnchor.position);

            while (t < animationDuration)
            {
                if (myToggle != toggle)
                {
                    yield break;
                }
                rootAnchor.transform.localPosition = Vector3.Lerp(initialPosition, finalPosition, curve.Evaluate(t / animationDuration));

                t += Time.deltaTime;
                yield return null;
            }

            rootAnchor.transform.localPosition = finalPosition;

            isRunning = false;
        }
    }

}
