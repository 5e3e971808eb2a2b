/*
 * Base for side-bar controls bound to one setting of type T with values of type E. Each control
 * refreshes when PropertiesPanel raises OnModeChanged; it subscribes in Awake and unsubscribes in
 * OnDestroy, so overrides must call base.
 */
namespace PELVOTIX.Editor
{
    using UnityEngine;

    public abstract class SideBarField<T, E> : MonoBehaviour
    {
        [SerializeField] protected T action;
        [SerializeField] protected PropertiesPanel.PropertiesMode mode;

        public abstract void UpdateData(E data);
        public abstract void RefreshSelection(PropertiesPanel.PropertiesMode mode);

        // Unity
        protected virtual void Awake()
        {
            PropertiesPanel.OnModeChanged += RefreshSelection;
        }

        protected virtual void OnDestroy()
        {
            PropertiesPanel.OnModeChanged -= RefreshSelection;
        }
    }
}
