/*
 * One entry in a character import list. It shows the character's name and the stored portrait, if
 * any, highlights while hovered, and on click passes the character to its CharacterCreationPanel.
 * SetCharacter and SetSelectionPanel must both be called before a click, since the click reads
 * both.
 */
using PELVOTIX.Serialization;
using PELVOTIX.Utilities;
using PELVOTIX.Utilities.Export;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace PELVOTIX.Navigation
{
    public class ImportCharacterItem : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        Image icon;
        [SerializeField]
        public Text characterName;
        CharacterData character;

        [SerializeField]
        CanvasGroup highLight;

        CharacterCreationPanel SelectionPanel;

        public void SetCharacter(CharacterData newCharacter)
        {
            character = newCharacter;
            characterName.text = character.name;

            Texture2D pic = CharacterManager.Instance.GetProfilePic(newCharacter.id);
            // With no portrait on disk, the icon keeps the sprite it already has.
            if (pic != null)
            {
                pic.Apply();

                icon.sprite = Sprite.Create(pic, new Rect(0, 0, pic.width, pic.height), new Vector2(0, 0));
            }
            
        }
        // Start is called before the first frame update
        void Start()
        {
            highLight.alpha = 0;
        }

        public void SetSelectionPanel(CharacterCreationPanel newPanel)
        {
            SelectionPanel = newPanel;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Only characters still present in the manager's current map are passed on; a click on
            // any other entry does nothing.
            if (CharacterManager.Instance.GetAvailableCharacters().ContainsKey(character.id))
            {
                SelectionPanel.SelectExistingCharacter(character);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            this.highLight.alpha = 1;
        }
        public void OnPointerExit(PointerEventData eventData)
        {
            this.highLight.alpha = 0;
        }
    }
}
