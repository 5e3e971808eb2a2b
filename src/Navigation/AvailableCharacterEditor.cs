/*
 * Manages the active project's characters as a pool of CharacterItem icons driving a
 * CharacterEditor, and writes edits back through CharacterManager. Refresh maps characters onto
 * pool slots by index, adding icons when short and hiding extras. Selecting, creating or adding a
 * character goes through SelectCharacter, which saves and unselects the previous icon first.
 * Project open and close events and step changes from StateManager reach it through handlers
 * registered in Start. Selection state lives in isCharacterSelected and selectedCharacterItem,
 * which every path updates together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using UnityEngine.Networking;
using PELVOTIX.Serialization;
using PELVOTIX.Utilities;
using UnityEngine.UI;
using System.Linq;

namespace PELVOTIX.Navigation
{
    public class AvailableCharacterEditor : MonoBehaviour
    {
        /// <summary>
        /// Set by the first Awake to run; a later instance destroys itself there.
        /// </summary>
        private static AvailableCharacterEditor instance;

        public static AvailableCharacterEditor Instance
        {
            get { if (instance == null) instance = new AvailableCharacterEditor(); return instance; }
        }

        AvailableCharacterEditor() { }

        public Texture2D DefaultTexture;

        [SerializeField]
        private CharacterItem characterItemPrefab;

        [SerializeField]
        private List<CharacterItem> characterPool;

        [SerializeField]
        private LayoutGroup characterPanel;

        [SerializeField]
        private CharacterEditor editor;

        [SerializeField]
        private ToolTipStackCustom tooltips;

        private List<CharacterData> currentProjectCharacters;

        private bool isCharacterSelected;
        private CharacterItem selectedCharacterItem;

        private bool wasDisplayed;

        public delegate void CharacterListChanged();
        public static event CharacterListChanged OnCharacterListChanged;

        #region Unity Methods

        /// <summary>
        /// The pool is reset to an empty list, so icons only ever come from AddCharacterIcon.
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

            characterPool = new List<CharacterItem>();
            // Loaded from Resources at Images/DefaultCharacter and passed to the editor in Start,
            // which runs after Awake.
            DefaultTexture = Resources.Load<Texture2D>(Path.Combine("Images", "DefaultCharacter"));
            DefaultTexture.Apply();
        }

        private void Start()
        {
            // SwitchProject runs on each project open; on close, a pending selection is saved and
            // unselected so edits are stored before the project goes away.
            ProjectManager.OnProjectOpened += SwitchProject;
            ProjectManager.OnProjectClosed += (user) =>
            {
                if (isCharacterSelected)
                {
                    if (selectedCharacterItem != null)
                    {
                        SaveCharacterChange(selectedCharacterItem);
                        selectedCharacterItem.Unselect();
                    }
                    isCharacterSelected = false;
                }
            };
            editor.setDefaultTexture(DefaultTexture);
            StateManager.OnStepChanged += HandleStepChange;
        }

        /// <summary>
        /// Saves any pending edit before teardown, then removes the two handlers registered by
        /// method name.
        /// </summary>
        void OnDestroy()
        {
            if (isCharacterSelected && selectedCharacterItem != null)
            {
                SaveCharacterChange(selectedCharacterItem);
                selectedCharacterItem.Unselect();
                isCharacterSelected = false;
            }
            StateManager.OnStepChanged -= HandleStepChange;
            ProjectManager.OnProjectOpened -= SwitchProject;
        }
        #endregion

        #region Character Creation & Manipulation

        /// <summary>
        /// Same index mapping as the navigation display: slot i gets character i, slots beyond the
        /// count are hidden, and the pool only grows. For example, 2 icons and 4 characters adds 2
        /// icons. Ids the CharacterManager does not know are dropped without a log.
        /// </summary>
        public void Refresh()
        {
            if (characterPool != null)
            {
                int characterPoolCount = characterPool.Count;
                int projectCharIdCount;
                currentProjectCharacters = new List<CharacterData>();

                foreach (var projectCharId in ProjectManager.Instance.activeComicProject.charactersId)
                {
                    if (CharacterManager.Instance.GetAvailableCharacters().ContainsKey(projectCharId))
                    {
                        currentProjectCharacters.Add(CharacterManager.Instance.FindCharacterFromId(projectCharId));
                    }
                }

                projectCharIdCount = currentProjectCharacters.Count;

                if (projectCharIdCount > characterPoolCount)
                {
                    for (int i = 0; i < projectCharIdCount - characterPoolCount; i++)
                    {
                        AddCharacterIcon();
                    }
                }

                // Re-read so the loop also covers icons just added.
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
                        characterPool[i].gameObject.SetActive(false);
                    }
                }

                // With no characters left, the editor is deactivated; OnCharacterListChanged fires
                // afterwards in either case.
                if (currentProjectCharacters.Count == 0)
                {
                    editor.Desactivate();
                }

                if (OnCharacterListChanged != null)
                    OnCharacterListChanged();
            }
        }

        /// <summary>
        /// Icons are created inactive and placed first in the panel, so the newest appears at the
        /// top.
        /// </summary>
        private CharacterItem AddCharacterIcon()
        {
            var iconGO = Instantiate(characterItemPrefab);
            iconGO.gameObject.SetActive(false);
            characterPool.Add(iconGO);
            iconGO.transform.SetParent(characterPanel.transform, false);
            iconGO.transform.SetAsFirstSibling();

            return iconGO;
        }

        public void CreateNewCharacter()
        {
            // The tooltip stack is shown only when the project has no characters yet.
            if (ProjectManager.Instance.activeComicProject.charactersId.Count == 0)
            {
                tooltips.DisplayStack();
            }

            CharacterItem item;
            CharacterItem itemToRemove = null;
            bool foundItem = false;

            // The loop does not stop early, so the last inactive icon in pool order is the one
            // reused.
            foreach (var item_ in characterPool)
            {
                if (!item_.gameObject.activeSelf)
                {
                    foundItem = true;
                    itemToRemove = item_;
                }
            }

            // With no hidden icon to reuse, a fresh one is created.
            if (!foundItem)
            {
                item = AddCharacterIcon();
                Destroy(itemToRemove);
            }
            else
            {
                item = itemToRemove;
            }
            CharacterData newCharacter = new CharacterData();
            // A new Guid gives the character an id that no existing character shares.
            newCharacter.id = Guid.NewGuid();
            // The current selection is unselected and saved before the new character replaces it,
            // and the flag is cleared so SelectCharacter starts fresh.
            if (isCharacterSelected && selectedCharacterItem != null)
            {
                selectedCharacterItem.Unselect();
                SaveCharacterChange(selectedCharacterItem);
                isCharacterSelected = false;
            }
            item.SetCharacter(newCharacter);
            // The icon is selected before the character is registered and Refresh runs; the same
            // icon is then sent through selectedCharacterItem.
            SelectCharacter(item);
            CharacterManager.Instance.AddNewAvailableCharacter(newCharacter);
            Refresh();
            selectedCharacterItem.SendCharacter();
        }

        /// <summary>
        /// When an icon is already selected, it is unselected and saved before being replaced, so
        /// switching never loses edits. Selecting the same icon again saves it and selects it anew.
        /// </summary>
        public void SelectCharacter(CharacterItem iconSelected)
        {
            if (!isCharacterSelected)
            {
                isCharacterSelected = true;
            }
            else if (selectedCharacterItem != null)
            {
                selectedCharacterItem.Unselect();
                SaveCharacterChange(selectedCharacterItem);
            }

            selectedCharacterItem = iconSelected;
            iconSelected.Select();
            editor.SelectCharacterItem(iconSelected);
        }

        /// <summary>
        /// Runs only for a character the CharacterManager knows and the project does not yet list,
        /// so repeated calls for one id add it once. A new icon is always created here rather than
        /// a hidden one reused.
        /// </summary>
        public void AddExistingCharacter(CharacterData newCharacter)
        {
            if (CharacterManager.Instance.GetAvailableCharacters().ContainsKey(newCharacter.id) && !ProjectManager.Instance.activeComicProject.charactersId.Contains(newCharacter.id))
            {
                var item = AddCharacterIcon();
                item.SetCharacter(newCharacter);
                item.Select();
                SelectCharacter(item);
                ProjectManager.Instance.AddCharacterToActiveProject(newCharacter.id);
                Refresh();
            }
        }

        /// <summary>
        /// Saves the icon's character under its own id; a null icon is ignored.
        /// </summary>
        public void SaveCharacterChange(CharacterItem iconToSave)
        {
            if (iconToSave != null)
            {
                CharacterManager.Instance.SaveCharacter(iconToSave.character.id, iconToSave.character);
            }
        }

        /// <summary>
        /// Unlike SaveCharacterChange, this also clears the selection, so the next SelectCharacter
        /// treats it as a first pick.
        /// </summary>
        public void SaveSelectedCharacter()
        {
            if (selectedCharacterItem != null)
            {
                CharacterManager.Instance.SaveCharacter(selectedCharacterItem.character.id, selectedCharacterItem.character);
                selectedCharacterItem.Unselect();
                selectedCharacterItem = null;
                isCharacterSelected = false;
            }
        }
        #endregion

        #region Events Receptors
        /// <summary>
        /// Ignored until currentProjectCharacters has been built by Refresh or SwitchProject.
        /// </summary>
        public void HandleStepChange(StateManager.ProjectCreationStep targetStep)
        {
            if (currentProjectCharacters != null)
            {
                if (targetStep == StateManager.ProjectCreationStep.CHARACTERS_CREATION)
                {
                    // Entering character creation selects and sends the last active icon; for
                    // example, with 3 characters pool[2] is used.
                    if (currentProjectCharacters.Count > 0)
                    {
                        editor.Activate();
                        SelectCharacter(characterPool[currentProjectCharacters.Count - 1]);
                        characterPool[currentProjectCharacters.Count - 1].SendCharacter();
                    }
                    else
                    {
                        editor.Desactivate();
                    }
                }
                else
                {
                    // When wasDisplayed is false, leaving the step saves and clears the selection;
                    // either branch ends with the flag false.
                    if (!wasDisplayed)
                    {
                        SaveSelectedCharacter();
                        wasDisplayed = false;
                    }
                    else
                    {
                        wasDisplayed = false;
                    }
                }
            }
        }

        /// <summary>
        /// Every active icon is saved and unselected before the list is rebuilt from the new
        /// project. Refresh then rebuilds it again from ProjectManager's active project, and the
        /// Count check below uses that result.
        /// </summary>
        public void SwitchProject(ComicData newProject)
        {
            foreach (var item in characterPool)
            {
                if (item != null && item.gameObject.activeSelf)
                {
                    SaveCharacterChange(item);
                    item.Unselect();
                }
            }

            currentProjectCharacters = new List<CharacterData>();
            foreach (var projectCharId in newProject.charactersId)
            {
                if (CharacterManager.Instance.GetAvailableCharacters().ContainsKey(projectCharId))
                {
                    currentProjectCharacters.Add(CharacterManager.Instance.FindCharacterFromId(projectCharId));
                }
            }
            Refresh();

            // With characters, the last active icon is sent to the editor; otherwise the editor is
            // deactivated.
            if (currentProjectCharacters.Count > 0)
            {
                editor.Activate();
                characterPool[currentProjectCharacters.Count - 1].SendCharacter();
            }
            else
            {
                editor.Desactivate();
            }
        }
        #endregion
    }
}
