/*
 * Opens the French or English resource page according to the current language; for other languages
 * it opens nothing.
 */
using UnityEngine;
namespace PELVOTIX
{
    public class PedagoLink : MonoBehaviour
    {
        /// <summary>
        /// Serialized fields, so values set in the Inspector replace these defaults.
        /// </summary>
        [SerializeField ]string linkFR = "https://pedago-library.example/bibliotheque-pedagogique.html";
        [SerializeField ]string linkEN = "https://pedago-library.example/EN/educational_resources.html";


        public void CallLink()
        {
            if (GameManager.Instance.currentLanguage == GameManager.Language.FRENCH)
            {
                Application.OpenURL(linkFR);
            }
            else if (GameManager.Instance.currentLanguage == GameManager.Language.ENGLISH)
            {
                Application.OpenURL(linkEN);

            }
        }
    }
}
