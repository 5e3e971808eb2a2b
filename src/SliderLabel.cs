using UnityEngine;
using UnityEngine.UI;
    /// <summary>
    /// Displays the value followed by label, for example 50 with "%" shows "50%".
    /// </summary>
    public class SliderLabel : MonoBehaviour {

        [SerializeField] private string label = "%";

     Text t;
        void Awake() {
            t = GetComponent<Text>();
        }

        // método que se manda llamar cuando cambia el valor del slider
        // esta wrapper methods te mostrarán cuando existian en el componente slider los OnValueChanged(float p) && OnValueChanged(int i)
        public void OnValueChanged(float f) {
            // Nothing is shown when the object has no Text component.
            if (t != null) {
                t.text = f + label;
            }
        }
        public void OnValueChanged(int i) {
            if (t != null) {
                t.text = i + label;
            }
        }
}
