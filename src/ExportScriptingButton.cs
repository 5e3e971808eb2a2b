/*
 * On click, passes the project's active script to ExportManager for export as Script.txt.
 */
using UnityEngine;

using PELVOTIX.Navigation;
using PELVOTIX.Utilities.Export;

public class ExportScriptingButton : MonoBehaviour
{
    public void OnClick()
    {
        ExportManager.Instance.ExportScriptAsTxt(ProjectManager.Instance.activeScript, null, "Script.txt");
    }
}
