/*
 * Builds the modal panel that lists characters which can be imported into the active comic
 * project. On start it clears the content layout and spawns one ImportCharacterItem for each
 * available character whose id is not already in the project. When no such character exists, it
 * shows a warning instead. The new-character button creates a character through
 * AvailableCharacterEditor and closes the modal, and SelectExistingCharacter does the same for a
 * listed character. The selection group starts hidden, and CharacterSelectionMode shows or hides
 * it.
 */
using PELVOTIX.Serialization;
using PELVOTIX.Utilities;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Navigation
{
    public class CharacterCreationPanel : MonoBehaviour
    {
        [SerializeField] Button newCharacterButton = default;
        [SerializeField] Button availableCharacterButton = default;
        [SerializeField] LayoutGroup content = default;

        /// <summary>
        /// Rebuilt by InitiateAvailableCharacters with the data of each spawned item; its count
        /// decides whether the warning is shown.
        /// </summary>
        [SerializeField] List<CharacterData> otherProjectsCharacters = default;

        /// <summary>
        /// Prefab cloned once for each importable character.
        /// </summary>
        [SerializeField] ImportCharacterItem characterIcon;

        [SerializeField] CanvasGroup characterSelectionGroup;
        [SerializeField] CanvasGroup noCharacterWarning;

        [SerializeField] ToolTipStackCustom tooltips = default; 

        private void Start()
        {
            // Both listeners run on one click in the order they were added: the character is
            // created first, then the modal is dismissed.
            newCharacterButton.onClick.AddListener(AvailableCharacterEditor.Instance.CreateNewCharacter);
            newCharacterButton.onClick.AddListener(ModalManager.DissMissModal);
            tooltips.DisplayStack(); 

            // The list is filled before the group is hidden, so it is ready when selection mode
            // turns the group on.
            InitiateAvailableCharacters();
            characterSelectionGroup.alpha = 0;
            characterSelectionGroup.interactable = false;
            characterSelectionGroup.blocksRaycasts = false;
        }

        public void CharacterSelectionMode(bool On)
        {
            // One flag drives alpha, interactability and raycast blocking together, so a hidden
            // group cannot catch clicks; tooltips are hidden whether the mode is turned on or off.
            characterSelectionGroup.alpha = On == true ? 1 : 0;
            characterSelectionGroup.interactable = On == true ? true : false;
            characterSelectionGroup.blocksRaycasts = On == true ? true : false;
            tooltips.HideStack(); 
        }

        void InitiateAvailableCharacters()
        {
            // Clears earlier entries so that repeated calls do not stack duplicate items in the
            // layout.
            foreach (Transform child in content.transform)
            {
                Destroy(child.gameObject);
            }

            otherProjectsCharacters = new List<CharacterData>();
            foreach (KeyValuePair<Guid, CharacterData> kvp in CharacterManager.Instance.GetAvailableCharacters())
            {
                // Characters already in the active project are skipped: with three available and
                // one already in the project, two items are spawned.
                if (!ProjectManager.Instance.activeComicProject.charactersId.Contains(kvp.Key))
                {
                    ImportCharacterItem ici = Instantiate(characterIcon);

                    // Passing false keeps the prefab's local transform values, so the LayoutGroup
                    // positions the item.
                    ici.transform.SetParent(content.transform, false);

                    ici.SetSelectionPanel(this);
                    ici.SetCharacter(kvp.Value);
                    otherProjectsCharacters.Add(kvp.Value);
                }
            }

            // Only the warning's alpha changes; its interactability and raycast blocking are left
            // as they were.
            if (otherProjectsCharacters.Count > 0)
            {
                noCharacterWarning.alpha = 0;
            }
            else
            {
                noCharacterWarning.alpha = 1; 
            }
        }

        /// <summary>
        /// Mirrors the new-character button's two steps for an existing character: add it to the
        /// editor, then close the modal.
        /// </summary>
        public void SelectExistingCharacter(CharacterData character)
        {
            AvailableCharacterEditor.Instance.AddExistingCharacter(character);
            ModalManager.DissMissModal();
        }
    }
}
