/*
 * Binds a Unity InputField to an integer text property of the selected text item, such as font or
 * font size. Values are read from and written to ToolbarManager.Instance, using the TextAction set
 * in action.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Editor
{
    public class ToolBarNumericField : ToolBarField<ToolbarManager.TextAction,int>
    {
        [SerializeField]
        private InputField field;

        public override void RefreshSelection()
        {
            // GetNumeric reads the current text item without a null check, so refreshing is
            // skipped when no text is selected.
            if (ToolbarManager.Instance.IsTextSelected())
            {
                field.text = ToolbarManager.Instance.GetNumeric(action).ToString();
            }
        }

        public override void UpdateData(int data)
        {
            ToolbarManager.Instance.UpdateNumeric(data, action);
        }

        public void ValueChanged(string s)
        {
            int value;
            // Input that does not parse, such as "" or "12a", is dropped without sending any
            // update.
            if (int.TryParse(s, out value))
            {
                UpdateData(value);
            }
        }

    }
}
