// Stand-in for the engine's rendering objects (Renderer, MeshFilter, Mesh, Material, Shader, textures, Light, RenderSettings, Gizmos): output only, they keep values.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
	public enum LightRenderMode { Auto, ForcePixel, ForceVertex }

	public partial class Renderer : Component
	{
		public bool enabled = true;
		public Material sharedMaterial;
		public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;

		public Bounds bounds
		{
			get
			{
				var mf = GetComponent<MeshFilter>();
				if (mf == null || mf.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
				Bounds lb = mf.sharedMesh.bounds, wb = new Bounds(transform.TransformPoint(lb.min), Vector3.zero);
				for (int i = 1; i < 8; i++)
					wb.Encapsulate(transform.TransformPoint(new Vector3((i & 1) == 0 ? lb.min.x : lb.max.x, (i & 2) == 0 ? lb.min.y : lb.max.y, (i & 4) == 0 ? lb.min.z : lb.max.z)));
				return wb;
			}
		}
	}

	public partial class MeshRenderer : Renderer { }

	public partial class MeshFilter : Component
	{
		public Mesh sharedMesh;
		public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
	}

	public partial class Mesh : Object
	{
		Vector3[] verts = new Vector3[0], norms = new Vector3[0];
		Vector2[] uv0 = new Vector2[0], uv1 = new Vector2[0], uv2_ = new Vector2[0], uv3_ = new Vector2[0];
		Color[] cols = new Color[0];
		Vector4[] tans = new Vector4[0];
		int[] tris = new int[0];
		public Bounds bounds;

		static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }
		public Vector3[] vertices { get { return Copy(verts); } set { verts = Copy(value); } }
		public Vector3[] normals { get { return Copy(norms); } set { norms = Copy(value); } }
		public Vector2[] uv { get { return Copy(uv0); } set { uv0 = Copy(value); } }
		public Vector2[] uv2 { get { return Copy(uv1); } set { uv1 = Copy(value); } }
		public Vector2[] uv3 { get { return Copy(uv2_); } set { uv2_ = Copy(value); } }
		public Vector2[] uv4 { get { return Copy(uv3_); } set { uv3_ = Copy(value); } }
		public Color[] colors { get { return Copy(cols); } set { cols = Copy(value); } }
		public Vector4[] tangents { get { return Copy(tans); } set { tans = Copy(value); } }
		/// <summary>
		/// Setting triangles leaves bounds unchanged here until RecalculateBounds is called, unlike
		/// Unity, which recalculates the bounding volume when a triangle array is assigned.
		/// </summary>
		public int[] triangles { get { return Copy(tris); } set { tris = Copy(value); } }

		public void Clear(bool keepVertexLayout = true)
		{
			verts = new Vector3[0]; norms = new Vector3[0]; cols = new Color[0]; tans = new Vector4[0]; tris = new int[0];
			uv0 = new Vector2[0]; uv1 = new Vector2[0]; uv2_ = new Vector2[0]; uv3_ = new Vector2[0];
			bounds = new Bounds();
		}

		public void RecalculateBounds()
		{
			if (verts.Length == 0) { bounds = new Bounds(); return; }
			var b = new Bounds(verts[0], Vector3.zero);
			foreach (var v in verts) b.Encapsulate(v);
			bounds = b;
		}

		/// <summary>
		/// Empty in this stub, so normals stay as last assigned, while Unity computes them from the
		/// triangles and vertices.
		/// </summary>
		public void RecalculateNormals() { }
	}

	public partial class Shader : Object
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		public static int PropertyToID(string name)
		{
			lock (ids)
			{
				if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
				return id;
			}
		}
	}

	public partial class Material : Object
	{
		readonly Dictionary<int, object> props = new Dictionary<int, object>();

		public Material() { }
		public Material(Material source)
		{
			name = source.name;
			props = new Dictionary<int, object>(source.props);
		}

		T Get<T>(int id) { return props.TryGetValue(id, out object v) && v is T t ? t : default(T); }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return Get<Texture>(Shader.PropertyToID("_MainTex")); } set { props[Shader.PropertyToID("_MainTex")] = value; } }
		public Color GetColor(string name) { return Get<Color>(Shader.PropertyToID(name)); }
		public void SetColor(string name, Color value) { props[Shader.PropertyToID(name)] = value; }
		public float GetFloat(string name) { return Get<float>(Shader.PropertyToID(name)); }
		public float GetFloat(int id) { return Get<float>(id); }
		public void SetFloat(string name, float value) { props[Shader.PropertyToID(name)] = value; }
		public void SetFloat(int id, float value) { props[id] = value; }
		public Vector4 GetVector(string name) { return Get<Vector4>(Shader.PropertyToID(name)); }
		public Vector4 GetVector(int id) { return Get<Vector4>(id); }
		public void SetVector(string name, Vector4 value) { props[Shader.PropertyToID(name)] = value; }
		public void SetVector(int id, Vector4 value) { props[id] = value; }
		public void SetTexture(string name, Texture value) { props[Shader.PropertyToID(name)] = value; }
	}

	public partial class Texture : Object
	{
		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode;
		public int anisoLevel = 1;
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public partial class RenderTexture : Texture
	{
		public static RenderTexture active;
		public int depth, antiAliasing = 1;
		public bool isPowerOfTwo, generateMips = true;
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
	}

	public partial class Texture2D : Texture
	{
		Color32[] pixels;
		readonly TextureFormat format;

		public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipChain = true)
		{
			this.width = width; this.height = height; this.format = format;
			pixels = new Color32[width * height];
		}

		/// <summary>
		/// Writes opaque black into the covered pixels instead of copying from the active render
		/// target as Unity does, and it ignores source.x and source.y.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
		{
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					if (destX + x < width && destY + y < height) pixels[(destY + y) * width + destX + x] = new Color32(0, 0, 0, 255);
		}

		public byte[] EncodeToPNG()
		{
			bool alpha = format != TextureFormat.RGB24;
			int bpp = alpha ? 4 : 3;
			var raw = new MemoryStream();
			using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
			{
				var row = new byte[1 + width * bpp];
				for (int y = height - 1; y >= 0; y--)
				{
					for (int x = 0; x < width; x++)
					{
						Color32 c = pixels[y * width + x];
						int o = 1 + x * bpp;
						row[o] = c.r; row[o + 1] = c.g; row[o + 2] = c.b;
						if (alpha) row[o + 3] = c.a;
					}
					z.Write(row, 0, row.Length);
				}
			}
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			var hdr = new byte[13];
			BE(hdr, 0, width); BE(hdr, 4, height);
			hdr[8] = 8; hdr[9] = (byte)(alpha ? 6 : 2);
			Chunk(png, "IHDR", hdr);
			Chunk(png, "IDAT", raw.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void BE(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }

		static void Chunk(Stream s, string type, byte[] data)
		{
			var buf = new byte[12 + data.Length];
			BE(buf, 0, data.Length);
			for (int i = 0; i < 4; i++) buf[4 + i] = (byte)type[i];
			Array.Copy(data, 0, buf, 8, data.Length);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < 8 + data.Length; i++)
			{
				crc ^= buf[i];
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			BE(buf, 8 + data.Length, (int)~crc);
			s.Write(buf, 0, buf.Length);
		}
	}

	public partial class Light : Behaviour
	{
		public Color color = Color.white;
		public float intensity = 1f, range = 10f, spotAngle = 30f, shadowStrength = 1f;
		public LightRenderMode renderMode;
	}

	public static partial class RenderSettings
	{
		public static Color ambientLight, ambientSkyColor, ambientEquatorColor, ambientGroundColor, fogColor;
		public static float ambientIntensity = 1f, fogDensity;
	}

	public static partial class Gizmos
	{
		public static Color color;
		/// <summary>
		/// These draw nothing in this stub, while Unity draws the shapes in the Scene view in the
		/// current Gizmos color.
		/// </summary>
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
	}
}
