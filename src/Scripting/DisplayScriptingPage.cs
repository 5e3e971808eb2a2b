/*
 * A page tab bound to one PageScript, with a selected look and a deselected look held by two child
 * objects. Its manager sets the select and delete callbacks. Hydrate binds the data and renders
 * the number, and Select reports the click through its callback before switching the look.
 */
using System;
using PELVOTIX.Serialization.Script;
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Scripting
{
    public class DisplayScriptingPage : MonoBehaviour
    {
        [SerializeField]
        private GameObject selected;
        [SerializeField]
        private GameObject deselected;


        private PageScript pageData;

        private Text label;
        private Text labelHighlighted;

        private Action<DisplayScriptingPage> OnSelect;
        private Action<DisplayScriptingPage> OnDelete;


        /// <summary>
        /// Both labels are found here, so OnUpdateId can only run after Awake.
        /// </summary>
        void Awake()
        {
            labelHighlighted = selected.GetComponentInChildren<Text>();
            label = deselected.GetComponentInChildren<Text>();
        }

        /// <summary>
        /// Writes both labels (id 2 gives the GE_page text followed by " 2") and stores the id as
        /// the page number, so pageData must already be bound.
        /// </summary>
        public void OnUpdateId(int id)
        {
            label.text = GameManager.Instance.GetTextForKey("GE_page") + " " + id.ToString();
            labelHighlighted.text = GameManager.Instance.GetTextForKey("GE_page") + " " + id.ToString();
            pageData.number = id;
        }
        public void Delete()
        {
            OnDelete.Invoke(this);
        }
        public void DeSelect()
        {
            selected.SetActive(false);
            deselected.SetActive(true);
        }
        public void Select()
        {
            // The callback runs first so the manager can deselect the previously active page
            // before this one shows as selected.
            OnSelect.Invoke(this);
            selected.SetActive(true);
            deselected.SetActive(false);
        }
        public void SetSelectCallback(Action<DisplayScriptingPage> callback)
        {
            OnSelect = callback;
        }

        public void SetDeleteCallback(Action<DisplayScriptingPage> callback)
        {
            OnDelete = callback;
        }

        /// <summary>
        /// Only renames the tab; it needs a PageScript already bound by the other overload.
        /// </summary>
        public void Hydrate(int id)
        {
            OnUpdateId(id);
        }

        public void Hydrate(PageScript sp)
        {
            if (sp == null)
            {
                Debug.Log("hydrate null");
            }
            pageData = sp;
            OnUpdateId(sp.number);
        }

        public PageScript Retrieve()
        {
            return pageData;
        }
    }
}
