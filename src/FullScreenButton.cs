/*
 * Full-screen toggle remembered per user. When a user is chosen or changed, it reads that user's
 * stored choice and applies it. Later changes are saved under the same key and applied through
 * Screen.SetResolution at the current resolution.
 */
using PELVOTIX.Navigation;
using PELVOTIX.Serialization;
using PELVOTIX.UI;
using UnityEngine;

public class FullScreenButton : ToggleButton
{
    bool sliderOn = true;
    string key = "";

    private void Start()
    {
        UserManager.OnFirstUserChosen += HandleUserOpen;
        UserManager.OnUserChanged += HandleUserOpen;
    }

    public override void SetValue(bool b)
    {
        if (UserManager.Instance.IsUserSelected)
        {
            PlayerPrefs.SetInt(key, b ? 1 : 0);
        }


        base.SetValue(b);
        Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, b);
    }

    public void HandleUserOpen(UserData user)
    {
        key = UserManager.Instance.ActiveUser.name + "fullscreen";

        // A missing entry reads as 1, so full screen is on by default.
        if (PlayerPrefs.GetInt(key, 1) == 0)
        {
            sliderOn = false;
            SetValue(sliderOn);
        }
        else
        {
            sliderOn = true;
            SetValue(sliderOn);
        }
    }
}
