/*
 * A list entry for one avatar: it shows the avatar's name and thumbnail and builds one pose button
 * per saved pose. SetContent must run first, since Data, the display reference and the pose pool
 * all come from it. The thumbnail is the first PNG in the project's Exports folder. Poses come
 * from the subfolders of Version, each giving its first exported PNG. AddNewPose opens the pose
 * modal behind a loading screen, and ClearPoses destroys the buttons made.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using System.Linq;
using PELVOTIX.Utilities;
using PELVOTIX.Avatar;

namespace PELVOTIX.Navigation
{
    public class AvatarCharacterItem : MonoBehaviour
    {
        public AvatarData Data { get { return _data; } }

        [SerializeField]
        private Text AvatarName;

        [SerializeField]
        private Image AvatarIcon;

        [SerializeField]
        private AvatarCharacterIconButton PosePrefab;

        [SerializeField]
        private RectTransform Content;

        private AvatarData _data;
        private AvatarCharactersDisplay m_display;

        private List<AvatarCharacterIconButton> posePool;

        public void SetContent(AvatarData value, AvatarCharactersDisplay display)
        {
            _data = value;
            m_display = display;

            // The name label is filled only on non-mobile builds and only when one is assigned.
            if (!GameManager.IsMobileVersion && AvatarName != null)
            {
                AvatarName.text = value.name;
            }

            DirectoryInfo avatarProjectDirectory = new DirectoryInfo(Path.Combine(
            UserManager.Instance.ActiveUserPath, "Projects", Data.id, "Exports"));
            FileInfo[] listOfPngFiles = avatarProjectDirectory.GetFiles("*.png");

            // The first PNG the listing returns becomes the thumbnail; with none, the icon stays
            // as it was.
            if (listOfPngFiles.Length > 0)
            {
                byte[] fileData = File.ReadAllBytes(listOfPngFiles[0].ToString());
                Texture2D texture = new Texture2D(0, 0, TextureFormat.RGBA32, false);
                texture.LoadImage(fileData);
                AvatarIcon.color = Color.white;
                AvatarIcon.sprite = Sprite.Create(
                                texture,
                                new Rect(0, 0, texture.width, texture.height),
                                new Vector2(0.5f, 0.5f),
                            100.0f);
            }

            SetAvatarPoseItems();
        }


        private void SetAvatarPoseItems()
        {
            var avatarPosesDirectory = Path.Combine(
            UserManager.Instance.ActiveUserPath, "Projects", Data.id, "Version");

            // posePool is created only when the Version folder exists, and ClearPoses reads it.
            if (Directory.Exists(avatarPosesDirectory))
            {
                // Poses are sorted oldest first, and each button is inserted at the top. For
                // example, with pose A older than B, B ends above A, so the newest pose is shown
                // first.
                DirectoryInfo[] avatarPoses = new DirectoryInfo(avatarPosesDirectory)
                    .GetDirectories("*", SearchOption.TopDirectoryOnly)
                    .OrderBy(x => x.LastWriteTime)
                    .ToArray();

                posePool = new List<AvatarCharacterIconButton>();

                foreach (DirectoryInfo avatarPose in avatarPoses)
                {
                    // Uses the first Exports subfolder of each pose; poses with no PNG there get
                    // no button.
                    FileInfo[] listOfPngFiles = avatarPose.GetDirectories("Exports", SearchOption.TopDirectoryOnly)[0].GetFiles("*.png");

                    if (listOfPngFiles.Length > 0)
                    {
                        var iconButton = Instantiate(PosePrefab);
                        iconButton.transform.SetParent(Content, false);
                        iconButton.transform.SetAsFirstSibling();
                        iconButton.LoadImageAndPath(listOfPngFiles[0].ToString(), m_display);
                        posePool.Add(iconButton);
                    }
                }
            }
        }

        public void AddNewPose()
        {
            // The modal opens only once the loading screen is up, and its completion callback
            // hides the loading screen again.
            LoadingManager.Instance.SetLoadingStatus(true, () =>
            {
                GetComponent<ShowAvatarModal>().NewPositionAvatar(Data, () =>
                {
                    LoadingManager.Instance.SetLoadingStatus(false, null);
                });
            });
        }

        /// <summary>
        /// Destroys each pose button and empties the pool from the front.
        /// </summary>
        public void ClearPoses()
        {
            while (posePool.Count > 0)
            {
                Destroy(posePool[0].gameObject);
                posePool.RemoveAt(0);
            }
        }
    }
}
