/*
 * Binds a ColorPicker to one PropertiesPanel color setting. It loads the current color on each
 * mode change and sends edits back through UpdateColor.
 */
namespace PELVOTIX.Editor
{
    using UnityEngine;

    using PELVOTIX.UI;

    public class SideBarColorField : SideBarField<PropertiesPanel.ColorSettings, Color>
    {
        #region SerializeFields

        [SerializeField] private ColorPicker colorPicker;

        #endregion

        #region SideBarField

        public override void RefreshSelection(PropertiesPanel.PropertiesMode newMode)
        {
            // Re-read on each mode change, so the picker shows the color of the newly focused
            // case, or gray when no case is focused.
            colorPicker.CurrentColor = PropertiesPanel.Instance.GetColor(action);
        }


        public override void UpdateData(Color data)
        {
            PropertiesPanel.Instance.UpdateColor(data, action);
        }

        #endregion
    }
}
