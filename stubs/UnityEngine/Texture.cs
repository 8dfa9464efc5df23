// Stand-in for the Unity engine (UnityEngine): textures, sprites and rendering objects. Nothing is drawn:
// a Texture2D keeps the encoded bytes it was loaded from and reads its size from the PNG/JPEG header.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5, DXT1 = 10, DXT5 = 12, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33 }
	public enum FilterMode { Point, Bilinear, Trilinear }

	public class Texture : Object
	{
		protected int w, h;
		public virtual int width { get => w; set => w = value; }
		public virtual int height { get => h; set => h = value; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}

	public class Texture2D : Texture
	{
		byte[] encoded, raw;
		readonly TextureFormat format;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { w = width; h = height; this.format = format; }

		/// <summary>Keeps the bytes; the size comes from the PNG (IHDR) or JPEG (SOFn) header. Other data: false, 8x8.</summary>
		public bool LoadImage(byte[] data, bool markNonReadable = false)
		{
			raw = null;
			if (data != null && ReadSize(data, out int iw, out int ih)) { encoded = data; w = iw; h = ih; return true; }
			encoded = null; w = h = 8;
			return false;
		}

		static bool ReadSize(byte[] d, out int width, out int height)
		{
			width = height = 0;
			if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
			{
				width = BE(d, 16, 4); height = BE(d, 20, 4);
				return width > 0 && height > 0;
			}
			if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
			for (int i = 2; i + 9 < d.Length;)
			{
				if (d[i] != 0xFF) { i++; continue; }
				int m = d[i + 1];
				if (m == 0xFF) { i++; continue; }
				if (m == 0xD8 || m == 0x01 || (m >= 0xD0 && m <= 0xD7)) { i += 2; continue; }
				if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
				{
					height = BE(d, i + 5, 2); width = BE(d, i + 7, 2);
					return width > 0 && height > 0;
				}
				i += 2 + BE(d, i + 2, 2);
			}
			return false;
		}

		static int BE(byte[] d, int at, int n) { int v = 0; for (int i = 0; i < n; i++) v = (v << 8) | d[at + i]; return v; }

		/// <summary>The bytes it was loaded from, or a blank PNG of its size.</summary>
		public byte[] EncodeToPNG()
		{
			// Unity re-encodes the pixels as PNG, while this stub hands back the loaded bytes
			// unchanged, so a texture loaded from a JPEG returns JPEG bytes here.
			if (encoded != null) return encoded;
			var ms = new MemoryStream();
			ms.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
			var ihdr = new byte[13];
			Put(ihdr, 0, (uint)w); Put(ihdr, 4, (uint)h); ihdr[8] = 8; ihdr[9] = 6;
			Chunk(ms, "IHDR", ihdr);
			var z = new MemoryStream();
			using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true))
			{
				var line = new byte[w * 4 + 1];
				for (int y = 0; y < h; y++) zs.Write(line);
			}
			Chunk(ms, "IDAT", z.ToArray());
			Chunk(ms, "IEND", new byte[0]);
			return ms.ToArray();
		}

		static void Put(byte[] b, int at, uint v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

		static void Chunk(Stream s, string type, byte[] data)
		{
			var b = new byte[data.Length + 12];
			Put(b, 0, (uint)data.Length);
			for (int i = 0; i < 4; i++) b[4 + i] = (byte)type[i];
			Array.Copy(data, 0, b, 8, data.Length);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < b.Length - 4; i++)
			{
				crc ^= b[i];
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			Put(b, b.Length - 4, ~crc);
			s.Write(b);
		}

		public void LoadRawTextureData(byte[] data) { raw = data; encoded = null; }
		/// <summary>
		/// After LoadImage, Unity gives the decoded pixel data, while this stub gives the encoded
		/// file bytes. GetPixel reads only data passed to LoadRawTextureData, so a loaded image
		/// reads as clear.
		/// </summary>
		public byte[] GetRawTextureData() => raw ?? encoded ?? new byte[0];

		/// <summary>Reads a texel of data given by LoadRawTextureData (RGB24, RGBA32, ARGB32); otherwise clear.</summary>
		public Color GetPixel(int x, int y)
		{
			int bpp = format == TextureFormat.RGB24 ? 3 : 4, i = (y * w + x) * bpp;
			if (raw == null || x < 0 || y < 0 || x >= w || y >= h || i + bpp > raw.Length || format > TextureFormat.ARGB32) return Color.clear;
			if (format == TextureFormat.ARGB32) return new Color32(raw[i + 1], raw[i + 2], raw[i + 3], raw[i]);
			return new Color32(raw[i], raw[i + 1], raw[i + 2], bpp == 4 ? raw[i + 3] : (byte)255);
		}

		/// <summary>
		/// Apply, Compress and ReadPixels do nothing in this stub, whereas Unity uploads the
		/// pixels, compresses them, or copies them from the active render target.
		/// </summary>
		public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
		public void Compress(bool highQuality) { }
		public bool Resize(int width, int height) { w = width; h = height; raw = null; return true; }
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true) { }
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }

		public RenderTexture(int width, int height, int depth) { w = width; h = height; }
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => new RenderTexture(width, height, depthBuffer);
		public static void ReleaseTemporary(RenderTexture temp) { }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }

		/// <summary>
		/// Unity stores the pivot and pixelsPerUnit on the sprite, while this stub drops both.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
			new Sprite { texture = texture, rect = rect };
	}

	public class Material : Object
	{
		public Color color { get; set; } = Color.white;
		public Texture mainTexture { get; set; }
	}

	public class Renderer : Component
	{
		Material m;
		public Material material { get => m ??= new Material(); set => m = value; }
	}

	public class Font : Object { }

	public class TextAsset : Object
	{
		public TextAsset(string text) { this.text = text; bytes = System.Text.Encoding.UTF8.GetBytes(text); }
		public string text { get; }
		public byte[] bytes { get; }
	}

	public class Graphics
	{
		public static void SetRenderTarget(RenderTexture rt) { RenderTexture.active = rt; }
		public static void DrawTexture(Rect screenRect, Texture texture) { }
	}

	public static class GL
	{
		public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
	}
}
