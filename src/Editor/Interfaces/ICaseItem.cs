/*
 * Declares what a case item adds to IDefaultItem: horizontal and vertical splitting, pasting and
 * drawing, plus paired setters and getters for fill color, border color, border width and the four
 * paddings.
 */
using UnityEngine;
using ItemWrapper = global::ItemWrapper;

namespace PELVOTIX.Editor.Interfaces
{
    public interface ICaseItem : IDefaultItem
    {
        void SplitH();
        void SplitV();
        void Paste();
        void Draw();
        void SetColor(Color c);
        void SetBorderColor(Color c);
        void SetBorderWidth(int p);
        void SetPaddingTop(int p);
        void SetPaddingBottom(int p);
        void SetPaddingLeft(int p);
        void SetPaddingRight(int p);

        Color GetColor();
        Color GetBorderColor();
        int GetBorderWidth();
        int GetPaddingTop();
        int GetPaddingBottom();
        int GetPaddingLeft();
        int GetPaddingRight();
    }
}
