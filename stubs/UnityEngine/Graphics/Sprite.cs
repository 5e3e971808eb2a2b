// Stand-in for Unity's Sprite: it keeps its texture (rect, pivot and mesh settings are not read by src/).
namespace UnityEngine
{
    public enum SpriteMeshType { FullRect, Tight }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0,
            SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default, bool generateFallbackPhysicsShape = false)
        {
            return texture == null ? null : new Sprite { texture = texture };
        }
    }
}
