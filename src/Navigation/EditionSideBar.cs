/*
 * Tracks which of the three side-bar tabs is current and broadcasts each change through
 * OnSideBarStateChanged to panels and tab buttons. Tabs change on clicks, on
 * ToolbarManager.LockUpdate (Properties), and on local asset updates while the step is
 * EDITION_PAGE (Library). The Library and Properties tabs show their tooltip stacks when opened;
 * the Pages tooltips appear on entering page edition.
 */
using PELVOTIX.UI;
using PELVOTIX.Utilities;
using UnityEngine;

namespace PELVOTIX.Navigation
{
    public class EditionSideBar : MonoBehaviour
    {
        public enum SideBarState
        {
            Pages,
            Properties,
            Library
        }

        [SerializeField]
        SideBarState currentSideBarState;

        [SerializeField]
        ToolTipStackCustom tooltipsLibrary;
        [SerializeField]
        ToolTipStackCustom tooltipsProperties;
        [SerializeField]
        ToolTipStackCustom tooltipsPages;

        // Start is called before the first frame update
        void Start()
        {
            AssetManager.OnLocalAssetUpdated += HandleLocalAssetUpdated;
            DisplayTab(currentSideBarState);
            StateManager.OnStepChanged += DisplaytooltipsInit;
            PELVOTIX.Editor.ToolbarManager.LockUpdate += DisplayTabProperties;
        }
        void HandleLocalAssetUpdated()
        {
            // Asset updates in other steps leave the tab alone.
            if (StateManager.Instance != null && StateManager.Instance.GetCurrentStep() == StateManager.ProjectCreationStep.EDITION_PAGE)
            {
                DisplayTab(SideBarState.Library);
                PELVOTIX.Editor.Disposition.PageEditor.instance.HandleEmptyState();
            }
            
        }

        public void DisplayTabProperties()
        {
            DisplayTab(SideBarState.Properties);
        }

        /// <summary>
        /// With no listener attached, nothing happens at all, not even storing the new state, so
        /// the call in Start only takes effect if panels subscribed earlier.
        /// </summary>
        public void DisplayTab(SideBarState state)
        {
            if (OnSideBarStateChanged != null)
            {
                if(state == SideBarState.Library)
                {
                    tooltipsLibrary.DisplayStack();
                }
                else if (state == SideBarState.Properties)
                {
                    tooltipsProperties.DisplayStack();
                }
                // State is stored before listeners run, so GetCurrentTab already returns the new
                // tab inside their handlers.
                currentSideBarState = state;
                OnSideBarStateChanged(state);
            }
        }

        public void DisplaytooltipsInit(StateManager.ProjectCreationStep step)
        {
            if(step == StateManager.ProjectCreationStep.EDITION_PAGE)
            {
                tooltipsPages.DisplayStack();
            }
            
        }


        /// <summary>
        /// The type parameter named SideBarState hides the enum inside this declaration; the event
        /// below binds it to the enum.
        /// </summary>
        public delegate void SideBarStateChanged<SideBarState>(SideBarState newState);
        public event SideBarStateChanged<SideBarState> OnSideBarStateChanged;


        public SideBarState GetCurrentTab()
        {
            return  currentSideBarState;
        }
    }
}
