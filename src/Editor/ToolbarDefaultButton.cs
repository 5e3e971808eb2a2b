/*
 * Sends its default action to ToolbarManager.ToolBarAction when clicked.
 */
using UnityEngine;

namespace PELVOTIX.Editor
{
    public class ToolbarDefaultButton : ToolbarAction<ToolbarManager.DefaultAction>
    {
        public override void OnClick()
        {
            ToolbarManager.Instance.ToolBarAction(action);
        }
    }
}
