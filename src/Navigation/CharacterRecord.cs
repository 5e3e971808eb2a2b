/*
 * Shows one character's sheet in a form made of text fields, four attribute sliders and a portrait
 * image, filled from a CharacterData. The shown item comes from the inspector (applied in Start)
 * or from SelectCharacterItem. In both paths the item's picture, or the default texture when the
 * item has none, is stored on the character before the form is refreshed. The form is only written
 * from the data; nothing in this class copies field values back into CharacterData. A CanvasGroup
 * toggles visibility, and Export hands the selected character to PDF export behind the loading
 * screen.
 */
using PELVOTIX.Serialization;
using PELVOTIX.Utilities;
using PELVOTIX.Utilities.Export;
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Navigation
{
    public class CharacterRecord : MonoBehaviour
    {
        [SerializeField]
        CharacterItemDisplay selectedCharacterItem;

        [Header("Identité :")]
        [SerializeField]
        InputField nameField;
        [SerializeField]
        InputField sexeField;
        [SerializeField]
        InputField ageField;
        [SerializeField]
        InputField originField;
        [SerializeField]
        InputField physicField;

        [Header("Attributs :")]
        [SerializeField]
        Slider meaniness;
        [SerializeField]
        Slider intelligence;
        [SerializeField]
        Slider bravitude;
        [SerializeField]
        Slider selfishness;

        [Header("Intérêts :")]
        [SerializeField]
        InputField likeField;
        [SerializeField]
        InputField dislikeField;
        [SerializeField]
        InputField passionField;

        [Header("Histoire :")]
        [SerializeField]
        InputField pastField;
        [SerializeField]
        InputField futureField;

        [Header("Personalité :")]
        [SerializeField]
        InputField strengthField;
        [SerializeField]
        InputField weaknessField;

        [Header("Relation :")]
        [SerializeField]
        InputField relationField;

        [SerializeField]
        Image CharacterProfile;

        /// <summary>
        /// Set through SetDefaultTexture, or fetched from AvailableCharacterEditor the first time
        /// ChangeCharacterProfile receives a null texture.
        /// </summary>
        Texture2D DefaultTexture;

        //-------------------------------- -   base   - ----------------------------------------------//


        void Start()
        {
            if (selectedCharacterItem!=null)
            {
                // The picture must be set before the refresh, because RefreshFromCharacter reads
                // it back through GetPicture to choose the portrait.
                selectedCharacterItem.character.SetPicture((selectedCharacterItem.characterHasPic) ? selectedCharacterItem.CharacterPic : DefaultTexture);
                RefreshFromCharacter(selectedCharacterItem.character);
            }
        }


        [SerializeField]
        CanvasGroup canvasGroup;

        /// <summary>
        /// Mirrors the CanvasGroup state set by Activate and Desactivate.
        /// </summary>
        public bool isDisplayed = false;

        /// <summary>
        /// Alpha, interactable and blocksRaycasts change together, so a hidden record neither shows
        /// nor catches clicks.
        /// </summary>
        public void Activate()
        {
            canvasGroup.alpha = 1;
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;

            isDisplayed = true;
        }
        public void Desactivate()
        {
            canvasGroup.alpha = 0;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;

            isDisplayed = false;
        }


        public void SelectCharacterItem(CharacterItemDisplay item)
        {
            selectedCharacterItem = item;
            item.character.SetPicture((item.characterHasPic) ? item.CharacterPic : DefaultTexture);
            RefreshFromCharacter(item.character);
        }

        public void RefreshFromCharacter(CharacterData character)
        {
            nameField.text = character.name;
            sexeField.text = character.gender;
            ageField.text = character.age;
            // The origin field is filled from history, and the physique field from charPhysique.
            originField.text = character.history;
            physicField.text = character.charPhysique;

            meaniness.value = character.meaniness;
            intelligence.value = character.intelligence;
            bravitude.value = character.bravitude;
            selfishness.value = character.selfishness;

            likeField.text = character.like;
            dislikeField.text = character.dislike;
            passionField.text = character.passion;

            pastField.text = character.past;
            futureField.text = character.future;

            strengthField.text = character.strength;
            weaknessField.text = character.weakPoint;

            relationField.text = character.relation;

            // A character without a picture shows the default texture.
            if(character.GetPicture() != null)
            {
                ChangeCharacterProfile(character.GetPicture());
            }
            else
            {
                ChangeCharacterProfile(DefaultTexture);
            }
        }

        public void SetDefaultTexture(Texture2D tex)
        {
            DefaultTexture = tex;
        }

        /// <summary>
        /// A null texture falls back to DefaultTexture, which is loaded from
        /// AvailableCharacterEditor on first need. The sprite pivot is the bottom-left corner.
        /// </summary>
        public void ChangeCharacterProfile(Texture2D texture)
        {
            if(texture==null)
            {
                if (DefaultTexture == null)
                {
                   DefaultTexture = AvailableCharacterEditor.Instance.DefaultTexture;
                }
                texture = DefaultTexture;
            }
            CharacterProfile.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
            // Texture2D.Apply uploads the pixel data to the GPU so the new sprite shows current
            // pixels.
            CharacterProfile.sprite.texture.Apply();
            
            //dynamically resize the picture to the texture
            Vector2 size = new();
                size.x = 350;
                // Width is fixed at 350 and height keeps the aspect ratio: a 700 by 1000 texture
                // gives 350 by 500.
                size.y = (size.x * texture.height) / texture.width;
                CharacterProfile.rectTransform.sizeDelta = size;
        }

        /// <summary>
        /// Unlike selection, export stores CharacterPic on the character with no fallback to the
        /// default texture. The export runs as the loading-screen callback, and nothing here hides
        /// the loading screen again.
        /// </summary>
        public void Export()
        {
            if (selectedCharacterItem != null)
            {
                CharacterData toExport = selectedCharacterItem.character;
                toExport.SetPicture(selectedCharacterItem.CharacterPic);
                LoadingManager.Instance.SetLoadingStatus(true, () => {
                    ExportManager.Instance.ExportCharacterAsPDF(toExport);
                       });
            }
        }
    }
}
