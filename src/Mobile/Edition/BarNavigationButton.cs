/*
 * A button that moves the Bar to one fixed state and does nothing when no Bar exists.
 */
using UnityEngine;

namespace PELVOTIX.Mobile.Edition
{
    public class BarNavigationButton : MonoBehaviour
    {
		[SerializeField]
		private Bar.BarState target;

		public void OnClick()
		{
			if (Bar.Instance != null)
			{
				Bar.Instance.SetState(target);
			}
		}
    }
}
