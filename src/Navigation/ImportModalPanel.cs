/*
 * Feeds the import modal's tab into the inherited HandleStepChanged. It listens to both the normal
 * and the forced tab events, so a reset of the bar also reaches the panel, and Subscribe applies
 * the current tab immediately. Nothing happens when SideBar is unset.
 */
using PELVOTIX.Navigation;
using PELVOTIX.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Navigation
{
    public class ImportModalPanel : StateElement<ImportModalNavBar.ImportModalNavBarState>
    {
        [SerializeField]
        ImportModalNavBar SideBar;

        public override void Subscribe()
        {
            if (SideBar != null)
            {
                SideBar.OnSideBarStateChanged += HandleStepChanged;
                SideBar.OnSideBarStateChangedForced += HandleStepChanged;
                ImportModalNavBar.ImportModalNavBarState current = SideBar.GetCurrentTab();
                HandleStepChanged(current);
            }
        }

        public override void UnSubscribe()
        {
            if (SideBar != null)
            {
                SideBar.OnSideBarStateChanged -= HandleStepChanged;
                SideBar.OnSideBarStateChangedForced -= HandleStepChanged;
            }
        }
    }
}
