/*
 * Defines a callback signature that receives the linked item involved.
 */
namespace PELVOTIX.Editor.Interfaces.LinkedItem
{
    public delegate void LinkedItemEvent(ILinkedItem item);
}
