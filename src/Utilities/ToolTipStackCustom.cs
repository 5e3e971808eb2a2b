using PELVOTIX.Navigation;
using System.Collections.Generic;
using UnityEngine;

namespace PELVOTIX.Utilities{
	/// <summary>
	/// The ToolTipStackCustom class lets you manually specify when to launch all the ToolTips (determined by their place in the stack). HideStack() must be called to end this mode.
	/// </summary>
	public class ToolTipStackCustom : MonoBehaviour
	{
		[SerializeField]
		private List<ToolTip> stack;

		private bool wasDisplayed;

		/// <summary>
		/// This function have to be called to launch the ToolTips
		/// </summary>
		public void DisplayStack()
		{
			// A repeated DisplayStack does nothing; HideStack does not reset this flag.
			if (!this.wasDisplayed)
			{
				// As with the list order, the last ToolTip in the list is shown first.
				ToolTipManager.Instance.SetStack(new Stack<ToolTip>(this.stack));
				wasDisplayed = true;
			}

		}

		/// <summary>
		/// This function have to be called to hide remainings ToolTips
		/// </summary>
		public void HideStack()
		{
			// An empty stack hides the current tip and background; NextToolTip finds nothing to
			// pop.
			ToolTipManager.Instance.SetStack(new Stack<ToolTip>());
		}
	}
}
