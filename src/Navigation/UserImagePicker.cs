/*
 * Image slot where the user picks a picture through FileImportManager. OnClick starts an import
 * only if none is pending, tracked by isInSelection, and passes SetUserImage as the callback. The
 * callback shows the texture with its short side set to ImageDimmension and clears the flag even
 * for a null texture, which allows another import.
 */
using UnityEngine;
using UnityEngine.UI;
using PELVOTIX.Avatar;
using PELVOTIX;
using UnityEngine.EventSystems;
using PELVOTIX.Navigation;

namespace PELVOTIX.Navigation
{
    public class UserImagePicker : MonoBehaviour,
                                   IPointerClickHandler
    {
        private bool isInSelection = false;
        [SerializeField] private Image imageSlot;
        [SerializeField] private Sprite defaultImage;

        [SerializeField] private int ImageDimmension;
        void Start()
        {
            imageSlot.sprite = defaultImage;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
        }

        public void Deselect()
        {
            isInSelection = false;
        }
        
        public void SetUserImage(Texture2D tex)
        {
            if (tex != null)
            {
                // With ImageDimmension 200, a 400x200 texture (ratio 2) gets 400x200 and a 200x400
                // texture (ratio 0.5) gets 200x400.
                float ratio = tex.width / (float) tex.height;
                if (ratio > 1)
                {
                    imageSlot.rectTransform.sizeDelta = new Vector2(ImageDimmension *ratio, ImageDimmension);

                }
                else
                {
                    imageSlot.rectTransform.sizeDelta = new Vector2(ImageDimmension, ImageDimmension/ratio);
                }
                Sprite texSprite = Sprite.Create(tex, new Rect(Vector2.zero, new Vector2(tex.width, tex.height)), Vector2.zero);
                imageSlot.sprite = texSprite;
                
            }
            // Runs whether or not a texture arrived; otherwise OnClick would never start another
            // import.
            isInSelection = false;
            
        }

        public void OnClick()
        {
            if(!isInSelection) 
            {
                isInSelection = true;
                FileImportManager.instance.ImportImage(SetUserImage, false);

            }
        }
    }
}
