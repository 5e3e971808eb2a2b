/*
 * Tracks which comic project is open by listening to ProjectManager's open and close events;
 * opening stores the project, switches the nav bar to the active-project tab and sets the selected
 * flag, while closing clears both.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;
using PELVOTIX.Serialization;
using PELVOTIX.Utilities;

namespace PELVOTIX.Navigation
{
    public class ActiveProjectDisplay : MonoBehaviour
    {
        private ComicData ActiveProject;
        private bool isProjectSelected;

        private void Awake()
        {
            ProjectManager.OnProjectOpened += UpdateActiveProject;
            ProjectManager.OnProjectClosed += ResetActiveProject;
        }

        // Start is called before the first frame update
        void Start()
        {
        }

        //Update the ActiveProject object
        public void UpdateActiveProject(ComicData newActiveProject)
        {
            ActiveProject = newActiveProject;
            StateManager.Instance.DisplayTab(StateManager.NavBarTabState.ACTIVE_PROJECT);
            isProjectSelected = true;
        }

        //Remove the ActiveProject object
        public void ResetActiveProject(ComicData closedProject)
        {
            // The closed project passed in is ignored; only the stored reference and the flag are
            // cleared.
            isProjectSelected = false;
            if (ActiveProject != null)
                ActiveProject = null;
        }

    }
}
