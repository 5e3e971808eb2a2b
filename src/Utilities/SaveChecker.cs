/*
 * Runs the inspector-configured event only as the callback passed to
 * PageEditor.instance.SaveChangeBefore, which decides whether and when it runs.
 */
using PELVOTIX.Editor.Disposition;
using UnityEngine;
using UnityEngine.Events;

namespace PELVOTIX.Utilities {
    public class SaveChecker : MonoBehaviour {
        [SerializeField] private UnityEvent action;
        public void OnClick() {
            PageEditor.instance.SaveChangeBefore(() => {
                action.Invoke();
            });
        }
    }
}
