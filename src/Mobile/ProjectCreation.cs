/*
 * Drives the new-project form: a name field and a carousel of MobileFormat children. Refresh is
 * the common step after every input: it enables the validate button only for a usable name and
 * updates the position label and the chosen format. Next and Previous move the carousel index and
 * slide formatAnchor to that option. CreateProject hands the name and format to ProjectManager,
 * then resets the form.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using PELVOTIX.Navigation;
using PELVOTIX.Serialization;
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Mobile
{
    public class ProjectCreation : MonoBehaviour
    {

		[SerializeField]
		private CanvasGroup validateButton;

		[SerializeField]
		private InputField field;

		[SerializeField]
		private Text formatLabel;

		[SerializeField]
		private Transform formatAnchor;

		[SerializeField]
		private AnimationCurve curve;

		private ComicData.Format format;
		private int currentFormatId;
		private List<MobileFormat> availablesFormat;

		private bool isRunning;
		private bool toggle;

		void Start()
		{
			format = ComicData.Format.NONE;
			availablesFormat = new List<MobileFormat>(GetComponentsInChildren<MobileFormat>());
			Refresh();
		}

		private void Refresh()
		{
			bool isValid = CheckName();

			validateButton.blocksRaycasts = isValid;
			validateButton.interactable = isValid;

			// Shows a 1-based position; for example, index 0 of 3 formats gives "1/3".
			formatLabel.text = (currentFormatId + 1).ToString() + "/" + availablesFormat.Count.ToString();
			// Overwrites format with the carousel's current option, so after SelectFormat the
			// stored format is the one at currentFormatId. An empty format list throws here.
			format = availablesFormat[currentFormatId].GetFormat();
		}

		private bool CheckName()
		{
			// Rejects an empty name and any character the platform forbids in file names, such as
			// '/'.
			return !string.IsNullOrEmpty(field.text) && field.text.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
		}

		private bool CheckFormat()
		{
			return format != ComicData.Format.NONE;
		}

		public void SelectFormat(ComicData.Format format)
		{
			foreach (var value in availablesFormat)
			{
				value.Refresh(format);
			}
			this.format = format;
			Refresh();

		}

		public void ValueChange(string s)
		{
			Refresh();
		}

		public void NextFormat()
		{
			// The index is clamped to the last option, so Next on the last format keeps the index
			// and replays the slide.
			currentFormatId = Mathf.Min(currentFormatId + 1, availablesFormat.Count - 1);
			StartCoroutine(TransitionToFormat(availablesFormat[currentFormatId]));
			Refresh();
		}

		public void PreviousFormat()
		{
			currentFormatId = Mathf.Max(0, currentFormatId - 1);
			StartCoroutine(TransitionToFormat(availablesFormat[currentFormatId]));
			Refresh();
		}

		public void CreateProject()
		{
			ProjectManager.Instance.NewProject(field.text, format);
			field.text = "";
			currentFormatId = 0;
			Refresh();
			StartCoroutine(TransitionToFormat(availablesFormat[0]));
		}

		IEnumerator TransitionToFormat(MobileFormat f)
		{
			// Uses the same cancellation as the bar: a newer transition flips toggle, and this one
			// stops on its next frame.
			toggle = !toggle;
			bool myToggle = toggle;
			isRunning = true;

			float animationDuration = .5f;
			float t = 0;

			Vector3 initialPosition = formatAnchor.transform.localPosition;
			Vector3 finalPosition = -formatAnchor.transform.InverseTransformPoint(f.transform.position);

			while (t < animationDuration)
			{
				if (myToggle != toggle)
				{
					yield break;
				}
				formatAnchor.transform.localPosition = Vector3.Lerp(initialPosition, finalPosition, curve.Evaluate(t / animationDuration));

				t += Time.deltaTime;
				yield return null;
			}

			formatAnchor.transform.localPosition = finalPosition;

			isRunning = false;
		}
    }

}
