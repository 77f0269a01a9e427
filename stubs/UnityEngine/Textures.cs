// Stand-in for the engine's textures (the engine is not here): they hold their size and settings and
// no pixels; nothing is drawn into them, so every texture is blank (black).
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	public enum FilterMode
	{
		Point,
		Bilinear
	}

	public enum TextureWrapMode
	{
		Repeat,
		Clamp
	}

	public enum TextureFormat
	{
		RGB24 = 3
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		ARGB4444 = 5
	}

	public partial class Texture : Object
	{
		public int width;
		public int height;
		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode;
		public int anisoLevel = 1;

		public static void SetGlobalAnisotropicFilteringLimits(int forcedMin, int globalMax)
		{
		}
	}

	public partial class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height)
		{
		}

		public void Apply()
		{
		}

		// Nothing was drawn into the active render texture, so the texture stays blank.
		public void ReadPixels(Rect source, int destX, int destY)
		{
		}

		// A valid PNG of the texture's size: black, 8-bit RGB.
		public byte[] EncodeToPNG()
		{
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			MemoryStream header = new MemoryStream();
			WriteInt(header, width);
			WriteInt(header, height);
			header.Write(new byte[] { 8, 2, 0, 0, 0 }, 0, 5);
			WriteChunk(png, "IHDR", header.ToArray());
			MemoryStream data = new MemoryStream();
			using (ZLibStream zlib = new ZLibStream(data, CompressionLevel.Optimal, true))
			{
				byte[] row = new byte[1 + width * 3];
				for (int y = 0; y < height; y++)
				{
					zlib.Write(row, 0, row.Length);
				}
			}
			WriteChunk(png, "IDAT", data.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		private static void WriteInt(Stream s, int value)
		{
			s.Write(new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }, 0, 4);
		}

		private static void WriteChunk(Stream s, string type, byte[] content)
		{
			byte[] typed = new byte[4 + content.Length];
			Encoding.ASCII.GetBytes(type, 0, 4, typed, 0);
			Array.Copy(content, 0, typed, 4, content.Length);
			WriteInt(s, content.Length);
			s.Write(typed, 0, typed.Length);
			WriteInt(s, (int)Crc32.Compute(typed));
		}
	}

	public class RenderTexture : Texture
	{
		public int depth;
		public RenderTextureFormat format;
		public bool useMipMap;
		public int antiAliasing = 1;

		// The render target that ReadPixels reads from; null is the screen.
		public static RenderTexture active;

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.ARGB32)
		{
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
			this.format = format;
		}

		public bool Create()
		{
			return true;
		}

		public void DiscardContents()
		{
		}
	}

	public class Cubemap : Texture
	{
	}

	// The CRC-32 of zlib and PNG, also used for the hashes of animator names.
	internal static class Crc32
	{
		private static uint[] table;

		internal static uint Compute(byte[] bytes)
		{
			if (table == null)
			{
				uint[] t = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++)
					{
						c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					}
					t[n] = c;
				}
				table = t;
			}
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in bytes)
			{
				crc = table[(crc ^ b) & 0xFF] ^ (crc >> 8);
			}
			return crc ^ 0xFFFFFFFFu;
		}
	}
}
