/*
 * Lets the user type a project code and download it through ApiServices, and shows an error
 * message when one is given. Init shows the error text only for a non-empty message and registers
 * Abort to close the modal; OnDestroy removes that subscription.
 */
using UnityEngine;
using UnityEngine.UI;

using static PELVOTIX.Utilities.ModalManager;
using static PELVOTIX.InputManager;

namespace PELVOTIX.Utilities
{
    public class ImportProjectModal : MonoBehaviour
    {
        [SerializeField] InputField code;
        [SerializeField] Button download;
        [SerializeField] Text ErrorMessage;
        
        public void Init(string errorMessage="")
        {
            // An empty message hides the error text entirely.
            if(errorMessage!="")
            {
                ErrorMessage.gameObject.SetActive(true);
                ErrorMessage.text = errorMessage;
            }
            else
            {
                ErrorMessage.gameObject.SetActive(false);
            }
            ErrorMessage.text = errorMessage;
            Subscribe( () => {
                DissMissModal();
            },InputAction.Abort);
        }

        public void downloadProject()
        {
            // Sends the field's text as it is, with no check or trimming.
            ApiServices.Instance.DownloadProject(code.text);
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
