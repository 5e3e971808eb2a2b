/*
 * Sends its case action to ToolbarManager.ToolBarAction when clicked.
 */
using UnityEngine;

namespace PELVOTIX.Editor
{
    public class ToolbarCaseButton : ToolbarAction<ToolbarManager.CaseAction>
    {
        public override void OnClick()
        {
            ToolbarManager.Instance.ToolBarAction(action);
        }
    }
}
