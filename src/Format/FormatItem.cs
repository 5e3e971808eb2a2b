/*
 * Clicking instantiates a fresh copy of the assigned modal prefab and passes it to
 * ModalManager.ShowModal to display.
 */
using PELVOTIX.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Format
{
    public class FormatItem : MonoBehaviour
    {
        [SerializeField] private GameObject ModalToDisplay;
        
        public void OnClick()
        {
            ModalManager.ShowModal(Instantiate(ModalToDisplay));
        }
        
    }
}
