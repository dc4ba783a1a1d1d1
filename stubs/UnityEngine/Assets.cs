// Stand-in for the Unity engine (UnityEngine): assets, kept plain (no decoding, no drawing).
using System;

namespace UnityEngine
{
	public class AudioClip : Object { }

	public class Texture : Object { }

	public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

	public class Texture2D : Texture
	{
		internal byte[] m_Image;
		Texture2D() { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { }

		/// <summary>Keeps the encoded image; an empty buffer is refused, as the engine refuses what it cannot decode.</summary>
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length == 0)
				return false;
			m_Image = data;
			return true;
		}
	}

	public class Sprite : Object { }

	public class Mesh : Object { }

	public class RuntimeAnimatorController : Object { }

	public class Shader : Object
	{
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		Material() { }
		public Material(Shader shader) { }
		public Texture mainTexture { get; set; }
		public Vector2 mainTextureScale { get; set; } = new Vector2(1f, 1f);
		public void SetColor(string propertyName, Color color) { }
		public void SetVector(string propertyName, Vector4 vector) { }
	}
}
