/*
 * Returns to the open-project tab. When a comic project is selected, it is first closed and the
 * project list refreshed, so the tab shows the current set of projects.
 */
using UnityEngine;

namespace PELVOTIX.Navigation
{
    public class HomeButton : MonoBehaviour
    {
        public void OnClick()
        {
            if (ProjectManager.Instance.isComicProjectSelected)
            {
                ProjectManager.Instance.CloseActiveProject();
                ProjectManager.Instance.UpdateAvailableProjects();
                StateManager.Instance.DisplayTab(StateManager.NavBarTabState.OPEN_PROJECT);
            }
            else
            {
                StateManager.Instance.DisplayTab(StateManager.NavBarTabState.OPEN_PROJECT);
            }
        }
    }
}
