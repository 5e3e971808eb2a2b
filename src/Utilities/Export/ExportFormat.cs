/*
 * Lists the four formats an export can target, as enum values.
 */
namespace PELVOTIX.Utilities.Export
{
    public enum ExportFormat {
        PNG,
        PDF,
        MP4,
        PELVOTIX
    }
}
