/*
 * Raises a panel so that an input stays above the on-screen keyboard. CheckKeyboard saves the
 * panel position, waits a second, hides the keyboard's own input field and lifts the panel by the
 * amount the keyboard height exceeds posInput. ResetKeyboard puts the panel back.
 */
using PELVOTIX.Editor;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Utilities
{
    public class KeyboardAdjustTextInput : MonoBehaviour
    {
        [SerializeField]
        TMP_InputField inputField;
        [SerializeField]
        InputField input;
        [SerializeField]
        GameObject panel;
        private bool doneResize = false;
        private Vector3 origin;

        void ResetKeyboard()
        {
            panel.transform.position = origin;
            doneResize = false;
        }


        IEnumerator CheckKeyboard(float posInput)
        {
            if (panel == null)
            {
                yield break;
            }

            // Saved before the wait so that ResetKeyboard restores the unshifted position; a null
            // panel exits before this point, leaving origin and doneResize untouched.
            origin = panel.transform.position;
            yield return new WaitForSeconds(1);
            TouchScreenKeyboard.hideInput = true;
            float keyboardHeight = GetKeyboardHeight();

            if (keyboardHeight > posInput)
            {
                float diff = keyboardHeight - posInput;
                panel.transform.position = new Vector3(origin.x, origin.y+diff, origin.z);
            }

            doneResize = true;
        }


        public static int GetKeyboardHeight()
        {
            return 0;
        }
    }
}
