/*
 * Switches the main navigation to the tab set in the inspector; choosing the tab already shown
 * changes nothing.
 */
using UnityEngine;

namespace PELVOTIX.Navigation
{
    public class TabButton : MonoBehaviour
    {
        [SerializeField] private StateManager.NavBarTabState targetTab;

        public void OnClick()
        {
            StateManager.Instance.DisplayTab(targetTab);
        }
    }
}
