/*
 * Opens the default mail client with a mailto link built from the address set in the inspector.
 */
using UnityEngine;

namespace PELVOTIX.Utilities
{
    public class MailTo : MonoBehaviour
    {
        [SerializeField] string mail;
        public void OnClick()
        {
            Application.OpenURL("mailto:"+mail);
        }
    }
}
