/*
 * A toolbar button that highlights itself while the Bar is in any of its listed states and toggles
 * the bar when clicked.
 */
using System.Collections.Generic;
using PELVOTIX.Navigation;
using PELVOTIX.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Mobile.Edition
{
    public class BarButton : MonoBehaviour
    {
         [SerializeField]
		protected List<Bar.BarState> state;

        [SerializeField]
        [Tooltip("Button icon or label")]
		protected Graphic graphic;

        [SerializeField]
        [Tooltip("Button background")]
		protected Graphic background;

        protected bool isFocus;

        void Awake()
        {
            Bar.OnStateChanged += HandleStepChanged;
        }

        void Start()
        {
            if (Bar.Instance != null)
            {
                // The event only reports later changes, so the bar's current state is applied once
                // here.
                HandleStepChanged(Bar.Instance.State);
            }
        }

        void OnDestroy()
        {
            Bar.OnStateChanged -= HandleStepChanged;
        }

        private void HandleStepChanged(Bar.BarState newState)
        {
            isFocus = state.Contains(newState);
            // When focused the button shows a white icon on the MAIN colour, otherwise a GREY icon
            // on white.
            graphic.color = isFocus ? Color.white : ColorManager.Instance.GetColor(ColorManager.ColorType.GREY);
            background.color = isFocus ? ColorManager.Instance.GetColor(ColorManager.ColorType.MAIN) : Color.white;
        }


        public virtual void OnClick()
        {
            if (Bar.Instance != null)
            {
                // A focused button folds the bar; otherwise it opens the first listed state, so
                // the list needs at least one entry.
                Bar.Instance.SetState(isFocus ? Bar.BarState.FOLD : state[0]);
            }
        }
    }
}
