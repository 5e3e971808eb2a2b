/*
 * List entry for one user: SendUser passes its UserData to UserSelector.SelectUser, and SetVisual
 * shows an icon scaled so that its shorter side is 150 units.
 */
using UnityEngine;
using PELVOTIX.Serialization;
using UnityEngine.UI;

namespace PELVOTIX.Navigation
{
public class UserItem : MonoBehaviour
{
    public UserData user;

    [SerializeField] Image userDisplay;
    
    
    

    public void SendUser(){
        UserSelector.Instance.SelectUser(user);
    }
    public void SetVisual(Texture2D iconTexture){

        Vector2 targetSize = Vector2.zero;
        // Square icons take this branch. For example, 300x600 gives 150x300 and 600x300 gives
        // 300x150.
        if(iconTexture.width <= iconTexture.height)
        {
            targetSize.x = 150;
            targetSize.y = (float)(iconTexture.height) / ((float) iconTexture.width) * targetSize.x;
        }
        else 
        {
            targetSize.y = 150;
            targetSize.x = (float) (iconTexture.width) / ((float)iconTexture.height) * targetSize.y;
        }
        userDisplay.sprite = Sprite.Create(iconTexture,new Rect(0,0, iconTexture.width, iconTexture.height), Vector2.zero);
        userDisplay.rectTransform.sizeDelta = targetSize;
    }
}
}
