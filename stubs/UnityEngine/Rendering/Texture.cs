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
		public int width { get { return w; } }
		public int height { get { return h; } }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
	}

	public class Texture2D : Texture
	{
		Color32[] pixels;
		public TextureFormat format { get; private set; }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height, format, mipChain, false) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear)
		{
			this.format = format;
			SetSize(width, height, new Color32(205, 205, 205, 205));
		}

		/// <summary>
		/// Each read builds a new texture here, whereas Unity hands back one shared built-in
		/// texture.
		/// </summary>
		public static Texture2D whiteTexture { get { var t = new Texture2D(4, 4); t.SetSize(4, 4, new Color32(255, 255, 255, 255)); return t; } }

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
			pixels = new Color32[Math.Max(0, w * h)];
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
		public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < w && y < h) pixels[y * w + x] = color; }
		public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }
		/// <summary>
		/// The array length is not checked against width × height here, so a short array makes
		/// later GetPixel calls fail; Unity rejects an array of the wrong size.
		/// </summary>
		public void SetPixels32(Color32[] colors) { pixels = (Color32[])colors.Clone(); }
		public void Apply() { }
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
		public RenderTexture(int width, int height, int depth) { w = width; h = height; }
	}

	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, PVRTC_RGB2 = 30, PVRTC_RGBA2 = 31, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33, ETC_RGB4 = 34, ETC2_RGB = 45, ETC2_RGBA8 = 47, ASTC_RGB_4x4 = 48, ASTC_RGBA_4x4 = 54 }
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
}
