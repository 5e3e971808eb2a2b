/*
 * Makes a button dismiss the current modal, and uses the Button on the same object when none is
 * assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using PELVOTIX.Utilities;

namespace PELVOTIX.Navigation
{
    public class ModalExitButton : MonoBehaviour
    {
        [SerializeField]
        Button exitButton;
        // Start is called before the first frame update
        void Start()
        {
            if(exitButton == null)
            {
                exitButton = gameObject.GetComponent<Button>();
            }
            exitButton.onClick.AddListener(ModalManager.DissMissModal);
        }

        private void OnDestroy() {
            // Removes every listener on the button, not only the dismiss listener added in Start.
            exitButton.onClick.RemoveAllListeners();
        }
        
    }
}
