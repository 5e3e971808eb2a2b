/*
 * Marks one avatar option as selected by turning its outline image on or off. Init must run before
 * the click methods, because it finds the Button or adds one and stores it for later listener
 * calls.
 */
using UnityEngine;
using UnityEngine.UI.ProceduralImage;
using UnityEngine.UI;
using UnityEngine.Events;
namespace PELVOTIX.Avatar
{
    public class AvatarOptionBouton : MonoBehaviour
    {
 

        [SerializeField]
        private ProceduralImage outlineBouton;

        private Button button;
        public void SetOutlineBouton(ProceduralImage outline)  {
            outlineBouton = outline;
        }
        public void Init()
        {
            if  (outlineBouton == null) {
                Debug.LogError("There is not outline for the button");
            }
            outlineBouton.enabled = false;
            button = GetComponent<Button>();
            if (button == null) {
                // Adds a Button when the object has none, so click listeners always have a target.
                button = gameObject.AddComponent(typeof(Button)) as Button;
            }
        }
        public void SetSelected(bool isSeleted)
        {
            outlineBouton.enabled = isSeleted;
        }
        public void AddEventOnclick(UnityAction unityAction) {
            button.onClick.AddListener(unityAction);
        }
        public void RemoveAllEventOnclick() {
            button.onClick.RemoveAllListeners();
        }
    }
}
