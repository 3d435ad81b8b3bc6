// Engine stand-in: textures. Texture2D decodes PNG and JPG into pixels (StbImageSharp) and encodes them back (StbImageWriteSharp); nothing is drawn.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
	public class Texture : Object
	{
		internal int w, h;
		public virtual int width { get { return w; } set { w = value; } }
		public virtual int height { get { return h; } set { h = value; } }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
		public int anisoLevel { get; set; } = 1;
		public float mipMapBias { get; set; }
		public int mipmapCount { get { return 1; } }
		public Vector2 texelSize { get { return new Vector2(1f / Math.Max(1, w), 1f / Math.Max(1, h)); } }
	}

	public class Texture2D : Texture
	{
		Color32[] pixels;
		public TextureFormat format { get; private set; }
		public bool isReadable { get { return true; } }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height, format, mipChain, false) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear)
		{
			w = width; h = height; this.format = format;
			pixels = new Color32[Math.Max(0, width * height)];
			var grey = new Color32(205, 205, 205, 205);
			for (int i = 0; i < pixels.Length; i++) pixels[i] = grey;
		}

		static Texture2D Solid(Color32 c) { var t = new Texture2D(4, 4); for (int i = 0; i < 16; i++) t.pixels[i] = c; return t; }
		public static Texture2D whiteTexture { get { return Solid(new Color32(255, 255, 255, 255)); } }
		public static Texture2D blackTexture { get { return Solid(new Color32(0, 0, 0, 255)); } }

		// Decodes PNG or JPG data; the rows are stored bottom first, as the engine keeps them.
		public bool LoadImage(byte[] data) { return LoadImage(data, false); }
		public bool LoadImage(byte[] data, bool markNonReadable)
		{
			ImageResult img;
			try { img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
			catch (Exception) { SetSize(8, 8, new Color32(255, 0, 255, 255)); return false; }
			SetTopDownRgba(img.Width, img.Height, img.Data, img.Width * 4);
			if (format != TextureFormat.RGB24 && format != TextureFormat.RGBA32 && format != TextureFormat.ARGB32 && format != TextureFormat.Alpha8) format = TextureFormat.RGBA32;
			return true;
		}

		// Image files hold their rows top first, each stride bytes long.
		internal void SetTopDownRgba(int width, int height, byte[] data, int stride)
		{
			w = width; h = height;
			pixels = new Color32[w * h];
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
				{
					int s = (h - 1 - y) * stride + x * 4;
					pixels[y * w + x] = new Color32(data[s], data[s + 1], data[s + 2], data[s + 3]);
				}
		}

		void SetSize(int width, int height, Color32 fill)
		{
			w = width; h = height;
			pixels = new Color32[w * h];
			for (int i = 0; i < pixels.Length; i++) pixels[i] = fill;
		}

		byte[] TopDownRgba()
		{
			var data = new byte[w * h * 4];
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
				{
					var p = pixels[y * w + x]; int d = ((h - 1 - y) * w + x) * 4;
					data[d] = p.r; data[d + 1] = p.g; data[d + 2] = p.b; data[d + 3] = p.a;
				}
			return data;
		}
		public byte[] EncodeToPNG()
		{
			using (var ms = new MemoryStream())
			{
				new ImageWriter().WritePng(TopDownRgba(), w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
				return ms.ToArray();
			}
		}
		public byte[] EncodeToJPG() { return EncodeToJPG(75); }
		public byte[] EncodeToJPG(int quality)
		{
			using (var ms = new MemoryStream())
			{
				new ImageWriter().WriteJpg(TopDownRgba(), w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms, quality);
				return ms.ToArray();
			}
		}

		public Color GetPixel(int x, int y)
		{
			if (wrapMode == TextureWrapMode.Clamp) { x = Mathf.Clamp(x, 0, w - 1); y = Mathf.Clamp(y, 0, h - 1); }
			else { x = ((x % w) + w) % w; y = ((y % h) + h) % h; }
			return pixels[y * w + x];
		}
		public Color GetPixelBilinear(float u, float v)
		{
			float fx = u * w - 0.5f, fy = v * h - 0.5f;
			int x0 = Mathf.FloorToInt(fx), y0 = Mathf.FloorToInt(fy);
			float tx = fx - x0, ty = fy - y0;
			return Color.Lerp(Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx), Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx), ty);
		}
		public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < w && y < h) pixels[y * w + x] = color; }
		public Color[] GetPixels() { return GetPixels(0, 0, w, h); }
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			var result = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++) result[j * blockWidth + i] = pixels[(y + j) * w + x + i];
			return result;
		}
		public void SetPixels(Color[] colors) { SetPixels(0, 0, w, h, colors); }
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++) pixels[(y + j) * w + x + i] = colors[j * blockWidth + i];
		}
		public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }
		public void SetPixels32(Color32[] colors) { pixels = (Color32[])colors.Clone(); }
		public byte[] GetRawTextureData()
		{
			var data = new byte[pixels.Length * 4];
			for (int i = 0; i < pixels.Length; i++) { data[i * 4] = pixels[i].r; data[i * 4 + 1] = pixels[i].g; data[i * 4 + 2] = pixels[i].b; data[i * 4 + 3] = pixels[i].a; }
			return data;
		}
		public void LoadRawTextureData(byte[] data)
		{
			int bpp = format == TextureFormat.Alpha8 ? 1 : format == TextureFormat.RGB24 ? 3 : 4;
			for (int i = 0; i < pixels.Length && i * bpp + bpp - 1 < data.Length; i++)
				pixels[i] = bpp == 1 ? new Color32(255, 255, 255, data[i]) : new Color32(data[i * bpp], data[i * bpp + 1], data[i * bpp + 2], bpp == 4 ? data[i * bpp + 3] : (byte)255);
		}
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
		public void Compress(bool highQuality) { }
		public bool Resize(int width, int height) { SetSize(width, height, new Color32(0, 0, 0, 0)); return true; }
		public bool Resize(int width, int height, TextureFormat f, bool hasMipMap) { format = f; return Resize(width, height); }
		// Nothing is drawn, so what is read from the screen is the camera's clear colour.
		public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, false); }
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			var cam = Camera.main;
			Color32 fill = cam != null ? (Color32)cam.backgroundColor : new Color32(0, 0, 0, 255);
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++) SetPixel(destX + x, destY + y, (Color)fill);
		}
	}

	public class RenderTexture : Texture
	{
		public int depth;
		public RenderTextureFormat format;
		public int antiAliasing { get; set; } = 1;
		public static RenderTexture active { get; set; }
		public RenderTexture(int width, int height, int depth) { w = width; h = height; this.depth = depth; }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }
		public bool Create() { return true; }
		public void Release() { }
		public bool IsCreated() { return true; }
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) { return new RenderTexture(width, height, depthBuffer); }
		public static void ReleaseTemporary(RenderTexture temp) { }
	}

	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, PVRTC_RGB2 = 30, PVRTC_RGBA2 = 31, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33, ETC_RGB4 = 34, ETC2_RGB = 45, ETC2_RGBA8 = 47, ASTC_RGB_4x4 = 48, ASTC_RGBA_4x4 = 54 }
	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, RGB565 = 4, ARGB4444 = 5 }
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
}
