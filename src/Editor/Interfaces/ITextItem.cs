/*
 * Declares what an editor text item must support: each style setting (bold, emphasis, italic,
 * font, alignment, size, text and background color) has a setter and a matching getter, and the
 * item also handles selection.
 */
using UnityEngine;

namespace PELVOTIX.Editor.Interfaces
{
    public interface ITextItem : IAssetItem, IDefaultItem
    {
        void ToggleBold(bool on);
        void ToggleEmphasized(bool on);
        void ToggleItalic(bool on);
        /// <summary>
        /// Font and alignment are passed and returned as plain integers rather than typed values.
        /// </summary>
        void ChangeFont(int font);
        void ChangeAlignement(int alignEnum);
        void ChangeFontSize(int size);
        void ChangeColor(Color color);
        void ChangeBackgroundColor(Color color);

        bool GetBold();
        bool GetEmphasized();
        bool GetItalic();
        int GetFont();
        int GetAlignement();
        int GetFontSize();
        Color GetColor();
        Color GetBackgroundColor();

        void HandleSelection();
        bool IsHandlingSelection();
        void Unselect();
    }
}
