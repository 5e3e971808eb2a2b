using PELVOTIX.Editor.Global;
using UnityEngine;

namespace PELVOTIX.Editor
{
    /// <summary>
    /// Base for a toolbar control bound to one action of type T that pushes values of type E into
    /// the focused item.
    /// </summary>
    public abstract class ToolBarField<T, E> : MonoBehaviour
    {
        [SerializeField]
        protected T action;

        /**
         * Take into parameter the value to assign.
         * Try to update the value into the current item based on the action 
         * selected.
         */

        public abstract void UpdateData(E data);


        /**
         * Ask the toolbar to refresh the values linked to this field
         */
        public abstract void RefreshSelection();

        protected virtual void Awake()
        {
            // Every field re-reads its value whenever editor focus moves, so it reflects the newly
            // selected item.
            EditorManager.OnFocusChanged += RefreshSelection;
        }

        protected virtual void OnDestroy()
        {
             // Unsubscribing is required because the event is static and would otherwise keep
             // calling a destroyed field.
             EditorManager.OnFocusChanged -= RefreshSelection;
        }
    }
}
