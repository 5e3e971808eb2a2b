/*
 * An editor row for one speech bubble: an input field for the text, a dropdown for the speaker and
 * a numbered label, all writing into a bound BubbleScript. Dropdown entry 0 is the narrator and
 * entry n is characters[n - 1]. That list is rebuilt from the active project's character ids on
 * Awake, whenever a character event fires, and before each Hydrate. The narrator is stored as new
 * System.Guid(), and RetrieveCharacterIndexFromGuid maps a stored id back to a dropdown entry.
 */
using System.Collections.Generic;
using PELVOTIX.Navigation;
using PELVOTIX.Serialization;
using PELVOTIX.Serialization.Script;
using UnityEngine;
using UnityEngine.UI;


namespace PELVOTIX.Scripting
{
    public class ScriptingBubble : MonoBehaviour
    {
        [SerializeField]
        private Text label;
        [SerializeField]
        private InputField text;
        [SerializeField]
        private Dropdown dropdown;
        private BubbleScript bubbleData;

        private System.Action<ScriptingBubble> OnDelete;

        private List<CharacterData> characters;

        void Awake()
        {
            // These handlers stay subscribed for the object's whole lifetime, including while it
            // sits in the pool; OnDestroy removes both.
            AvailableCharacterDisplay.OnCharacterListChanged += InitDropDown;
            CharacterManager.OnCharactersAvailableUpdated += InitDropDown;



            InitDropDown();
        }
        private void OnDestroy()
        {
            AvailableCharacterDisplay.OnCharacterListChanged -= InitDropDown;
            CharacterManager.OnCharactersAvailableUpdated -= InitDropDown;
        }

        public void InitDropDown()
        {
            // Refresh the list of possible characters for the bubble
            if (ProjectManager.Instance != null && ProjectManager.Instance.activeComicProject != null && CharacterManager.Instance != null)
            {
                characters = new List<CharacterData>();
                List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();

                // Let's add the default character : the narrator, who has always Index 0
                options.Add(new Dropdown.OptionData(GameManager.Instance.GetTextForKey("CP_narrator")));

                for (int i = 0; i < ProjectManager.Instance.activeComicProject.charactersId.Count; i++)
                {
                    // A character id that cannot be found is skipped, keeping characters and
                    // options aligned. A character with no name is listed as "Inconnu".
                    CharacterData character = CharacterManager.Instance.FindCharacterFromId(ProjectManager.Instance.activeComicProject.charactersId[i]);
                    if (character == null)
                        continue;
                    characters.Add(character);
                    options.Add(new Dropdown.OptionData(character.name == null ? "Inconnu" : character.name));
                }

                dropdown.ClearOptions();
                dropdown.AddOptions(options);
            }

            // Put back the dropdown closed
            dropdown.Hide();
        }

        public void OnUpdateText(string text)
        {
            bubbleData.text = text;
        }

        public void OnUpdateCharacter(int charId)
        {
            bubbleData.idCharacter = RetrieveGuidFromId(charId);
        }

        /// <summary>
        /// Turns a dropdown index into a character id: with characters [A, B], index 2 gives B's id
        /// and index 0 gives the narrator's id.
        /// </summary>
        private System.Guid RetrieveGuidFromId(int charId)
        {
            if (charId == 0)
                return new System.Guid();

            return characters[charId - 1].id;
        }

        public void OnUpdateId(int id)
        {
            label.text = GameManager.Instance.GetTextForKey("CP_bubble") + " " + id.ToString() + " :";
            bubbleData.number = id;
        }
        public void Delete()
        {
            OnDelete.Invoke(this);
        }
        /// <summary>
        /// Creates a BubbleScript only when none is bound, and leaves the input field and dropdown
        /// as they are.
        /// </summary>
        public void Hydrate(int id, string text, int charId)
        {
            InitDropDown();
            if (bubbleData == null)
            {
                bubbleData = new BubbleScript();
            }
            OnUpdateId(id);
            bubbleData.idCharacter = RetrieveGuidFromId(charId);
            bubbleData.text = text;
        }

        public void SetDeleteCallback(System.Action<ScriptingBubble> callback)
        {
            OnDelete = callback;
        }

        public void Hydrate(BubbleScript b)
        {
            // The character list is refreshed first so the index computed below matches the
            // current options.
            InitDropDown();
            bubbleData = b;
            bubbleData.idCharacter = b.idCharacter;
            OnUpdateId(b.number);
            text.text = b.text;
            // Both fields are set after bubbleData is bound, so if the input field or dropdown
            // forward their changes to OnUpdateText or OnUpdateCharacter, those writes land in
            // this bubble.
            dropdown.value = RetrieveCharacterIndexFromGuid(b.idCharacter);
        }

        /// <summary>
        /// Returns 0 (the narrator) when the id is not among the project's character ids or its
        /// character could not be loaded. Otherwise it returns the character's list position plus
        /// one, which matches the dropdown options.
        /// </summary>
        private int RetrieveCharacterIndexFromGuid(System.Guid idCharacter)
        {
            if (ProjectManager.Instance.activeComicProject.charactersId.Contains(idCharacter))
            {
                for (int i = 0; i < characters.Count; i++)
                {
                    if (characters[i].id == idCharacter)
                        return i+1;
                }
            }
            return 0;
        }

        public BubbleScript Retrieve()
        {
            return bubbleData;
        }
    }
}
