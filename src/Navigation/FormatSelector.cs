/*
 * Button handler that stores the serialized comic format on the active project, advances the state
 * machine one step and dismisses the modal.
 */
using UnityEngine;
using PELVOTIX.Serialization;
using PELVOTIX.Utilities;

namespace PELVOTIX.Navigation
{
    public class FormatSelector : MonoBehaviour
    {
        [SerializeField]
        ComicData.Format format;

        public void Next()
        {
            ProjectManager.Instance.SetActiveProjectFormat(format);
            StateManager.Instance.NextStep();
            ModalManager.DissMissModal();
            
        }
    }
}
