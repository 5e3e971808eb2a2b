/*
 * Opens the archive's public website in the system's default browser.
 */
using UnityEngine;

namespace PELVOTIX.Gallica
{
    public class GallicaLink : MonoBehaviour
    {
        public void GoToGallica()
        {
            Application.OpenURL("https://gallica.bnf.fr");
        }
    }
}
