/*
 * Binds a text input and step buttons to one numeric panel setting. It writes integers through
 * UpdateNumeric and redisplays the value read back from the panel.
 */
namespace PELVOTIX.Editor
{
    using UnityEngine;
    using UnityEngine.UI;

    public class SideBarNumericField : SideBarField<PropertiesPanel.NumericSettings, int>
    {
        /// <summary>
        /// Holds the last value shown or accepted. ValueChanged ignores text equal to it, so
        /// setting text.text in RefreshSelection does not write the value again.
        /// </summary>
        private string targetValue = "";

        #region SerializeFields

        [SerializeField] private InputField text;

        #endregion

        #region SideBarField

        public override void RefreshSelection(PropertiesPanel.PropertiesMode newMode)
        {
            targetValue = PropertiesPanel.Instance.GetNumeric(action).ToString();
            text.text = targetValue;
        }

        public override void UpdateData(int data)
        {
            PropertiesPanel.Instance.UpdateNumeric(data, action);
        }

        #endregion

        #region Behaviour

        public void ValueChanged(string s) // Called by UI
        {
            if (s == targetValue) return;
            // Text that is not an integer is ignored. After a write, targetValue takes the value
            // the panel actually holds.
            if (int.TryParse(s, out int value))
            {
                UpdateData(value);
                targetValue = PropertiesPanel.Instance.GetNumeric(action).ToString();
            }
        }

        public void Increment()
        {
            // For example, with a value of 4 this writes 5 and then refreshes the field from the
            // panel.
            UpdateData((int)PropertiesPanel.Instance.GetNumeric(action) + 1);
            RefreshSelection(mode);
        }

        public void Decrement()
        {
            UpdateData((int)PropertiesPanel.Instance.GetNumeric(action) - 1);
            RefreshSelection(mode);
        }

        #endregion
    }
}
