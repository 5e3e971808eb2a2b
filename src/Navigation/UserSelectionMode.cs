/*
 * Toggles between a selection panel and a modification panel. ChangeState shows exactly one of the
 * two and stores the choice, and OnEnable applies it again each time the object becomes active.
 */
using UnityEngine;
using UnityEngine.UI;
using PELVOTIX.Serialization;
using UnityEngine.EventSystems;

namespace PELVOTIX.Navigation
{
public class UserSelectionMode : MonoBehaviour
{
    public bool selectionMode = true;
    [SerializeField] GameObject SelectionObject;
    [SerializeField] GameObject ModificationObject;
    private void OnEnable()
    {
        ChangeState(selectionMode);
    }

    public void ChangeState(bool selection)
    {
        selectionMode = selection;
        SelectionObject.SetActive(selection);
        ModificationObject.SetActive(!selection);
    }
}
}
