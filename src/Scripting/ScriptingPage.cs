/*
 * A page tab for the editor, bound to one PageScript, with selected and deselected looks held by
 * two child objects whose Text labels are found in Awake. The manager sets the select and delete
 * callbacks. Select reports through its callback before switching looks, so the previous tab can
 * be deselected first.
 */
using PELVOTIX.Serialization;
using PELVOTIX.Serialization.Script;
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Scripting
{
    public class ScriptingPage : MonoBehaviour
    {
        [SerializeField]
        private GameObject selected;
        [SerializeField]
        private GameObject deselected;


        private PageScript pageData;

        private Text label;
        private Text labelHighlighted;

        private System.Action<ScriptingPage> OnSelect;
        private System.Action<ScriptingPage> OnDelete;


        void Awake()
        {
            labelHighlighted = selected.GetComponentInChildren<Text>();
            label = deselected.GetComponentInChildren<Text>();
        }

        /// <summary>
        /// Writes the GE_page text plus the id into both labels (id 4 shows that text followed by "
        /// 4") and stores the id as the page number, so pageData must be bound.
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
            // Needs SetSelectCallback to have run; the callback fires before the look changes.
            OnSelect.Invoke(this);
            selected.SetActive(true);
            deselected.SetActive(false);
        }
        public void SetSelectCallback(System.Action<ScriptingPage> callback)
        {
            OnSelect = callback;
        }

        public void SetDeleteCallback(System.Action<ScriptingPage> callback)
        {
            OnDelete = callback;
        }

        /// <summary>
        /// Only renumbers the tab; a PageScript has to be bound with the other overload first.
        /// </summary>
        public void Hydrate(int id)
        {
            OnUpdateId(id);
        }

        public void Hydrate(PageScript sp)
        {
            pageData = sp;
            OnUpdateId(sp.number);
        }

        public PageScript Retrieve()
        {
            return pageData;
        }
    }
}
