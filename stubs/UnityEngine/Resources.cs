// Stands in for the Unity engine: Resources.Load reads Assets/Resources/<path>.<extension>.
// Text and .bytes files become a TextAsset; an image or font file is a blank placeholder
// (there is no art, so the file may be empty).
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		public const string Folder = "Assets/Resources";

		public static Object Load(string path)
		{
			var dir = Path.Combine(Folder, Path.GetDirectoryName(path) ?? string.Empty);
			if (!Directory.Exists(dir))
				return null;
			var file = Directory.GetFiles(dir, Path.GetFileName(path) + ".*").OrderBy(f => f).FirstOrDefault();
			return file == null ? null : LoadFile(file);
		}

		internal static Object LoadFile(string file)
		{
			var name = Path.GetFileNameWithoutExtension(file);
			switch (Path.GetExtension(file).ToLowerInvariant())
			{
				case ".png":
				case ".jpg":
				case ".tga":
					// Every image gives a 16 by 16 texture of clear pixels, whatever the file's
					// real size; Unity keeps the imported image's size.
					return new Texture2D(16, 16) { name = name };
				case ".ttf":
					return new Font { name = name };
				case ".meta":
					return null;
				default:
					return new TextAsset(File.ReadAllBytes(file)) { name = name };
			}
		}
	}

	public class TextAsset : Object
	{
		readonly byte[] mBytes;

		public TextAsset(byte[] bytes)
		{
			mBytes = bytes;
		}

		public byte[] bytes { get { return mBytes; } }

		public string text { get { return new StreamReader(new MemoryStream(mBytes)).ReadToEnd(); } }
	}

	public class Font : Object
	{
	}

	public class Shader : Object
	{
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public enum TextureFormat
	{
		ARGB32
	}

	public enum FilterMode
	{
		Point,
		Bilinear
	}

	public class Texture2D : Texture
	{
		readonly Color[] pixels;

		public FilterMode filterMode { get; set; }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, false)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
		}

		public Color GetPixel(int x, int y)
		{
			x = Mathf.Max(0, Mathf.Min(width - 1, x));
			y = Mathf.Max(0, Mathf.Min(height - 1, y));
			return pixels[y * width + x];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < width && y < height)
				pixels[y * width + x] = color;
		}

		public void SetPixels(Color[] colors)
		{
			colors.CopyTo(pixels, 0);
		}

		/// <summary>
		/// Does nothing here; Unity uploads the changed pixels to the GPU.
		/// </summary>
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
		{
		}
	}
}
