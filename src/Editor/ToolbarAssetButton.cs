/*
 * Sends its item action to ToolbarManager.ToolBarAction when clicked.
 */
using UnityEngine;

namespace PELVOTIX.Editor
{
    public class ToolbarAssetButton : ToolbarAction<ToolbarManager.ItemAction>
    {
        public override void OnClick()
        {
            ToolbarManager.Instance.ToolBarAction(action);
        }
    }
}
