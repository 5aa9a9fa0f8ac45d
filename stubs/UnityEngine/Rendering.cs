// Stand-in for the Unity engine (UnityEngine): rendering types. Nothing is drawn; they keep their state.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class Renderer : Component {
		Material mShared, mOwn;
		public bool enabled { get; set; } = true;
		public Material sharedMaterial {
			get { return mOwn ?? mShared; }
			set { mShared = value; mOwn = null; }
		}
		public Material material {
			get {
				if (mOwn == null) mOwn = mShared != null ? new Material(mShared) : new Material((Shader)null);
				return mOwn;
			}
			set { mShared = value; mOwn = null; }
		}
		/// <summary>
		/// Unlike Unity, which gives the world-space box around the mesh, this centres a box on the
		/// transform's position and sizes it by the absolute lossy scale, ignoring the mesh and the
		/// rotation.
		/// </summary>
		public Bounds bounds {
			get {
				Vector3 s = transform.lossyScale;
				return new Bounds(transform.position, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
			}
		}
	}

	public class SkinnedMeshRenderer : Renderer {
		public Mesh sharedMesh { get; set; }
		public Transform[] bones { get; set; } = new Transform[0];
	}

	public class MeshFilter : Component {
		Mesh mShared, mOwn;
		public Mesh sharedMesh {
			get { return mOwn ?? mShared; }
			set { mShared = value; mOwn = null; }
		}
		public Mesh mesh {
			get {
				if (mOwn == null) mOwn = mShared != null ? mShared.Copy() : new Mesh();
				return mOwn;
			}
			set { mShared = value; mOwn = null; }
		}
	}

	public class Shader : Object {
		static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
		/// <summary>
		/// Every name finds a shader here: an unknown name creates and caches a new one, where
		/// Unity returns null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name) {
			Shader s;
			if (!found.TryGetValue(name, out s)) {
				s = new Shader();
				s.name = name;
				found[name] = s;
			}
			return s;
		}
	}

	public class Material : Object {
		Dictionary<string, Color> colors = new Dictionary<string, Color>();
		Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		public Shader shader { get; set; }
		/// <summary>
		/// Fixed at 2000 whatever the shader, unlike Unity, where an unset render queue follows the
		/// shader's own queue.
		/// </summary>
		public int renderQueue { get; set; } = 2000;
		public Material(Shader shader) {
			this.shader = shader;
			name = shader != null ? shader.name : "Default-Material";
		}
		public Material(Material source) {
			shader = source.shader;
			renderQueue = source.renderQueue;
			colors = new Dictionary<string, Color>(source.colors);
			textures = new Dictionary<string, Texture>(source.textures);
			name = source.name;
		}
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture {
			get { Texture t; return textures.TryGetValue("_MainTex", out t) ? t : null; }
			set { textures["_MainTex"] = value; }
		}
		/// <summary>
		/// _Color and _MainTex always count as present here; in Unity the answer depends on the
		/// properties the shader declares.
		/// </summary>
		public bool HasProperty(string propertyName) {
			return propertyName == "_Color" || propertyName == "_MainTex" || colors.ContainsKey(propertyName) || textures.ContainsKey(propertyName);
		}
		public Color GetColor(string propertyName) {
			Color c;
			return colors.TryGetValue(propertyName, out c) ? c : Color.white;
		}
		public void SetColor(string propertyName, Color color) { colors[propertyName] = color; }
	}

	public class Texture : Object {
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture {
		public Texture2D(int width, int height) {
			this.width = width;
			this.height = height;
		}
		/// <summary>
		/// Lays the textures in one row, left to right, and copies no pixels, so the atlas width is
		/// the sum of the widths plus padding; Unity packs them into a real two-dimensional atlas.
		/// </summary>
		public Rect[] PackTextures(Texture2D[] textures, int padding) {
			int w = 0, h = 0;
			for (int i = 0; i < textures.Length; i++) {
				if (i > 0) w += padding;
				w += textures[i].width;
				h = Math.Max(h, textures[i].height);
			}
			width = Math.Max(w, 1);
			height = Math.Max(h, 1);
			Rect[] rects = new Rect[textures.Length];
			int x = 0;
			for (int i = 0; i < textures.Length; i++) {
				rects[i] = new Rect((float)x / width, 0f, (float)textures[i].width / width, (float)textures[i].height / height);
				x += textures[i].width + padding;
			}
			return rects;
		}
	}

	public struct CombineInstance {
		public Mesh mesh { get; set; }
		public Matrix4x4 transform { get; set; }
		public int subMeshIndex { get; set; }
	}

	public struct BoneWeight {
		public int boneIndex0 { get; set; }
		public int boneIndex1 { get; set; }
		public int boneIndex2 { get; set; }
		public int boneIndex3 { get; set; }
		public float weight0 { get; set; }
		public float weight1 { get; set; }
		public float weight2 { get; set; }
		public float weight3 { get; set; }
	}

	public class Mesh : Object {
		Vector3[] mVertices = new Vector3[0], mNormals = new Vector3[0];
		Vector2[] mUv = new Vector2[0], mUv2 = new Vector2[0];
		Color[] mColors = new Color[0];
		BoneWeight[] mBoneWeights = new BoneWeight[0];
		Matrix4x4[] mBindposes = new Matrix4x4[0];
		List<int[]> subMeshes = new List<int[]> { new int[0] };

		static T[] Clone<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

		public Vector3[] vertices { get { return Clone(mVertices); } set { mVertices = Clone(value); } }
		public Vector3[] normals { get { return Clone(mNormals); } set { mNormals = Clone(value); } }
		public Vector2[] uv { get { return Clone(mUv); } set { mUv = Clone(value); } }
		public Vector2[] uv2 { get { return Clone(mUv2); } set { mUv2 = Clone(value); } }
		public Color[] colors { get { return Clone(mColors); } set { mColors = Clone(value); } }
		public BoneWeight[] boneWeights { get { return Clone(mBoneWeights); } set { mBoneWeights = Clone(value); } }
		public Matrix4x4[] bindposes { get { return Clone(mBindposes); } set { mBindposes = Clone(value); } }
		public int vertexCount { get { return mVertices.Length; } }
		public Bounds bounds { get; set; }
		public int subMeshCount {
			get { return subMeshes.Count; }
			set {
				while (subMeshes.Count > Math.Max(value, 1)) subMeshes.RemoveAt(subMeshes.Count - 1);
				while (subMeshes.Count < value) subMeshes.Add(new int[0]);
			}
		}
		public int[] triangles {
			get {
				List<int> all = new List<int>();
				foreach (int[] t in subMeshes) all.AddRange(t);
				return all.ToArray();
			}
			set {
				subMeshes.Clear();
				subMeshes.Add(Clone(value));
			}
		}
		public int[] GetTriangles(int submesh) { return Clone(subMeshes[submesh]); }
		public void SetTriangles(int[] triangles, int submesh) {
			if (submesh >= subMeshes.Count) subMeshCount = submesh + 1;
			subMeshes[submesh] = Clone(triangles);
		}

		public void Clear() {
			mVertices = new Vector3[0];
			mNormals = new Vector3[0];
			mUv = new Vector2[0];
			mUv2 = new Vector2[0];
			mColors = new Color[0];
			mBoneWeights = new BoneWeight[0];
			for (int i = 0; i < subMeshes.Count; i++) subMeshes[i] = new int[0];
		}

		public void RecalculateBounds() {
			if (mVertices.Length == 0) {
				bounds = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}
			Vector3 min = mVertices[0], max = mVertices[0];
			foreach (Vector3 v in mVertices) {
				min = Vector3.Min(min, v);
				max = Vector3.Max(max, v);
			}
			bounds = new Bounds((min + max) * 0.5f, max - min);
		}

		/// <summary>
		/// Sets every normal to up and ignores the triangles, unlike Unity, which computes the
		/// normals from the faces.
		/// </summary>
		public void RecalculateNormals() {
			mNormals = new Vector3[mVertices.Length];
			for (int i = 0; i < mNormals.Length; i++) mNormals[i] = Vector3.up;
		}

		internal Mesh Copy() {
			Mesh m = new Mesh();
			m.name = name;
			m.mVertices = Clone(mVertices);
			m.mNormals = Clone(mNormals);
			m.mUv = Clone(mUv);
			m.mUv2 = Clone(mUv2);
			m.mColors = Clone(mColors);
			m.mBoneWeights = Clone(mBoneWeights);
			m.mBindposes = Clone(mBindposes);
			m.subMeshes = new List<int[]>();
			foreach (int[] t in subMeshes) m.subMeshes.Add(Clone(t));
			m.bounds = bounds;
			return m;
		}

		public void CombineMeshes(CombineInstance[] combine) { CombineMeshes(combine, true, true); }
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes) { CombineMeshes(combine, mergeSubMeshes, true); }
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices) {
			List<Vector3> verts = new List<Vector3>(), norms = new List<Vector3>();
			List<Vector2> uvs = new List<Vector2>(), uvs2 = new List<Vector2>();
			List<Color> cols = new List<Color>();
			List<BoneWeight> weights = new List<BoneWeight>();
			bool hasN = false, hasUv = false, hasUv2 = false, hasCol = false, hasW = false;
			List<int[]> subs = new List<int[]>();
			List<int> merged = new List<int>();
			foreach (CombineInstance ci in combine) {
				Mesh m = ci.mesh;
				if (m == null) continue;
				int offset = verts.Count, n = m.mVertices.Length;
				for (int i = 0; i < n; i++) {
					Vector3 v = m.mVertices[i];
					verts.Add(useMatrices ? ci.transform.MultiplyPoint(v) : v);
					Vector3 nm = i < m.mNormals.Length ? m.mNormals[i] : Vector3.up;
					norms.Add(useMatrices ? ci.transform.MultiplyVector(nm).normalized : nm);
					uvs.Add(i < m.mUv.Length ? m.mUv[i] : Vector2.zero);
					uvs2.Add(i < m.mUv2.Length ? m.mUv2[i] : Vector2.zero);
					cols.Add(i < m.mColors.Length ? m.mColors[i] : Color.white);
					weights.Add(i < m.mBoneWeights.Length ? m.mBoneWeights[i] : new BoneWeight());
				}
				hasN |= m.mNormals.Length == n && n > 0;
				hasUv |= m.mUv.Length == n && n > 0;
				hasUv2 |= m.mUv2.Length == n && n > 0;
				hasCol |= m.mColors.Length == n && n > 0;
				hasW |= m.mBoneWeights.Length == n && n > 0;
				int sub = ci.subMeshIndex >= 0 && ci.subMeshIndex < m.subMeshes.Count ? ci.subMeshIndex : 0;
				int[] src = m.subMeshes[sub];
				int[] tris = new int[src.Length];
				for (int i = 0; i < src.Length; i++) tris[i] = src[i] + offset;
				if (mergeSubMeshes) merged.AddRange(tris);
				else subs.Add(tris);
			}
			Clear();
			mVertices = verts.ToArray();
			mNormals = hasN ? norms.ToArray() : new Vector3[0];
			mUv = hasUv ? uvs.ToArray() : new Vector2[0];
			mUv2 = hasUv2 ? uvs2.ToArray() : new Vector2[0];
			mColors = hasCol ? cols.ToArray() : new Color[0];
			mBoneWeights = hasW ? weights.ToArray() : new BoneWeight[0];
			if (mergeSubMeshes) subs.Add(merged.ToArray());
			if (subs.Count == 0) subs.Add(new int[0]);
			subMeshes = subs;
			RecalculateBounds();
		}
	}

	public class TextMesh : Component {
		public string text { get; set; } = "";
	}
}
