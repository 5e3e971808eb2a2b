/*
 * Shows the active project's characters as a pool of reusable icon items under a layout panel, and
 * passes the chosen icon to a CharacterRecord editor. Refresh rebuilds the character list from the
 * project's ids, keeping only ids the CharacterManager knows. It then grows the pool as needed and
 * hides surplus icons. OnEnable calls Refresh and then sends one icon's character to the editor.
 * SelectCharacter tracks the current icon in IsCharacterSelected and SelectedCharacterItemDisplay,
 * and OnDestroy unselects it. A static instance and a static OnCharacterListChanged event, raised
 * at the end of Refresh, let other code reach the display.
 */
using PELVOTIX.Serialization;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System.Linq;
using UnityEngine.Networking;

namespace PELVOTIX.Navigation
{
    public class AvailableCharacterDisplay : MonoBehaviour
    {
        /// <summary>
        /// Set by the first Awake to run; a later component finding it already set destroys itself.
        /// </summary>
        private static AvailableCharacterDisplay instance;

        public Texture2D DefaultTexture;

        [SerializeField]
        private CharacterItemDisplay CharacterItemDisplayPrefab;


        [SerializeField]
        private List<CharacterItemDisplay> characterPool;

        [SerializeField]
        private LayoutGroup characterPanel;

        [SerializeField]
        private CharacterRecord editor;

        /// <summary>
        /// Rebuilt by each Refresh from the active project; OnEnable reads its Count right after
        /// calling Refresh.
        /// </summary>
        private List<CharacterData> currentProjectCharacters;

        private bool IsCharacterSelected;
        private CharacterItemDisplay SelectedCharacterItemDisplay;

        private bool WasDisplayed;

        public static AvailableCharacterDisplay Instance { get { return instance; } }

        public delegate void CharacterListChanged();
        public static event CharacterListChanged OnCharacterListChanged;

        /// <summary>
        /// The pool starts empty here, so icons only ever come from AddCharacterIcon. The default
        /// image is loaded from Resources at Images/DefaultCharacter and handed to the editor in
        /// Start.
        /// </summary>
        void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }
            else
            {
                DestroyImmediate(this);
            }

            characterPool = new List<CharacterItemDisplay>();
            DefaultTexture = Resources.Load<Texture2D>(Path.Combine("Images", "DefaultCharacter"));
            DefaultTexture.Apply();
        }

        void Start()
        {
            // Start runs after every Awake, so DefaultTexture is already loaded when the editor
            // receives it.
            editor.SetDefaultTexture(DefaultTexture);
        }

        void OnDestroy()
        {
            // Only a flagged selection with a live icon is unselected; the flag is then cleared.
            if (IsCharacterSelected && SelectedCharacterItemDisplay != null)
            {
                SelectedCharacterItemDisplay.Unselect();
                IsCharacterSelected = false;
            }
        }

        void OnEnable()
        {
            // On every enable, the last visible pooled icon is sent, which is the first visible one
            // in the layout because icons are inserted as first sibling.
            Refresh();
            // The icon at index Count - 1 is the last active one. For example, with 3 characters
            // pool[2] sends its character and the editor is activated; with none the editor is
            // deactivated.
            if (currentProjectCharacters.Count > 0)
            {
                characterPool[currentProjectCharacters.Count - 1].SendCharacter();
                editor.Activate();
            }
            else
            {
                editor.Desactivate();
            }
        }

        /// <summary>
        /// Matches pool slots to characters by index: slot i shows character i, and slots past the
        /// character count are hidden. Nothing runs while characterPool is null.
        /// </summary>
        public void Refresh()
        {
            if (characterPool != null)
            {
                int characterPoolCount = characterPool.Count;
                int projectCharIdCount;
                currentProjectCharacters = new List<CharacterData>();

                // Ids unknown to the CharacterManager are logged and left out, so the list can be
                // shorter than the project's id list.
                foreach (var projectCharId in ProjectManager.Instance.activeComicProject.charactersId)
                {
                    if (CharacterManager.Instance.GetAvailableCharacters().ContainsKey(projectCharId))
                    {
                        currentProjectCharacters.Add(CharacterManager.Instance.FindCharacterFromId(projectCharId));
                    }
                    else
                    {
                        Debug.Log("char id invalid: " + projectCharId);
                    }
                }

                projectCharIdCount = currentProjectCharacters.Count;

                // Only grows the pool, never shrinks it. For example, with 2 icons and 5
                // characters, 3 icons are added; with 5 icons and 2 characters, none are.
                if (projectCharIdCount > characterPoolCount)
                {
                    for (int i = 0; i < projectCharIdCount - characterPoolCount; i++)
                    {
                        AddCharacterIcon();
                    }
                }

                // Re-read after growth so the loop below covers the newly added icons too.
                characterPoolCount = characterPool.Count;
                for (int i = 0; i < characterPoolCount; i++)
                {
                    if (i < projectCharIdCount)
                    {
                        if (CharacterManager.Instance.GetAvailableCharacters().ContainsKey(currentProjectCharacters[i].id))
                        {
                            characterPool[i].SetCharacter(currentProjectCharacters[i]);
                            characterPool[i].gameObject.SetActive(true);
                        }
                        else
                        {
                            Debug.Log("character in project refresh not in user");
                        }
                    }
                    else
                    {
                        // Extra icons are hidden rather than destroyed, so a later Refresh can
                        // reuse them.
                        characterPool[i].gameObject.SetActive(false);
                    }
                }

                // An empty project leaves no character to edit, so the editor is switched off.
                if (currentProjectCharacters.Count == 0)
                {
                    editor.Desactivate();
                }

                if (OnCharacterListChanged != null)
                    OnCharacterListChanged();
            }
        }

        /// <summary>
        /// New icons start inactive; Refresh activates them once a character is assigned.
        /// </summary>
        private CharacterItemDisplay AddCharacterIcon()
        {
            var iconGO = Instantiate(CharacterItemDisplayPrefab);
            iconGO.gameObject.SetActive(false);
            characterPool.Add(iconGO);
            // Passing false keeps the prefab's local layout values instead of preserving its world
            // position.
            iconGO.transform.SetParent(characterPanel.transform, false);
            // Each new icon goes to the top of the panel, so pool order runs opposite to on-screen
            // order.
            iconGO.transform.SetAsFirstSibling();

            return iconGO;
        }

        /// <summary>
        /// The first selection only sets the flag; later ones unselect the previous icon before the
        /// new one is marked, activated in the editor and handed to it.
        /// </summary>
        public void SelectCharacter(CharacterItemDisplay iconSelected)
        {
            if (!IsCharacterSelected)
            {
                IsCharacterSelected = true;
            }
            else if (SelectedCharacterItemDisplay != null)
            {
                SelectedCharacterItemDisplay.Unselect();
            }

            SelectedCharacterItemDisplay = iconSelected;
            iconSelected.Select();
            editor.Activate();
            editor.SelectCharacterItem(iconSelected);
        }
    }
}
