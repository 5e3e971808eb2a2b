/*
 * Tracks the current tab of the import modal and broadcasts changes through OnSideBarStateChanged.
 * ResetNavBar returns to the starting tab through the separate OnSideBarStateChangedForced event
 * when a preload modal opens. While its modal is showing, it subscribes empty handlers to seven
 * InputManager actions and removes them when the modal is dismissed. The isActive flag, set from
 * the parent's CanvasGroup alpha, limits this to the modal that is actually visible.
 */
using PELVOTIX.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Navigation
{
    public class ImportModalNavBar : MonoBehaviour
    {
        public enum ImportModalNavBarState
        {
            Gallery,
            Pictures,
            Draw,
            Gallica,
            Characters
        }

        [SerializeField]
        ImportModalNavBarState currentExportModalNavBarState;
        /// <summary>
        /// Captured in Start, after the first DisplayTab, so it holds the tab set in the inspector.
        /// </summary>
        ImportModalNavBarState firstState;


        [SerializeField]
        ToolTipStackCustom tooltipsLibrary;
        [SerializeField]
        ToolTipStackCustom tooltipsProperties;
        [SerializeField]
        ToolTipStackCustom tooltipsPages;
        /// <summary>
        /// True only while this bar's modal was fully visible when shown; LoseFocus clears it.
        /// </summary>
        bool isActive = false;


        // Start is called before the first frame update
        void Start()
        {
            DisplayTab(currentExportModalNavBarState);
            StateManager.OnStepChanged += DisplaytooltipsInit;
            firstState = currentExportModalNavBarState;
            // Multicast delegates run in subscription order, so CheckIfActive sets isActive before
            // CaptureFocus reads it on the same showModal.
            ModalManager.showModal += CheckIfActive;
            ModalManager.showModal += CaptureFocus;
            ModalManager.showPreloadModal += ResetNavBar;
            ModalManager.dissmissModal += LoseFocus;
        }
        void CheckIfActive()
        {
            // Only an alpha of exactly 1 counts; a modal still fading in stays inactive for this
            // show.
            if (transform.parent.GetComponent<CanvasGroup>().alpha == 1)
            {
                isActive = true;
            }
        }

        /// <summary>
        /// As in the edition side bar, with no listener the new state is not stored either.
        /// </summary>
        public void DisplayTab(ImportModalNavBarState state)
        {
            if (OnSideBarStateChanged != null)
            {
                currentExportModalNavBarState = state;
                OnSideBarStateChanged(state);
            }

        }

        public void DisplaytooltipsInit(StateManager.ProjectCreationStep step)
        {

        }

        public delegate void ExportModalNavBarStateChanged<ExportModalNavBarState>(ExportModalNavBarState newState);
        public event ExportModalNavBarStateChanged<ImportModalNavBarState> OnSideBarStateChanged;
        public event ExportModalNavBarStateChanged<ImportModalNavBarState> OnSideBarStateChangedForced;

        public ImportModalNavBarState GetCurrentTab()
        {
            return currentExportModalNavBarState;
        }

        /// <summary>
        /// Guarded by listeners on the normal event but raises the forced event, which
        /// ImportModalPanel also subscribes to.
        /// </summary>
        public void ResetNavBar()
        {
            if (OnSideBarStateChanged != null)
            {
                currentExportModalNavBarState = firstState;
                OnSideBarStateChangedForced(firstState);
            }
        }

        void CaptureFocus()
        {
            if (isActive)
            {
                // Seven actions are registered here, matching the seven UnSubscribe calls in
                // LoseFocus.
                InputManager.Subscribe(() =>
                {
                    //dummy, we don't need key down
                }, InputManager.InputAction.MoveDown);
                InputManager.Subscribe(() =>
                {
                    //dummy, we don't need key down
                }, InputManager.InputAction.MoveLeft);
                InputManager.Subscribe(() =>
                {
                    //dummy, we don't need key down
                }, InputManager.InputAction.MoveRight);
                InputManager.Subscribe(() =>
                {
                    //dummy, we don't need key down
                }, InputManager.InputAction.MoveUp);
                InputManager.Subscribe(() =>
                {
                    //dummy, we don't need key down
                }, InputManager.InputAction.Confirm);
                InputManager.Subscribe(() =>
                {
                    //dummy, we don't need key down
                }, InputManager.InputAction.Delete);
                InputManager.Subscribe(() =>
                {
                    //dummy, we don't need key down
                }, InputManager.InputAction.Abort);
            }
        }
        /// <summary>
        /// Only an active bar removes the subscriptions, and clearing isActive means the next show
        /// must pass the visibility check again.
        /// </summary>
        void LoseFocus()
        {
            if (isActive)
            {
                InputManager.UnSubscribe(InputManager.InputAction.MoveDown);
                InputManager.UnSubscribe(InputManager.InputAction.MoveLeft);
                InputManager.UnSubscribe(InputManager.InputAction.MoveRight);
                InputManager.UnSubscribe(InputManager.InputAction.MoveUp);
                InputManager.UnSubscribe(InputManager.InputAction.Confirm);
                InputManager.UnSubscribe(InputManager.InputAction.Delete);
                InputManager.UnSubscribe(InputManager.InputAction.Abort);

                isActive = false;
            }
        }
    }
}
