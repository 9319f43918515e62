// Stand-in for the Unity engine: textures, sprites, PNG and JPEG through StbImageSharp and
// StbImageWriteSharp. The renderer is not rebuilt: Camera.Render leaves its target as it is,
// and Font has no glyphs.
using System;
using System.IO;

namespace UnityEngine
{
	public enum TextureFormat { ARGB32, RGBA32 }

	public enum FontStyle { Normal, BoldAndItalic }

	public class Texture : Object
	{
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		// Row 0 is the bottom row, as in the engine.
		internal Color[] pixels;

		public Texture2D(int width, int height) { Resize(width, height); }
		public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

		internal void Resize(int w, int h) { width = w; height = h; pixels = new Color[w * h]; }

		public Color[] GetPixels() { return (Color[])pixels.Clone(); }

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			var block = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
				Array.Copy(pixels, (y + j) * width + x, block, j * blockWidth, blockWidth);
			return block;
		}

		public void SetPixels(Color[] colors) { Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); }

		public Color GetPixel(int x, int y) { return pixels[y * width + x]; }
		public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }

		/// <summary>
		/// Empty because pixels are read straight from the array, so SetPixel results show without
		/// Apply, whereas Unity needs Apply before the GPU copy changes.
		/// </summary>
		public void Apply() { }

		// Copies from RenderTexture.active, which the renderer never draws on.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			var from = RenderTexture.active;
			for (int j = 0; j < (int)source.height && destY + j < height; j++)
				for (int i = 0; i < (int)source.width && destX + i < width; i++)
					pixels[(destY + j) * width + destX + i] = from == null ? new Color() : from.pixels[((int)source.y + j) * from.width + (int)source.x + i];
		}

		internal byte[] ToRgba()
		{
			var data = new byte[width * height * 4];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					var c = pixels[(height - 1 - y) * width + x];
					int k = (y * width + x) * 4;
					data[k] = B(c.r); data[k + 1] = B(c.g); data[k + 2] = B(c.b); data[k + 3] = B(c.a);
				}
			return data;
		}

		static byte B(float f) { return (byte)Math.Round(Math.Clamp(f, 0f, 1f) * 255f); }

		internal bool FromBytes(byte[] data)
		{
			StbImageSharp.ImageResult image;
			try { image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
			catch (Exception) { return false; }
			Resize(image.Width, image.Height);
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					int k = (y * width + x) * 4;
					pixels[(height - 1 - y) * width + x] = new Color(image.Data[k] / 255f, image.Data[k + 1] / 255f, image.Data[k + 2] / 255f, image.Data[k + 3] / 255f);
				}
			return true;
		}
	}

	public static class ImageConversion
	{
		public static byte[] EncodeToPNG(this Texture2D tex)
		{
			using (var stream = new MemoryStream())
			{
				new StbImageWriteSharp.ImageWriter().WritePng(tex.ToRgba(), tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
				return stream.ToArray();
			}
		}

		public static bool LoadImage(this Texture2D tex, byte[] data) { return tex.FromBytes(data); }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Rect textureRect { get { return rect; } }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			// The pivot is dropped in this stub, while Unity keeps it on the sprite.
			return new Sprite { texture = texture, rect = rect };
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;
		internal Color[] pixels;
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; pixels = new Color[width * height]; }
	}

	public class Camera : Behaviour
	{
		public RenderTexture targetTexture;
		public void Render() { }
	}

	public struct CharacterInfo
	{
		public int advance, minX, maxX, minY, glyphWidth, glyphHeight;
		public Vector2 uvBottomLeft;
	}

	public class Font : Object
	{
		public bool GetCharacterInfo(char ch, out CharacterInfo info) { info = new CharacterInfo(); return false; }
		public bool GetCharacterInfo(char ch, out CharacterInfo info, int size) { info = new CharacterInfo(); return false; }
		public void RequestCharactersInTexture(string characters) { }
	}
}
