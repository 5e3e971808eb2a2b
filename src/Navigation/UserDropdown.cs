/*
 * Shows the active user's icon and name in a header and fades a profile panel in and out.
 * setContent runs when UserManager reports a first or changed user. Switch starts a fade
 * coroutine, and isAnimating makes any request made during a fade do nothing. While the panel is
 * open, a mouse press that hits no object tagged "UserDropDown" starts the hide fade.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;

using PELVOTIX.Serialization;

namespace PELVOTIX.Navigation
{
	public class UserDropdown : MonoBehaviour
	{
		[SerializeField] private CanvasGroup userDisplay;
		[SerializeField] private float animationDuration = 0.5f;
		[SerializeField] private Image[] userIcons;
		[SerializeField] private Text userNameAlt;

		bool isDisplayed;
		bool isAnimating;

		void Start(){
			UserManager.OnFirstUserChosen += new UserManager.UserDelegate(setContent);
			UserManager.OnUserChanged += new UserManager.UserDelegate(setContent);
		}

		public void setContent(UserData newUser){
			string imagePath=newUser.iconPath;

			// Unlike UserDisplay, the fallback path is not stored back in the user data. The name
			// below is set even when no icon file exists.
			if(!File.Exists(newUser.iconPath)){
				imagePath = Path.Combine(GameManager.RootPath, "PELVOTIXProjects", "Users", newUser.name, newUser.name + ".png");
			}

			 if (File.Exists(imagePath))
			{
				byte[] pngBytes = File.ReadAllBytes(imagePath);
				Texture2D icon = new Texture2D(0, 0);
				icon.LoadImage(pngBytes);

				foreach(var userIcon in userIcons){
				
					// The child image fills the slot along the icon's shorter side. A 200x100 icon
					// (ratio 2) in a 50-high slot gets 100x50, and a 100x200 icon (ratio 0.5) in a
					// 50-wide slot gets 50x100.
					float ratio = (float) icon.width/ (float)icon.height;
					if(ratio>1f){
						float h = userIcon.rectTransform.sizeDelta.y;
						userIcon.transform.GetChild(0).GetComponent<Image>().rectTransform.sizeDelta = new Vector2(h*ratio,h);
					}else{
						float w = userIcon.rectTransform.sizeDelta.x;
						userIcon.transform.GetChild(0).GetComponent<Image>().rectTransform.sizeDelta = new Vector2(w,w/ratio);
					}
				userIcon.transform.GetChild(0).GetComponent<Image>().sprite = Sprite.Create(icon, new Rect(0, 0, icon.width, icon.height), Vector2.zero);
				}
			}
			userNameAlt.text = newUser.name;
		}

        public void Switch(){
			if(!isAnimating){
				if(isDisplayed){
					StartCoroutine(HideProfile());
				}else{
					StartCoroutine(DisplayProfile());
				}
			}
		}

        /// <summary>
        /// Raycasts are enabled before the fade so the panel can be clicked at once. Lerping from
        /// the current alpha by elapsed/duration rises fast and then slows, and alpha is set to
        /// exactly 1 afterwards because the loop can end below it.
        /// </summary>
        System.Collections.IEnumerator DisplayProfile(){ if(!isAnimating) {
			
			isAnimating = true;
            float elapsedTime = 0f;
			userDisplay.alpha = 0f;
			userDisplay.blocksRaycasts=true;
			userDisplay.interactable = true;
			while (elapsedTime < animationDuration)
			{
                userDisplay.alpha = Mathf.Lerp(userDisplay.alpha, 1f, elapsedTime / animationDuration);

                elapsedTime += Time.deltaTime;
                yield return null;
            }
			userDisplay.alpha = 1f;
			isDisplayed=true;
			isAnimating=false;
		} yield return null;}

		/// <summary>
		/// Raycasts stay on until the fade ends, so the panel can still be clicked while it fades
		/// out.
		/// </summary>
		System.Collections.IEnumerator HideProfile(){
		if(!isAnimating) {
			isAnimating = true;
            float elapsedTime = 0f;
			userDisplay.alpha = 1f;
			while (elapsedTime < animationDuration)
			{
                userDisplay.alpha = Mathf.Lerp(userDisplay.alpha, 0f, elapsedTime / animationDuration);

                elapsedTime += Time.deltaTime;
                yield return null;
            }
			userDisplay.alpha = 0f;
			isDisplayed=false;
			userDisplay.blocksRaycasts=false;
			userDisplay.interactable = false;
			isAnimating=false;
		} yield return null;}

        /// <summary>
        /// After the active user is closed, the panel is hidden at once without a fade. Does
        /// nothing when no user is selected.
        /// </summary>
        public void ProfileChange(){
			if(UserManager.Instance.IsUserSelected)
			{
				UserManager.Instance.CloseActiveUser();
				UserSelector.Instance.EnterSelectionMode();
				userDisplay.alpha=0f;
				isDisplayed=false;
				userDisplay.blocksRaycasts=false;
				userDisplay.interactable = false;
			}
        }

        public void ProfileEdit(){
			if(UserManager.Instance.IsUserSelected)
			{
				UserSelector.Instance.EnterEditionInApp();
				UserSelector.Instance.SelectUser(UserManager.Instance.ActiveUser);
				userDisplay.alpha=0f;
				isDisplayed=false;
				userDisplay.blocksRaycasts=false;
				userDisplay.interactable = false;
			}
        }
        private void Update()
        {
			Vector2 inputPosition = Vector2.zero;
 			bool inputDetected = false;
			if (Input.GetMouseButton(0)) {
				inputPosition = Input.mousePosition;
				inputDetected = true;
			}

			// GetMouseButton is true on every frame the button is held, so HideProfile can be
			// started several times. The first one sets isAnimating before its first yield, and
			// the later ones pass over their guard.
			if (inputDetected && isDisplayed) {			
				UnityEngine.EventSystems.PointerEventData ped = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
				ped.pointerId = -1;
				ped.position = inputPosition;
				var results = new System.Collections.Generic.List<UnityEngine.EventSystems.RaycastResult>();
				UnityEngine.EventSystems.EventSystem.current.RaycastAll(ped, results);
				foreach (var result in results) {
					if (result.gameObject.tag == "UserDropDown") {
						return;
					}
				}
				StartCoroutine(HideProfile());
			}
		}
    }
}
