/*
 * Turns a UI click into a step move in the current project flow, using an action chosen in the
 * inspector. NEXT and PREVIOUS also save the active project through the state manager.
 */
using UnityEngine;

namespace PELVOTIX.Navigation
{
    public class NavigationButton : MonoBehaviour
    {
        private enum ButtonAction
        {
            NEXT,
            PREVIOUS,
            GO_TO
        }

        [SerializeField] private ButtonAction action;
        /// <summary>
        /// Read only by GO_TO. The step is looked up in the current flow, and a step that is not in
        /// it is shown outside the flow.
        /// </summary>
        [SerializeField] private StateManager.ProjectCreationStep targetStep;

        public void OnClick()
        {
            switch (action)
            {
                case ButtonAction.NEXT:
                    StateManager.Instance.NextStep();
                    break;
                case ButtonAction.PREVIOUS:
                    StateManager.Instance.PreviousStep();
                    break;
                case ButtonAction.GO_TO:
                    StateManager.Instance.GoToStep(targetStep);
                    break;
                default:
                    break;
            }
        }
    }
}
