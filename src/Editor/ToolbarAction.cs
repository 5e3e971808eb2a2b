/*
 * Base for toolbar buttons; each holds an action value set in the inspector and reacts to it in
 * OnClick.
 */
using UnityEngine;

namespace PELVOTIX.Editor
{
    public abstract class ToolbarAction<T> : MonoBehaviour
    {
        [SerializeField]
        protected T action;

        public abstract void OnClick();
    }
}
