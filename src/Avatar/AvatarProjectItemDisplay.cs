/*
 * Keeps a pool of character items, instantiated from a prefab under a layout panel. Awake starts
 * with an empty pool, Start adds one inactive item at the front of the panel, and then Refresh
 * runs. Refresh compares a target count, here fixed at zero, with the pool size. It adds items
 * when the target is larger and hides every item at or past the target.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace PELVOTIX.Avatar
{
    public class AvatarProjectItemDisplay : MonoBehaviour
    {
        [SerializeField] private GameObject CharacterPrefab;

        [SerializeField] private List<GameObject> pool;

        [SerializeField] private LayoutGroup panel;

        private void Awake()
        {
            // Replaces any list set in the Inspector.
            pool = new List<GameObject>();
        }

        private void Start()
        {
            InitiateAllCharacters();
            Refresh();
        }

        private void InitiateAllCharacters()
        {
            AddCharacter();
        }

        private void EmptyAllProject()
        {
            // Destroys every pooled object and clears the list; Unity carries out Destroy at the
            // end of the frame.
            foreach (GameObject character in pool)
            {
                Destroy(character);
            }
            pool.Clear();
        }

        private void AddCharacter()
        {
            GameObject newAvatarImage = Instantiate(CharacterPrefab);
            newAvatarImage.SetActive(false);
            pool.Add(newAvatarImage);
            // Passing false keeps local position, rotation and scale instead of world values, so
            // the layout can place the item.
            newAvatarImage.transform.SetParent(this.panel.transform, false);
            // Sibling index 0 puts the newest item first in the panel.
            newAvatarImage.transform.SetSiblingIndex(0);
        }

        public void Refresh()
        {
            if (pool != null)
            {
                int toDisplayNumber = pool.Count;
                int number = 0;
                // With number at 0 this branch does not run, and the loop below deactivates every
                // pooled item.
                if (number > toDisplayNumber)
                {
                    for (int i = 0; i < number - toDisplayNumber; i++)
                    {
                        AddCharacter();
                    }
                }
                toDisplayNumber = pool.Count;
                for (int i = 0; i < toDisplayNumber; i++)
                {
                    if (i >= number)
                        pool[i].SetActive(false);
                }
            }
        }
    }
}
