/*
 * Shows tooltips one at a time from a stack that other components hand over through SetStack, with
 * a background CanvasGroup behind them. NextToolTip hides the current tip and pops the next one,
 * whether triggered by a pointer click on this object or by a tip. Whether tips show at all is a
 * per-user flag in PlayerPrefs, reloaded when a user is chosen or changed.
 */
using PELVOTIX.Navigation;
using PELVOTIX.Serialization;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PELVOTIX.Utilities
{
	/// <summary>
	/// This class is in charge of showing or not the ToolTip and of finding the next tool tip to show if it's enable.
	/// </summary>
	public class ToolTipManager : MonoBehaviour, IPointerClickHandler
	{
		private static ToolTipManager instance;

		private bool toolTipOn;

		public static ToolTipStateChange OnStateChanged;
		public delegate void ToolTipStateChange(bool on);

		[SerializeField]
		private CanvasGroup Background;

		private Stack<ToolTip> currentTipStack;

		private ToolTip currentTip;

		public static ToolTipManager Instance { get => instance; }

		public bool ToolTipOn { get => toolTipOn;
			set 
			{
				// The flag is saved only when a user is selected, keyed by that user's name as 1
				// or 0; otherwise only the in-memory value changes.
				if (UserManager.Instance.IsUserSelected)
				{
					PlayerPrefs.SetInt(UserManager.Instance.ActiveUser.name, value ? 1 : 0);
				}
				toolTipOn = value;
			}
		}

		private void Awake()
		{
			if (instance == null)
			{
				instance = this;
			}
			else
			{
				// A second manager destroys only its own component, so the first one stays as
				// Instance.
				DestroyImmediate(this);
			}

			this.currentTipStack = new Stack<ToolTip>();
		}

		private void Start()
		{
			UserManager.OnFirstUserChosen += HandleUserOpen;
			UserManager.OnUserChanged += HandleUserOpen;
		}

		/// <summary>
		/// Set a new stack of tool tip
		/// </summary>
		/// <param name="newTipStack"></param>
		public void SetStack(Stack<ToolTip> newTipStack)
		{
			if (currentTip != null)
			{
				currentTip.DisplayTip(false);
				DisplayBackGround(false);
			}

			currentTipStack = newTipStack;

			if (ToolTipOn)
			{
				NextToolTip();
			}
		}

		/// <summary>
		/// Activate the next tooltip in the stack
		/// </summary>
		public void NextToolTip()
		{
			if (currentTip != null)
			{
				currentTip.DisplayTip(false);
				DisplayBackGround(false);
			}

			// With tips off or the stack empty, only the background is hidden and currentTip still
			// refers to the last tip shown.
			if (ToolTipOn && (currentTipStack.Count > 0))
			{
				currentTip = instance.currentTipStack.Pop();
				// A null entry is popped and used up but shows nothing, leaving the background
				// hidden.
				if (currentTip != null)
				{
					currentTip.DisplayTip(true);
					DisplayBackGround(true);
				}
			}
			else
			{
				DisplayBackGround(false);
			}
		}

		public void DisplayBackGround(bool On)
		{
			Background.alpha = On ? 1 : 0;
			Background.interactable = On;
			Background.blocksRaycasts = On;
		}

		public void CancelToolTip()
		{
			ToolTipOn = false;
			OnStateChanged?.Invoke(toolTipOn);
			DisplayBackGround(false);
		}

		public void ActivateToolTip()
		{
			ToolTipOn = true;
			OnStateChanged?.Invoke(toolTipOn);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			NextToolTip();
		}

		public void HandleUserOpen(UserData user)
		{
			// A missing key reads as 0, so a user with no stored preference starts with tooltips
			// cancelled.
			if (PlayerPrefs.GetInt(user.name, 0) == 0)
			{
				CancelToolTip();
			}
			else
			{
				ActivateToolTip();
			}
		}
	}
}
