using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PELVOTIX.Utilities
{
	/// <summary>
	/// This class represents a tooltip. A tooltip can only know if its active or not. It should be managed by the ToolTipManager<br />
	/// It's recommended to have only one canvas group by tooltip
	/// </summary>
	public class ToolTip : MonoBehaviour
	{
		[SerializeField] private CanvasGroup group;

		/// <summary>
		/// Show or hide the current ToolTip
		/// </summary>
		public void DisplayTip(bool On)
		{
			// Alpha alone only hides the tip; turning off interactable and blocksRaycasts also
			// stops a hidden tip from catching clicks meant for what lies under it.
			group.alpha = On ? 1 : 0;
			group.interactable = On;
			group.blocksRaycasts = On;
		}

		/// <summary>
		/// Call by the user when he wants to change the current tool tip by a new one
		/// </summary>
		public void Next()
		{
			DisplayTip(false);
			ToolTipManager.Instance.NextToolTip();
		}

		/// <summary>
		/// Call by the user when he wants to stop the tool tip process
		/// </summary>
		public void Cancel()
		{
			// Switching off first means the following NextToolTip finds ToolTipOn false, so it
			// hides the current tip and background without popping another.
			ToolTipManager.Instance.CancelToolTip();
			ToolTipManager.Instance.NextToolTip();
		}
	}
}
