// Stand-ins for namespaces that src/ only imports (using directives) and from which it uses nothing.
namespace UnityEngine.UI.Extensions
{
    internal static class Namespace
    {
    }
}

namespace Sirenix.OdinInspector
{
    internal static class Namespace
    {
    }
}

namespace Guirao.UltimateTextDamage
{
    internal static class Namespace
    {
    }
}

namespace UnityEngine.Localization
{
    internal static class Namespace
    {
    }
}

namespace UnityEngine.Video
{
    internal static class Namespace
    {
    }
}

namespace UnityEngine.UIElements
{
    internal static class Namespace
    {
    }
}

namespace Unity.Analytics
{
    internal static class Namespace
    {
    }
}
