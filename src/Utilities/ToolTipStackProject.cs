using PELVOTIX.Navigation;
using UnityEngine;

namespace PELVOTIX.Utilities
{
	/// <summary>
	/// The ToolTipStackProject class lets you specify an order to launch all the ToolTips depending on the state of the project (readin project or creating project)
	/// </summary>
	public class ToolTipStackProject : ToolTipStack<StateManager.ProjectCreationStep>
	{
		protected override void Subscribe()
		{
			StateManager.OnStepChanged += DisplayStack;
		}

		protected override void UnSubscribe()
		{
			StateManager.OnStepChanged -= DisplayStack;
		}

		/// <summary>
		/// Hides the base Awake; without this call no step change would reach DisplayStack.
		/// </summary>
		private void Awake()
		{
			Subscribe();
		}
	}
}
