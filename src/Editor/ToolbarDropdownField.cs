/*
 * A dropdown bound to one numeric text action. With valueAnalized set, the option labels are
 * numbers: the chosen label is parsed and sent, and the current value is shown by finding the
 * option with the matching label. Without it, the option index itself is the value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Editor
{
    public class ToolbarDropdownField : ToolBarField<ToolbarManager.TextAction, int>
    {
        [SerializeField]
        private Dropdown dropdown;
        [SerializeField]
        private bool valueAnalized = true;

        public override void RefreshSelection()
        {
            if (ToolbarManager.Instance.IsTextSelected())

            {
                int value = ToolbarManager.Instance.GetNumeric(action);

                // Without analysis the numeric value is used directly as the option index.
                if (!valueAnalized)
                {
                    dropdown.value = value;
                }
                else
                {
                    // Finds the option whose label is the number. If no label matches, the
                    // dropdown keeps its value, so nothing is written back to the text.
                    value = dropdown.options.FindIndex(i => i.text == value.ToString());
                    if (value >= 0)
                        dropdown.value = value;

                }

                dropdown.RefreshShownValue();
            }
        }

        public override void UpdateData(int data)
        {
            ToolbarManager.Instance.UpdateNumeric(data, action);
        }

        /// <summary>
        /// With options "10", "12", "14", index 2 sends 14; a label that does not parse sends
        /// nothing.
        /// </summary>
        public void ReceiveData(int index)
        {
            if (valueAnalized)
            {
                int value;
                if (int.TryParse(dropdown.options[index].text, out value))
                {
                    UpdateData(value);
                }
            }
            else
            {
                UpdateData(index);
            }
        }
    }
}
