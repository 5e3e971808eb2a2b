using PELVOTIX.Navigation;
using UnityEngine;

namespace PELVOTIX.Utilities
{
	/// <summary>
	/// The ToolTipStackUser class lets you specify an order to launch all the ToolTips depending on the step to create a user
	/// </summary>
	public class ToolTipStackUser : ToolTipStack<UserSelector.UserSelectionStep>
	{
		protected override void Subscribe()
		{
			UserSelector.OnUserStepChanged += DisplayStack;
		}

		protected override void UnSubscribe()
		{
			UserSelector.OnUserStepChanged -= DisplayStack;
		}

		/// <summary>
		/// Hides the base Awake and, through OnDestroy, the base OnDestroy as well, so both calls
		/// are made here.
		/// </summary>
		private void Awake()
		{
			Subscribe();
		}

		private void OnDestroy()
		{
			UnSubscribe ();
		}
	}
}
