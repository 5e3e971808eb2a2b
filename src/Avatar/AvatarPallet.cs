/*
 * Base for a scrollable pallet of option buttons. A subclass must call fillListButton to gather
 * every TypeBouton below this object, inactive ones included, before UnSelectAll can walk the
 * list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
namespace PELVOTIX.Avatar
{
    public abstract class AvatarPallet<TypeBouton>: MonoBehaviour where TypeBouton : AvatarOptionBouton
    {

        protected List<TypeBouton> listButton;

        [SerializeField]
        public ScrollRect crollRect;


        public void UnSelectAll()
        {
            foreach (TypeBouton bouton in listButton)
            {
                bouton.SetSelected(false);
            }
        }

        protected void fillListButton()
        {
            listButton = new List<TypeBouton>(gameObject.GetComponentsInChildren<TypeBouton>(true));
        }

        public void ResetScollContantPosition()
        {
            // Zero scrolls the content back to its left edge.
            crollRect.horizontalNormalizedPosition = 0;
        }
    }
}
