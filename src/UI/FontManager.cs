/*
 * Scene-wide font lookup that returns the light, bold or regular font set in the inspector. It
 * uses the same first-wins singleton as ColorManager.
 */
using UnityEngine;
using TMPro;

namespace PELVOTIX.UI {
    public class FontManager : MonoBehaviour {

        private static FontManager instance;
        public static FontManager Instance { get { return instance; } }
        public enum FontType {
            REGULAR,
            LIGHT,
            BOLD
        }

        [SerializeField]
        Font lightFont, boldFont, regularFont;

        private void Awake() {
            if ( Instance != null ) DestroyImmediate( gameObject );
            else instance = this;
        }

        public Font GetFont(FontType type) {
            switch ( type ) {
                case FontType.LIGHT: return lightFont;
                case FontType.BOLD: return boldFont;
                // REGULAR and any out-of-range value both return regularFont.
                default: return regularFont;
            }
        }

    }

}
