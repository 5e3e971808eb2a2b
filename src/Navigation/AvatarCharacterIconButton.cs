/*
 * A clickable pose thumbnail in the avatar character list. It stores a PNG path, turns that file
 * into a sprite it owns, and frees that sprite on reload or destroy. A click is forwarded to its
 * AvatarCharactersDisplay. Delete removes the folder two levels above the image, then the button
 * itself.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using System.IO;
using PELVOTIX.Avatar;
using UnityEngine.EventSystems;

namespace PELVOTIX.Navigation
{
    public class AvatarCharacterIconButton : MonoBehaviour, IPointerClickHandler
    {

        [SerializeField]
        private Image AvatarIcon;

        [SerializeField]
        private CanvasGroup highlight;

        public string PathData { get { return pathToPng; } }

        private string pathToPng;

        private AvatarCharactersDisplay m_display;

        private Sprite m_iconSprite;

        /// <summary>
        /// The sprite and its texture are created at runtime, so both are destroyed explicitly; the
        /// field is cleared so a second call does nothing.
        /// </summary>
        private void ReleaseIcon()
        {
            if (m_iconSprite != null)
            {
                Destroy(m_iconSprite.texture);
                Destroy(m_iconSprite);
                m_iconSprite = null;
            }
        }

        private void OnDestroy()
        {
            ReleaseIcon();
        }

        public void Highlight(bool On)
        {
            highlight.alpha = On ? 1 : 0;
        }

        public void LoadImageAndPath(string path, AvatarCharactersDisplay display)
        {
            pathToPng = path;
            m_display = display;

            byte[] fileData = File.ReadAllBytes(path);
            // Size 0 is a placeholder; LoadImage resizes the texture to the decoded PNG.
            Texture2D texture = new Texture2D(0, 0, TextureFormat.RGBA32, false);
            texture.LoadImage(fileData);
            // The old icon is freed only after the new image has been decoded.
            ReleaseIcon();
            AvatarIcon.color = Color.white;
            AvatarIcon.sprite = m_iconSprite = Sprite.Create(
                            texture,
                            new Rect(0, 0, texture.width, texture.height),
                            new Vector2(0.5f, 0.5f),
                        100.0f);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            m_display.Select(this);
        }

        public void Delete()
        {
            // For a path like Version/pose/Exports/x.png, this deletes Version/pose with
            // everything inside it.
            Directory.Delete(Directory.GetParent(Directory.GetParent(pathToPng).FullName).FullName, true);
            Destroy(gameObject);
        }
    }
}
