using PELVOTIX.Editor.Disposition;
using PELVOTIX.Navigation;
using UnityEngine;

namespace PELVOTIX.Utilities
{
	/// <summary>
	/// The ToolTipToggle class let the user manage if he wants to activate or not the tooltips.
	/// </summary>
	public class ToolTipToggle : MonoBehaviour
	{
		/// <summary>
		/// This function let the user manage if he wants to activate or not the tooltips.
		/// </summary>
		/// <param name="On"> determine if the tooltips has to be activate or not.</param>
		public void ToggleToolTip(bool On)
		{
			// Only stores the choice; no tip is shown or hidden until the next NextToolTip or
			// SetStack.
			ToolTipManager.Instance.ToolTipOn = On;
		}
	}
}
