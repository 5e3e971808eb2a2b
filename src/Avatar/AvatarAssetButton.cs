/*
 * Thumbnail button for one anatomy asset. SetParameter gives it a body part, a sprite and an asset
 * id, and a click marks it selected and asks the AvatarEditor to switch that body part to the
 * stored id. Init must run before SetParameter, because it makes sure an Image exists.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Avatar
{
    public class AvatarAssetButton : AvatarOptionBouton
    {
        [SerializeField] Image image;
        /// <summary>
        /// Holds the asset id from the data list, not the button's position.
        /// </summary>
        private int index;
        private AvatarManager.BodyPart bodyPart;

        public int getIndex()
        {
            return index;
        }

        public void Init()
        {
            base.Init();
            // An Image set in the Inspector wins; otherwise one on the same object is used, and
            // one is added as a last resort.
            if (image == null)
            {
                image = GetComponent<Image>();
                if(image == null)
                {
                    image = gameObject.AddComponent(typeof(Image)) as Image;
                }
            }
            image.preserveAspect = true;
            image.useSpriteMesh = true;
        }

        public void SetParameter(AvatarManager.BodyPart newBodyPart, Sprite newSprite, int indexRef)
        {
            this.bodyPart = newBodyPart;
            this.index = indexRef;
            this.image.sprite = newSprite;
        }

        public void UserClick(AvatarEditor avatarEditor)
        {
            base.SetSelected(true);
            avatarEditor.changeAnatomy(this.bodyPart, this.index);
        }
    }
}
