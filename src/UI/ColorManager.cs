/*
 * Scene-wide palette that serves inspector-set colors by ColorType. The first instance to wake
 * becomes Instance, and any later duplicate destroys its own game object.
 */
using UnityEngine;

namespace PELVOTIX.UI {
    public class ColorManager : MonoBehaviour {

        private static ColorManager instance;
        public static ColorManager Instance { get { return instance; } }

        public enum ColorType { MAIN, ALTERNATIVE, GREY, SHADOW, TRANSPARENT, GREEN, WHITE }

        [SerializeField]
        Color main, alternative, grey, shadow, transparent, green;

        private void Awake() {
            // Instance stays null until this Awake runs, so callers in other Awake calls may see
            // null.
            if ( Instance != null ) DestroyImmediate( gameObject );
            else instance = this;
        }

        public Color GetColor(ColorType color){
            switch (color){
                case ColorType.ALTERNATIVE: return alternative;
                case ColorType.GREY: return grey;
                case ColorType.SHADOW: return shadow;
                case ColorType.MAIN: return main;
                case ColorType.TRANSPARENT: return transparent;
                case ColorType.GREEN: return green;
                // WHITE has no inspector field and always returns Color.white; an out-of-range
                // value falls back to main.
                case ColorType.WHITE: return Color.white;
                default: return main;
            }
        }

    }

}
