using PELVOTIX.Navigation;
using UnityEngine;

namespace PELVOTIX.Utilities
{
	/// <summary>
	/// The ToolTipStackNavBar class lets you specify an order to launch all the ToolTips depending on the current tab
	/// </summary>
	public class ToolTipStackNavBar : ToolTipStack<StateManager.NavBarTabState>
	{
		protected override void Subscribe()
		{
			StateManager.OnTabChanged += DisplayStack;
		}

		protected override void UnSubscribe()
		{
			StateManager.OnTabChanged -= DisplayStack;
		}

		/// <summary>
		/// Hides the base Awake, so the subscription has to be made here.
		/// </summary>
		private void Awake()
		{
			Subscribe();
		}
	}
}
