/*
 * Shows a project export code in a text field, copies it to the system clipboard on request and
 * closes the modal on the Abort input or through close. The Abort subscription is made in Init and
 * removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

using static PELVOTIX.Utilities.ModalManager;
using static PELVOTIX.InputManager;

namespace PELVOTIX.Utilities
{
    public class ExportProjectModal : MonoBehaviour
    {
        [SerializeField] InputField code;
        
        public void Init(string code)
        {
            this.code.text = code;
            Subscribe( () => {
                DissMissModal();
            },InputAction.Abort);
        }

        public void copyCode()
        {
            // Copies the field's current text, so any edit made in the field is copied too.
            GUIUtility.systemCopyBuffer = code.text;
        }

        public void close()
        {
            DissMissModal();
        }
        
        public void OnDestroy()
        {
            UnSubscribe(InputAction.Abort);
            UnSubscribe(InputAction.Confirm);
        }
    }
}
