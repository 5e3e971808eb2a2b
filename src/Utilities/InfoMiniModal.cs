/*
 * Shows or hides a small info panel by changing only its alpha.
 */
using UnityEngine;

namespace PELVOTIX.Utilities
{
   public class InfoMiniModal : MonoBehaviour
   {
      [SerializeField] CanvasGroup miniModal;

      private void Display()
      {
         //Afficher l'info modal
         miniModal.alpha = 1;
      }
      private void Hide()
      {
         miniModal.alpha = 0;
      }
   }
}
