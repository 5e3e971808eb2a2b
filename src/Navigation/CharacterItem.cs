/*
 * One entry in the character list. SetCharacter fills the label and icon from the picture
 * CharacterManager stores for the character id, and falls back to AvailableCharacterEditor's
 * default texture when there is none. ChangeProfilePic replaces the picture, resizes the icon and
 * saves the picture back through CharacterManager. A click hands the item to
 * AvailableCharacterEditor only while its character is still available, and Select and Unselect
 * switch the highlight. The item destroys its CharacterPic texture when it is destroyed.
 */
using PELVOTIX.Serialization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace PELVOTIX.Navigation
{
    public class CharacterItem : MonoBehaviour , IPointerClickHandler
    {
        [SerializeField] Image icon;
        /// <summary>
        /// Holds the stored picture or the one last given to ChangeProfilePic, and is destroyed
        /// together with the item.
        /// </summary>
        public Texture2D CharacterPic; 
        [SerializeField] public Text characterName;
        [SerializeField] GameObject Highlight; 
        public CharacterData character;
        public bool isSelected;
        /// <summary>
        /// Read by CharacterEditor to choose between this picture and the default texture.
        /// </summary>
        public bool characterHasPic; 

        public void SetCharacter(CharacterData newCharacter)
        {
            character= newCharacter;
            characterName.text=character.name;
            Texture2D tmpTexture=CharacterManager.Instance.GetProfilePic(newCharacter.id);

            if (tmpTexture != null)
            {
                tmpTexture.Apply();
                Vector2 proportionateSize = Vector2.zero;
                // The shorter side is fixed at 130 and the longer side keeps the ratio: 200×400
                // gives 130×260, 400×200 gives 260×130, and a square gives 130×130.
                if (tmpTexture.width <= tmpTexture.height)
                {
                    proportionateSize.x = 130;
                    proportionateSize.y = (float)tmpTexture.height / tmpTexture.width * proportionateSize.x;

                }
                else
                {
                    proportionateSize.y = 130;
                    proportionateSize.x = (float)tmpTexture.width / tmpTexture.height * proportionateSize.y;
                }
                icon.sprite = Sprite.Create(tmpTexture, new Rect(0, 0, tmpTexture.width, tmpTexture.height), Vector2.zero);
                icon.rectTransform.sizeDelta = proportionateSize;
                CharacterPic = tmpTexture;
                characterHasPic = true;
            }
            else
            {
                Vector2 proportionateSize = Vector2.zero;
                // The shared default texture is used for the icon but is not assigned to
                // CharacterPic.
                AvailableCharacterEditor.Instance.DefaultTexture.Apply();
                if (AvailableCharacterEditor.Instance.DefaultTexture.width <= AvailableCharacterEditor.Instance.DefaultTexture.height)
                {
                    proportionateSize.x = 130;
                    proportionateSize.y = (float)AvailableCharacterEditor.Instance.DefaultTexture.height / AvailableCharacterEditor.Instance.DefaultTexture.width * proportionateSize.x;

                }
                else
                {
                    proportionateSize.y = 130;
                    proportionateSize.x = (float)AvailableCharacterEditor.Instance.DefaultTexture.width / AvailableCharacterEditor.Instance.DefaultTexture.height * proportionateSize.y;
                }
                icon.sprite = Sprite.Create(AvailableCharacterEditor.Instance.DefaultTexture, new Rect(0, 0, AvailableCharacterEditor.Instance.DefaultTexture.width, AvailableCharacterEditor.Instance.DefaultTexture.height), Vector2.zero);
                icon.rectTransform.sizeDelta = proportionateSize;
                characterHasPic = false;
            }
        }

        public void ChangeProfilePic(Texture2D newpic)
        {
            CharacterPic = newpic;
            // Apply uploads the pixels before the sprite is built from the texture.
            CharacterPic.Apply();
            characterHasPic = true;

            Vector2 proportionateSize = Vector2.zero;
            if(newpic.width <= newpic.height)
            {
                proportionateSize.x = 130;
                proportionateSize.y = (float)newpic.height / newpic.width * proportionateSize.x ;

            }
            else
            {
                proportionateSize.y = 130;
                proportionateSize.x = (float)newpic.width / newpic.height * proportionateSize.y ;
            }

            icon.sprite = Sprite.Create(newpic, new Rect(0, 0, newpic.width, newpic.height), Vector2.zero);
            icon.rectTransform.sizeDelta = proportionateSize;

            // Saved under the character id, the same key SetCharacter reads through GetProfilePic.
            CharacterManager.Instance.SaveProfilePic(character.id, CharacterPic);
        }

        public void SendCharacter()
        {
            // Clicks on a character that is no longer in the available set are ignored.
            if (CharacterManager.Instance.GetAvailableCharacters().ContainsKey(character.id))
            {
                AvailableCharacterEditor.Instance.SelectCharacter(this);
            }
        }

        public void Select()
        {
            isSelected = true;
            // Highlight must carry a CanvasGroup; it is looked up again on every call.
            Highlight.GetComponent<CanvasGroup>().alpha = 1;
        }

        public void Unselect()
        {
            this.isSelected = false;
            Highlight.GetComponent<CanvasGroup>().alpha = 0;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            SendCharacter();
        }

        private void OnDestroy()
        {
            // Destroys the picture texture along with the item; the default texture is never
            // assigned to this field.
            Destroy(CharacterPic);
        }

    }
}
