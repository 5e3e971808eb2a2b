/*
 * Hides the input field's placeholder while the field has focus and shows it again when focus is
 * lost. It detects focus changes by checking isFocused every frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.UI {
    [RequireComponent( typeof( InputField ) )]
    public class InputFieldPlus : MonoBehaviour {
        InputField inputField;
        Graphic placeholder;
        bool focused;

        private void Start() {
            inputField = GetComponent<InputField>();
            placeholder = inputField.placeholder;
        }

        private void Update() {
            if ( inputField != null && placeholder != null ) {
                if ( !focused && inputField.isFocused ) {
                    focused = true;
                    // Multiplying by a zero-alpha color hides the placeholder. When focus is lost,
                    // alpha is restored by adding 1, which gives full opacity whatever the alpha
                    // was before.
                    placeholder.color = placeholder.color * new Color( 1f, 1f, 1f, 0f );
                    if ( string.IsNullOrEmpty( inputField.text ) ) inputField.text = " ";
                } else if ( focused && !inputField.isFocused ) {
                    focused = false;
                    placeholder.color = placeholder.color + new Color( 0f, 0f, 0f, 1f );
                    // A lone space is cleared when focus is lost, whether it came from the focus
                    // step above or the user typed it.
                    if ( inputField.text == " " ) inputField.text = "";
                }
            }
        }

    }
}
