/*
 * Asks for confirmation before quitting. A localised alert offers exit, which calls
 * Application.Quit, and cancel, which does nothing; both button captions are upper-cased.
 */
using UnityEngine;
using PELVOTIX.Utilities;

namespace PELVOTIX.Navigation
{
    public class QuitButton : MonoBehaviour
    {
        public void OnClick()
        {
            ModalManager.Alert(() =>
            {
                ExitApp();
            }, () =>
            {
                return;
            }, GameManager.Instance.GetTextForKey("GE_quit_title"),
            GameManager.Instance.GetTextForKey("GE_quit_desc"),
            GameManager.Instance.GetTextForKey("GE_exit").ToUpper(),
            GameManager.Instance.GetTextForKey("GE_cancel").ToUpper());
        }

        /// <summary>
        /// Application.Quit has no effect inside the Unity editor.
        /// </summary>
        public void ExitApp()
        {
            Application.Quit();
        }
    }
}
