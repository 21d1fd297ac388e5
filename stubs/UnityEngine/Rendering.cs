// Stand-in for the Unity engine's mesh and rendering types. Nothing is drawn: each keeps what is
// assigned to it so that it can be read back.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Mesh : Object
	{
		private readonly Dictionary<int, List<Vector4>> channels = new Dictionary<int, List<Vector4>>();
		private readonly List<int[]> submeshes = new List<int[]>();

		public Vector3[] vertices { get; set; } = new Vector3[0];

		/// <summary>
		/// Any length is kept here, where Unity logs an error when the uv array's length differs
		/// from the vertex count.
		/// </summary>
		public Vector2[] uv { get; set; } = new Vector2[0];

		public int subMeshCount
		{
			get { return submeshes.Count; }
			set
			{
				while (submeshes.Count < value)
				{
					submeshes.Add(new int[0]);
				}
				submeshes.RemoveRange(value, submeshes.Count - value);
			}
		}

		public void MarkDynamic()
		{
		}

		public void Clear()
		{
			vertices = new Vector3[0];
			uv = new Vector2[0];
			channels.Clear();
			submeshes.Clear();
		}

		public void SetUVs(int channel, List<Vector4> uvs)
		{
			channels[channel] = new List<Vector4>(uvs);
		}

		public void GetUVs(int channel, List<Vector4> uvs)
		{
			uvs.Clear();
			if (channels.TryGetValue(channel, out List<Vector4> values))
			{
				uvs.AddRange(values);
			}
		}

		/// <summary>
		/// This stub stores any array as given, while Unity logs an error for a triangle list whose
		/// length is not a multiple of three or whose indices pass the vertex count.
		/// </summary>
		public void SetTriangles(int[] triangles, int submesh)
		{
			submeshes[submesh] = (int[])triangles.Clone();
		}

		public int[] GetTriangles(int submesh)
		{
			return (int[])submeshes[submesh].Clone();
		}

		/// <summary>
		/// Bounds are only used for culling, which the stand-in does not do.
		/// </summary>
		public void RecalculateBounds()
		{
		}
	}

	public class Renderer : Component
	{
		private MaterialPropertyBlock m_PropertyBlock = new MaterialPropertyBlock();

		public Material[] sharedMaterials { get; set; } = new Material[0];

		public void GetPropertyBlock(MaterialPropertyBlock dest)
		{
			dest.CopyFrom(m_PropertyBlock);
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			m_PropertyBlock = new MaterialPropertyBlock();
			m_PropertyBlock.CopyFrom(properties);
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
	}

	public class MaterialPropertyBlock
	{
		private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

		public void SetFloat(string name, float value)
		{
			floats[name] = value;
		}

		public float GetFloat(string name)
		{
			return floats.TryGetValue(name, out float value) ? value : 0f;
		}

		internal void CopyFrom(MaterialPropertyBlock other)
		{
			floats.Clear();
			foreach (KeyValuePair<string, float> pair in other.floats)
			{
				floats[pair.Key] = pair.Value;
			}
		}
	}

	public class Shader : Object
	{
		private static readonly Dictionary<string, Shader> loaded = new Dictionary<string, Shader>();

		/// <summary>
		/// Every shader name is found: the stand-in has no shader files to miss.
		/// </summary>
		public static Shader Find(string name)
		{
			if (!loaded.TryGetValue(name, out Shader shader))
			{
				shader = loaded[name] = new Shader { name = name };
			}
			return shader;
		}

		public static void WarmupAllShaders()
		{
		}
	}

	public class Material : Object
	{
		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Shader shader { get; set; }

		public Texture mainTexture { get; set; }
	}

	public class Texture : Object
	{
		public int width { get; protected set; }

		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}
}
