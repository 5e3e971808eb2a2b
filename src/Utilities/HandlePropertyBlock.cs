/*
 * Holds a handle's on/off state and width and reports each change through two UnityEvents that are
 * set in the inspector. The width can be set directly or parsed from text typed into an input
 * field.
 */
using PELVOTIX.Editor.Disposition;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

namespace PELVOTIX.Utilities
{
    public class HandlePropertyBlock : MonoBehaviour
    {
        [SerializeField] bool  toggleOn = true;
        [SerializeField] int width = 10;
        [SerializeField] Slider HandleSwitch;
        [SerializeField] InputField WidthInput;
        [System.Serializable] public class ToggleEvent : UnityEvent<bool> { }
        [SerializeField] public ToggleEvent OnToggleChange;
        [System.Serializable] public class IntInputEvent : UnityEvent<int> { }
        [SerializeField] public IntInputEvent OnInputChanged;

        public void SwitchToggle()
        {
            this.toggleOn = !this.toggleOn;
            // The event gets the new state after the flip, so one call from true sends false.
            this.OnToggleChange.Invoke(this.toggleOn);
        }

        public void ChangeWidth(int newWidth)
        {
            width = newWidth;
            OnInputChanged.Invoke(newWidth);
        }

        public void UpdateWidthFromInput(string str)
        {
            int result;
            // Text that is not an integer, such as "abc", is ignored and the width stays as it
            // was.
            if(int.TryParse(str, out result))
            {   
                if(result>0)
                {
                    ChangeWidth(result);
                    return;
                }

                // Zero and negative values are clamped to 0, so "-5" sets the width to 0.
                ChangeWidth(0);
            }
        }
    }
}
