/*
 * Edit form for one character. SelectCharacterItem shows the panel, stores the CharacterItem, and
 * RefreshFromCharacter copies every CharacterData field into the input fields and sliders and sets
 * the portrait. Each Update method writes one edited value back into the selected item's
 * CharacterData, and UpdateName also refreshes the item's label. OnCharacterReset tells listeners
 * whether the portrait shown is the character's own image or the default texture. Export attaches
 * the item's picture to its data and starts a PDF export behind the loading screen.
 */
using PELVOTIX.Serialization;
using PELVOTIX.Utilities;
using PELVOTIX.Utilities.Export;
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Navigation
{
    public class CharacterEditor : MonoBehaviour
    {
        /// <summary>
        /// Set by SelectCharacterItem and used as the target of every Update method;
        /// RefreshFromCharacter returns early while it is null.
        /// </summary>
        [SerializeField] CharacterItem selectedCharacterItem;
        #region INPUT FIELDS
        [Header("Identité :")]
        [SerializeField] InputField nameField;
        [SerializeField] InputField sexeField;
        [SerializeField] InputField ageField;
        [SerializeField] InputField originField;
        [SerializeField] InputField physicField;

        [Header("Attributs :")]
        [SerializeField] Slider meaniness;
        [SerializeField] Slider intelligence;
        [SerializeField] Slider bravitude;
        [SerializeField] Slider selfishness;

        [Header("Intérêts :")]
        [SerializeField] InputField likeField;
        [SerializeField] InputField dislikeField;
        [SerializeField] InputField passionField;

        [Header("Histoire :")]
        [SerializeField] InputField pastField;
        [SerializeField] InputField futureField;

        [Header("Personalité :")]
        [SerializeField] InputField strengthField;
        [SerializeField] InputField weaknessField;

        [Header("Relation :")]
        [SerializeField] InputField relationField;

        [SerializeField] Image CharacterProfile;
        /// <summary>
        /// Fallback portrait supplied through setDefaultTexture; shown when the selected item has
        /// no picture of its own.
        /// </summary>
        Texture2D DefaultTexture;
        #endregion

        [SerializeField] CanvasGroup canvasGroup;
        /// <summary>
        /// Tracks the canvas group state set by Activate and Desactivate.
        /// </summary>
        public bool isDisplayed; 

        /// <summary>
        /// Invoked with true when the selected item has its own picture and with false when the
        /// default texture is shown.
        /// </summary>
        public delegate void CharacterResetEvent(bool On);
        public CharacterResetEvent OnCharacterReset; 

        private void OnEnable()
        {
        }

        private void Start()
        {
            // The panel starts visible.
            Activate(); 
        }

        public void Activate ()
        {
            // Alpha, interactability and raycast blocking are switched together so that a hidden
            // panel cannot intercept clicks.
            canvasGroup.alpha = 1;
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;
            isDisplayed = true;
        }

        public void Desactivate ()
        {
            canvasGroup.alpha = 0;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
            isDisplayed = false;
        }

        public void SelectCharacterItem(CharacterItem item)
        {
            // Activate runs first so the panel shows even when the refresh below returns early.
            Activate(); 
            selectedCharacterItem = item;
            RefreshFromCharacter();
        }

        /// <summary>
        /// Ensures all the data is copy paste in the items.
        /// </summary>
        void RefreshFromCharacter()
        {
            // Two guards follow: a missing item or an item without data leaves every field
            // unchanged and logs which case occurred.
            if (selectedCharacterItem == null)
            {
                Debug.Log("item null"); 
                return; 
            }

            if (selectedCharacterItem.character == null)
            {
                Debug.Log("data null"); 
                return; 
            }

            // The origin field shows the data's history value. The sliders receive the stored
            // ints, and Slider.value clamps them to each slider's range.
            nameField.text = selectedCharacterItem.character.name;
            sexeField.text = selectedCharacterItem.character.gender;
            ageField.text = selectedCharacterItem.character.age;
            originField.text = selectedCharacterItem.character.history;
            physicField.text = selectedCharacterItem.character.charPhysique;
            meaniness.value = selectedCharacterItem.character.meaniness;
            intelligence.value = selectedCharacterItem.character.intelligence;
            bravitude.value = selectedCharacterItem.character.bravitude;
            selfishness.value = selectedCharacterItem.character.selfishness;
            likeField.text = selectedCharacterItem.character.like;
            dislikeField.text = selectedCharacterItem.character.dislike;
            passionField.text = selectedCharacterItem.character.passion;
            pastField.text = selectedCharacterItem.character.past;
            futureField.text = selectedCharacterItem.character.future;
            strengthField.text = selectedCharacterItem.character.strength;
            weaknessField.text = selectedCharacterItem.character.weakPoint;
            relationField.text = selectedCharacterItem.character.relation;
            // characterHasPic chooses between the item's picture and the default. The event fires
            // only after the portrait has been replaced.
            if (selectedCharacterItem.characterHasPic)
            {
                Texture2D tmp = selectedCharacterItem.CharacterPic;
                // Apply pushes any pending pixel changes to the GPU before the picture is shown.
                tmp.Apply();
                changeCharacterProfile(tmp);
                OnCharacterReset?.Invoke(true);
            }
            else
            {
                changeCharacterProfile(DefaultTexture);
                OnCharacterReset?.Invoke(false);
            }
        }

        public void UpdateProfilePic()
        {
            // Takes the texture behind the portrait's current sprite and hands it to the item,
            // which keeps it, resizes its icon and saves it.
            Texture2D newPic = CharacterProfile.sprite.texture;
            selectedCharacterItem.ChangeProfilePic(newPic);
        }

        public void UpdateName(string newName)
        {
            // Only the name is also written to the item's label, so the list entry updates at
            // once; the other Update methods change only the data.
            selectedCharacterItem.character.name = newName;
            selectedCharacterItem.characterName.text = newName; 
        }

        public void UpdateAge(string newAge)
        {
            selectedCharacterItem.character.age = newAge;
        }

        public void UpdateGender(string newGender)
        {
            selectedCharacterItem.character.gender = newGender;
        }

        public void UpdateOrigin(string origin)
        {
            selectedCharacterItem.character.history = origin;
        }

        public void UpdatePhysic(string newPhysic)
        {
            selectedCharacterItem.character.charPhysique = newPhysic;
        }

        public void UpdateMeaniness(float newMeaniness)
        {
            // The float slider value is cast to int, which truncates toward zero: 3.7 is stored as
            // 3. The other attribute sliders below behave the same way.
            selectedCharacterItem.character.meaniness = (int)newMeaniness;
        }
        public void UpdateIntelligence(float intelligence)
        {
            selectedCharacterItem.character.intelligence = (int)intelligence;
        }

        public void UpdateBravitude(float newBravitude)
        {
            selectedCharacterItem.character.bravitude = (int)newBravitude;
        }

        public void UpdateSelfishness(float newSelfishness)
        {
            selectedCharacterItem.character.selfishness = (int)newSelfishness;
        }

        public void Updatepast(string newPast)
        {
            selectedCharacterItem.character.past = newPast;
        }

        public void UpdateFuture(string newEvolution)
        {
            selectedCharacterItem.character.future = newEvolution;
        }

        public void UpdateLike(string newLike)
        {
            selectedCharacterItem.character.like = newLike;
        }

        public void UpdateDislike(string newDislike)
        {
            selectedCharacterItem.character.dislike = newDislike;
        }

        public void UpdatePassion(string newPassion)
        {
            selectedCharacterItem.character.passion = newPassion;
        }

        public void UpdateStrength(string newStrength)
        {
            selectedCharacterItem.character.strength = newStrength;
        }

        public void UpdateWeakpoint(string newWeakpoint)
        {
            selectedCharacterItem.character.weakPoint = newWeakpoint;
        }

        public void UpdateRelation(string newRelation)
        {
            selectedCharacterItem.character.relation = newRelation;
        }

        public void setDefaultTexture(Texture2D tex)
        {
            DefaultTexture = tex;
        }

        public void changeCharacterProfile(Texture2D texture)
        {
            //Rescale
            CharacterProfile.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
            CharacterProfile.sprite.texture.Apply();
            Vector2 resize = Vector2.zero;
            // The width is fixed at 350 and the height keeps the aspect ratio: a 700×1400 texture
            // gives a 350×700 portrait.
            resize.x = 350;
            resize.y = resize.x * texture.height / (float)texture.width;
            CharacterProfile.rectTransform.sizeDelta = resize;
        }

        /// <summary>
        /// Exports the character as a PDF.
        /// </summary>
        public void Export()
        {
            // Does nothing when no item is selected.
            if (selectedCharacterItem != null)
            {
                // The current picture is copied onto the data first so the PDF carries it. The
                // export itself runs as the callback given with the loading status.
                CharacterData tmp = selectedCharacterItem.character;
                tmp.SetPicture(selectedCharacterItem.CharacterPic);
                LoadingManager.Instance.SetLoadingStatus(true, () => { ExportManager.Instance.ExportCharacterAsPDF(tmp); });
            }
        }
    }
}
