/*
 * Collects a new user's name, avatar data and CGU consent, then creates the user through
 * UserManager and writes the icon shown in iconSlot as a PNG. The create button follows
 * RefreshInteractable, which runs on each change of name or consent.
 */
using UnityEngine;
using UnityEngine.UI;
using PELVOTIX.Navigation;
using System;
using PELVOTIX.Serialization;

using System.IO;
using PELVOTIX.Utilities;

namespace PELVOTIX.Navigation {

	public class UserCreator : MonoBehaviour {

		[SerializeField] InputField InputName;
		[SerializeField] Button userCreationButton;
		[SerializeField] Image iconSlot;
		[SerializeField] private PELVOTIX.UI.ToggleButton cgu;

		UserData temporaryUser;
		Texture2D defaultTexture;
		string userIconPath;

		bool cguAccepted = false;

		void Start() {
			userCreationButton.interactable = false;
			temporaryUser = new UserData();
			userIconPath = GameManager.RootPath;
			defaultTexture = Resources.Load<Texture2D>("Images/DefaultCharacter");
			iconSlot.preserveAspect = true;
		}

		public void UpdateUserName(string newName) {
			temporaryUser.name = newName;
			RefreshInteractable();
		}

		//assume data is valid
		public void SetAvatarData(PELVOTIX.Avatar.AvatarData data){
			temporaryUser.avatarData = data;
		}

		public void UpdateCGU(bool b){
			cguAccepted = b;
			RefreshInteractable();
		}

		/// <summary>
		/// The name must be non-empty and free of characters that are invalid in file names,
		/// because CreateUser uses it as both a folder name and a file name.
		/// </summary>
		void RefreshInteractable() {
			userCreationButton.interactable = !String.IsNullOrEmpty(temporaryUser.name) 
			&& temporaryUser.name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 
			&& cguAccepted;
		}

		void SaveUserIcon() {
			Texture2D tex = iconSlot.sprite.texture;
			if (tex != null)
			{
				byte[] pngData = tex.EncodeToPNG();
				FileStream fs = File.Open(temporaryUser.iconPath, FileMode.Create);
				BinaryWriter writer = new BinaryWriter(fs);
				writer.Write(pngData);
				fs.Close();
			}
			// Raised after the file is written, so user lists such as UserDisplay reload the new
			// icon from disk.
			UserManager.OnAvailableUsersUpdated?.Invoke();
		}

		public void CreateUser() {
			// The icon is saved as <root>/PELVOTIXProjects/Users/<name>/<name>.png.
			temporaryUser.iconPath = Path.Combine(GameManager.RootPath, "PELVOTIXProjects", "Users", temporaryUser.name, temporaryUser.name + ".png");
			// When NewUser returns false, the user is shown a toast saying the name exists, and no
			// icon is written.
			if (UserManager.Instance.NewUser(temporaryUser))
			{
				SaveUserIcon();
				UserSelector.Instance.SelectUser(temporaryUser);
				// The list now holds this object, so the next name typed goes to a new one.
				temporaryUser = new UserData();
			}
			else {
				Debug.Log("user creation failed");
				ToastManager.Toast(GameManager.Instance.GetTextForKey("TO_name_exists"), ToastManager.ToastStyle.Alert);
			}
		}

		/// <summary>
		/// RefreshInteractable is not called here, so the button keeps its state until the next
		/// change of name or consent.
		/// </summary>
		public void Reset() {
			iconSlot.sprite = Sprite.Create(defaultTexture, new Rect(0, 0, defaultTexture.width, defaultTexture.height), Vector2.one);
			InputName.text = "";
			cgu.SetValue(false);
			cguAccepted = false;
		}


	}
}
