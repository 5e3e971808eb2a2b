/*
 * Draws a progress step either as done, with a filled circle and a white label, or as to do, with
 * an 8-unit border and the label in the circle's colour.
 */
using PELVOTIX.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;

namespace PELVOTIX.Mobile
{
	public class MobileStep : MonoBehaviour
	{
		[SerializeField]
		private ProceduralImage circle;
		[SerializeField]
		private Text label;

		public void Complete()
		{
			circle.BorderWidth = 0;

			label.color = Color.white;
		}

		public void Todo()
		{
			circle.BorderWidth = 8;

			label.color = circle.color;
		}
	}
}
