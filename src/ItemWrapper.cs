/*
 * Global contract for a wrapper around item content: sizing, setting and refreshing content,
 * transform access, depth and deletion.
 */
using PELVOTIX.Editor.Interfaces;
using PELVOTIX.Serialization;
using UnityEngine;

public interface ItemWrapper
{
    void ApplySize( Vector2 scale );
    Vector2 GetRectSize();
    void SetContent( object content );
    void RefreshContent();
    Transform GetTransform();
    void RefreshDepth();
    void Delete();
    int GetDepth();
}
