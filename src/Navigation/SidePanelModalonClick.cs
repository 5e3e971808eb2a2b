/*
 * Shows a modal prefab on click. The prefab is instantiated once on the first click, and that same
 * instance is passed to ModalManager on every later click.
 */
using UnityEngine;
using PELVOTIX.Utilities;

namespace PELVOTIX.Navigation
{
    public class SidePanelModalOnClick : MonoBehaviour
    {

        [SerializeField]
        GameObject modalToDisplay;
        GameObject content;
        public void OnClick()
        {
            if(content == null)
            {
                content = GameObject.Instantiate(modalToDisplay);
            }
            ModalManager.ShowModal(content);
        }
    }
}
