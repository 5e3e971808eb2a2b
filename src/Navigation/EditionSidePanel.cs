/*
 * Feeds the side bar's tab changes into the inherited HandleStepChanged. Subscribe applies the
 * current tab at once, so a panel subscribing after the last change still matches the bar. Nothing
 * happens when SideBar is unset.
 */
using PELVOTIX.Navigation;
using PELVOTIX.Utilities;
using UnityEngine;

namespace PELVOTIX.Navigation
{
    public class EditionSidePanel : StateElement<EditionSideBar.SideBarState>
    {
        [SerializeField]
        EditionSideBar SideBar;

        public override void Subscribe()
        {
            if (SideBar != null)
            {
                SideBar.OnSideBarStateChanged += HandleStepChanged;
                EditionSideBar.SideBarState current = SideBar.GetCurrentTab();
                HandleStepChanged(current);
            }
        }

        public override void UnSubscribe()
        {
            if (SideBar != null)
            {
                SideBar.OnSideBarStateChanged -= HandleStepChanged;
            }
        }
    }
}
