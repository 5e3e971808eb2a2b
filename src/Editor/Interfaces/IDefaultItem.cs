/*
 * Base contract for asset, case and page items: deletion and selection.
 */
using ItemWrapper = global::ItemWrapper;

namespace PELVOTIX.Editor.Interfaces
{
    public interface IDefaultItem
    {
        void Delete();
        void Select( bool isSelected );
    }
}
