using PELVOTIX.Navigation;
using System.Collections.Generic;
using UnityEngine;

namespace PELVOTIX.Utilities
{
	/// <summary>
	/// The ToolTipStack<T> class lets you specify an order to launch all the ToolTips (determined by their place in the stack)
	/// </summary>
	public abstract class ToolTipStack<T> : MonoBehaviour
	{
		[SerializeField]
		protected List<T> Steps;

		[SerializeField]
		private List<ToolTip> stack;

		private bool wasDisplayed;

		private T currentStep;

		private void Awake()
		{
			this.Subscribe();
		}

		protected abstract void Subscribe();

		protected abstract void UnSubscribe();

		protected void DisplayStack(T currentStep)
		{
			this.currentStep = currentStep;
			// The stack is shown after a short delay of 0.05 seconds; only the latest step counts,
			// since currentStep is read when the delayed call runs.
			this.Invoke("DisplayStackNoDelay", .05f);
		}

		protected void DisplayStackNoDelay()
		{
			// Each stack is shown at most once per object lifetime, and only for steps listed in
			// Steps.
			if (!this.wasDisplayed && Steps.Contains(currentStep))
			{
				this.wasDisplayed = true;
				// Building a Stack from the list reverses it, so the last list entry is popped and
				// shown first.
				ToolTipManager.Instance.SetStack(new Stack<ToolTip>(this.stack));
			}
		}

		private void OnDestroy()
		{
			this.UnSubscribe();
		}
	}
}
