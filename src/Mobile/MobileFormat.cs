/*
 * One format option in the project creation panel. Clicking hands its format to ProjectCreation,
 * and Refresh shows the Selected marker only when that format matches the given one.
 */
using PELVOTIX.Serialization;
using PELVOTIX.UI;
using PELVOTIX.Utilities;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;

namespace PELVOTIX.Mobile
{
	public class MobileFormat : MonoBehaviour
	{

		[SerializeField]
		private ComicData.Format format;

		[SerializeField]
		private GameObject Selected;

		[SerializeField]
		private ProjectCreation panel;

		[SerializeField]
		public void OnClick()
		{
			panel.SelectFormat(format);
		}

		public void Refresh(ComicData.Format selectedFormat)
		{
			Selected.SetActive(this.format == selectedFormat);
		}

		public ComicData.Format GetFormat()
		{
			return format;
		}
	
		
	}
}
