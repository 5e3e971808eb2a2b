/*
 * Turns on the loading screen, runs ProjectManager's ConvertCharactersToAssets as a coroutine on
 * this component, and turns the loading screen off in its completion callback.
 */
using PELVOTIX.Editor;
using PELVOTIX.Utilities.Export;
using UnityEngine;
using UnityEngine.UI;
using PELVOTIX.Utilities;

namespace PELVOTIX.Navigation
{
    public class ConfirmEditionButton : MonoBehaviour
    {
        public void ConfirmEdition()
        {
            LoadingManager.Instance.SetLoadingStatus(true, () => {
                StartCoroutine(ProjectManager.Instance.ConvertCharactersToAssets(() =>
                {
                    LoadingManager.Instance.SetLoadingStatus(false);
                }));

            });
        }
    }
}
