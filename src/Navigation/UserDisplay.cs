/*
 * Shows one pooled item per UserManager user in a layout panel, each with the user's name and an
 * icon loaded from disk. Start creates one item per user and then calls Refresh to bind them.
 * Refresh runs again on each OnAvailableUsersUpdated; it adds items when users were added and
 * hides surplus items.
 */
using System;
using System.Collections.Generic;
using PELVOTIX.Serialization;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Navigation
{
	public class UserDisplay : MonoBehaviour
	{
		[SerializeField] private GameObject userItemPrefab;
		[SerializeField] private List<GameObject> userpool;

		[SerializeField] private LayoutGroup userPanel;
		private UserManager um;

		void Awake() {
			userpool = new List<GameObject>();
		}

		private void Start() {
			um = UserManager.Instance;
			UserManager.OnAvailableUsersUpdated += new UserManager.AvaibleUsersDelegate(Refresh);
			InitiateAllUsers();
			Refresh();
		}

		private void Update() {
		}

		private void OnDestroy() {
			UserManager.OnAvailableUsersUpdated -= new UserManager.AvaibleUsersDelegate(Refresh);
		}
		void InitiateAllUsers() {
			foreach (UserData us in um.availableUsers)
			{
				GameObject go = Instantiate(userItemPrefab);
				go.SetActive(false);
				userpool.Add(go);
				go.transform.SetParent(userPanel.transform, false);
				// Sibling index 0 places each new item first, so the on-screen order is the
				// reverse of the pool order.
				go.transform.SetSiblingIndex(0);
			}
		}


		void EmptyAllProject()
		{
			// Iterates over a copy because items are removed from userpool inside the loop.
			foreach (var item in new List<GameObject>(this.userpool))
			{
				userpool.Remove(item);
				Destroy(item);
			}
		}


		void AddUser() {
			GameObject user = Instantiate(userItemPrefab);
			user.SetActive(false);
			userpool.Add(user);
			user
				.transform
				.SetParent(userPanel.transform, false);
			user.transform.SetSiblingIndex(0);
		}


		public void Refresh() {
			DateTime start = DateTime.Now;

			if (userpool != null) {
				int poolSize = userpool.Count;
				int availableUsersCount = um.availableUsers.Count;
				if (availableUsersCount > poolSize) {
					for (int i = 0; i < availableUsersCount - poolSize; i++){
						AddUser();
					}
				}
				poolSize = userpool.Count;
				for (int i = 0; i < poolSize; i++) {
					if (i < availableUsersCount)
					{
						userpool[i].GetComponent<UserItem>().user = um.availableUsers[i];
						userpool[i].GetComponentInChildren<Text>().text = um.availableUsers[i].name;

						string imagePath = um.availableUsers[i].iconPath;
						// When the stored path is missing, the default
						// <root>/PELVOTIXProjects/Users/<name>/<name>.png is used and written back
						// to the user data, even if that file is absent too. When no file exists,
						// the item keeps its current visual.
						if (!File.Exists(imagePath))
						{
							imagePath = Path.Combine(GameManager.RootPath, "PELVOTIXProjects", "Users", um.availableUsers[i].name, um.availableUsers[i].name + ".png");
							
							um.availableUsers[i].iconPath = imagePath;
						}
						if (File.Exists(imagePath))
						{
							byte[] pngBytes = File.ReadAllBytes(imagePath);
							// LoadImage resizes the 0x0 texture to the size of the PNG.
							Texture2D icon = new Texture2D(0, 0);
							icon.LoadImage(pngBytes);
							userpool[i].GetComponent<UserItem>().SetVisual(icon);
						}

						userpool[i].SetActive(true);
					}
					else
					{
						userpool[i].SetActive(false);
					}
				}
			}
		}
	}
}
