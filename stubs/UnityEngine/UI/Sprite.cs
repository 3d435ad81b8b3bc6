// Engine stand-in: Sprite (a rectangle of a texture with pivot, border and pixels per unit) and Sprites.DataUtility (its UVs, padding and minimum size).
namespace UnityEngine
{
	public enum SpriteMeshType { FullRect = 0, Tight = 1 }

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Rect textureRect { get { return rect; } }
		// In pixels from the rectangle's lower left corner.
		public Vector2 pivot { get; private set; }
		// Left, bottom, right, top, in pixels.
		public Vector4 border { get; private set; }
		public float pixelsPerUnit { get; private set; }

		Sprite() { }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default(Vector4))
		{
			return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, border = border, name = texture != null ? texture.name : "" };
		}
	}
}

namespace UnityEngine.Sprites
{
	public static class DataUtility
	{
		// The sprite's rectangle in texture coordinates: xMin, yMin, xMax, yMax.
		public static Vector4 GetOuterUV(Sprite sprite)
		{
			if (sprite == null || sprite.texture == null) return Vector4.zero;
			float w = sprite.texture.width, h = sprite.texture.height;
			var r = sprite.textureRect;
			return new Vector4(r.xMin / w, r.yMin / h, r.xMax / w, r.yMax / h);
		}
		// The rectangle inside the border, in texture coordinates.
		public static Vector4 GetInnerUV(Sprite sprite)
		{
			if (sprite == null || sprite.texture == null) return Vector4.zero;
			float w = sprite.texture.width, h = sprite.texture.height;
			var r = sprite.textureRect;
			var b = sprite.border;
			return new Vector4((r.xMin + b.x) / w, (r.yMin + b.y) / h, (r.xMax - b.z) / w, (r.yMax - b.w) / h);
		}
		// The transparent margin trimmed off a packed sprite: none, since sprites here are never packed.
		public static Vector4 GetPadding(Sprite sprite) { return Vector4.zero; }
	}
}
