// Stand-in for the namespace UnityEngine.Rendering, which src/ only imports (NatCorderTest.cs, GroupItem.cs).
namespace UnityEngine.Rendering
{
    public static class GraphicsSettings
    {
    }
}
