/*
 * Draws the footer progress strip of the current project flow, with one numbered item per step and
 * a separator after each. The strip is rebuilt whenever the state manager reports a step change.
 * Items are kept in a list in display order, and surplus ones go to a stack pool that GetItem
 * draws from before it instantiates anything new. Start must run before the first change, because
 * it creates both collections and subscribes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PELVOTIX.Navigation
{
    public class FooterFlowHandler : MonoBehaviour
    {
        [Header("Buttons :")]
        [SerializeField] private GameObject Previous;
        [SerializeField] private GameObject Next;

        [Header("Prefabs :")]
        [SerializeField] private FooterFlowItem itemPrefab;
        [SerializeField] private GameObject separatorPrefab;

        private List<FooterFlowItem> items;

        private Stack<FooterFlowItem> pool;

        private void Start()
        {
            items = new List<FooterFlowItem>();
            pool = new Stack<FooterFlowItem>();
            StateManager.OnStepChanged += RedrawFlow;
        }

        private void OnDestroy()
        {
            if (StateManager.Instance != null)
            {
                StateManager.OnStepChanged -= RedrawFlow;
            }
        }

        /// <summary>
        /// The event argument is unused; the strip is rebuilt from the whole current flow.
        /// </summary>
        private void RedrawFlow(StateManager.ProjectCreationStep newState)
        {
            Hydrate(StateManager.Instance.GetUserFlow());
        }

        public void Hydrate(UserFlow flow)
        {
            int total = flow.flow.Count;
            int current = flow.CurrentStepId;
            Previous.SetActive(current > 0);

            while (items.Count < total)
            {
                items.Add(GetItem());
            }

            // Walking backwards lets RemoveAt drop surplus items without shifting indexes still to
            // be visited. Each SetAsFirstSibling also pushes earlier steps in front, so the final
            // order is item0, sep0, item1, sep1 and so on.
            for (int i = items.Count - 1; i >= 0; i--)
            {
                FooterFlowItem item = items[i];

                if (i >= total)
                {
                    ReturnItem(item);
                    items.RemoveAt(i);
                    continue;
                }

                string label = GetLabelFromStep(flow.flow[i]);
                item.Init(i, label, current);

                item.Separator.transform.SetAsFirstSibling();
                item.Separator.gameObject.SetActive(true);
                item.transform.SetAsFirstSibling();

                // The last step has nothing after it, so its separator is hidden.
                if (i == total - 1) // Last item
                {
                    item.Separator.gameObject.SetActive(false);
                }
            }

            // A one-step flow gets a trailing item labelled with the validation step and numbered
            // 2; with current step 0, delta 1 gives it the future style. It stays in items, so the
            // next Hydrate pools it through the surplus branch before adding a fresh one.
            if (total == 1)
            {
                FooterFlowItem item = GetItem();
                items.Add(item);
                item.Init(total, GetLabelFromStep(StateManager.ProjectCreationStep.VALIDATION), current);
                item.Separator.gameObject.SetActive(false);
                item.transform.SetAsLastSibling();
            }
        }

        /// <summary>
        /// Several steps share one localisation key (for example, all three format steps), and the
        /// key is resolved through the game manager's text lookup.
        /// </summary>
        private string GetLabelFromStep(StateManager.ProjectCreationStep projectCreationStep)
        {
            string label = "";
            switch (projectCreationStep)
            {
                case StateManager.ProjectCreationStep.SHORT_FORMAT:
                case StateManager.ProjectCreationStep.LONG_FORMAT:
                case StateManager.ProjectCreationStep.ANY_FORMAT:
                    label = "CP_format";
                    break;
                case StateManager.ProjectCreationStep.CHARACTERS_CREATION:
                case StateManager.ProjectCreationStep.NEW_CHARACTER:
                    label = "CP_characters";
                    break;
                case StateManager.ProjectCreationStep.SCRIPTING:
                    label = "CP_script";
                    break;
                case StateManager.ProjectCreationStep.COMPOSING:
                case StateManager.ProjectCreationStep.FREE_MODE_SETTINGS:
                    label = "CP_composition";
                    break;
                case StateManager.ProjectCreationStep.VALIDATION:
                    label = "CP_editor";
                    break;
                default:
                    label = "N / A";
                    break;
            }

            return GameManager.Instance.GetTextForKey(label);
        }

        /// <summary>
        /// New items and separators are parented here with worldPositionStays false and unit scale,
        /// so the layout positions them. Setting Separator also caches its Image.
        /// </summary>
        private FooterFlowItem GetItem()
        {
            if (pool.Count > 0)
            {
                FooterFlowItem item = pool.Pop();
                item.gameObject.SetActive(true);
                item.Separator.gameObject.SetActive(true);
                return item;
            }

            FooterFlowItem newItem = Instantiate(itemPrefab);
            newItem.transform.SetParent(transform, false);
            newItem.transform.localScale = Vector3.one;

            newItem.Separator = Instantiate(separatorPrefab);
            newItem.Separator.transform.SetParent(transform, false);
            newItem.Separator.transform.localScale = Vector3.one;

            return newItem;
        }

        private void ReturnItem(FooterFlowItem item)
        {
            item.gameObject.SetActive(false);
            item.Separator.gameObject.SetActive(false);
            pool.Push(item);
        }
    }
}
