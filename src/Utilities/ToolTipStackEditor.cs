using PELVOTIX.Editor.Disposition;
using PELVOTIX.Navigation;
using UnityEngine;

namespace PELVOTIX.Utilities
{
	/// <summary>
	/// The ToolTipStackEditor class lets you specify an order to launch all the ToolTips depending on the EditorStyle 
	/// </summary>
	public class ToolTipStackEditor : ToolTipStack<PageEditor.EditorStyle>
	{
		protected override void Subscribe()
		{
			// Subscription is skipped when PageEditor.instance is not set at Awake, so this stack
			// never reacts to style changes.
			if (PageEditor.instance != null)
			{
				PageEditor.OnEditorStyleChanged += DisplayStack;
			}
		}

		protected override void UnSubscribe()
		{
			if (PageEditor.instance != null)
			{
				PageEditor.OnEditorStyleChanged -= DisplayStack;
			}
		}

		/// <summary>
		/// This Awake hides the base Awake, so Subscribe is called here instead.
		/// </summary>
		private void Awake()
		{
			Subscribe();
		}
	}
}
