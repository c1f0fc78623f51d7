// Stand-in for the Unity engine (UnityEngine): Camera, colliders, Physics (ray casts against
// Box, Capsule and Mesh colliders), Rigidbody, meshes, renderers, materials, textures, the
// built-in font, lights, particles, audio, cloth and GUI. Nothing is drawn; the data is kept.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Holds camera, physics, mesh, material, texture, font, light, particle, audio, cloth and GUI
	/// types as plain data. Cameras map viewport, screen and world points through their transform.
	/// Physics raycasts send a ray into the local space of each active, enabled collider that
	/// passes the layer mask, test it against a box, capsule or triangle shape, and sort the hits
	/// by distance. Physics.Step moves the bodies that are not kinematic. Drawing and sound calls
	/// do nothing.
	/// </summary>
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float depth;
		public int cullingMask = -1;
		public Color backgroundColor = Color.black;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public RenderTexture targetTexture;
		public Rect rect = new Rect(0, 0, 1, 1);
		/// <summary>
		/// In this stub aspect is read-only and is always screen width over screen height, ignoring
		/// rect. In Unity it can be set.
		/// </summary>
		public float aspect { get { return (float)Screen.width / Screen.height; } }
		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }

		/// The enabled camera tagged "MainCamera".
		public static Camera main {
			get {
				foreach (var go in GameObject.FindGameObjectsWithTag("MainCamera")) {
					var c = go.GetComponent<Camera>();
					if (c != null && c.enabled) return c;
				}
				return null;
			}
		}
		public static Camera[] allCameras { get { return FindObjectsOfType<Camera>(); } }

		float TanHalf { get { return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }
		/// A point in the camera's space (x right, y up, z forward) from a viewport point at depth z.
		Vector3 ViewToLocal(Vector3 v) {
			float nx = v.x * 2f - 1f, ny = v.y * 2f - 1f;
			if (orthographic) return new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, v.z);
			return new Vector3(nx * TanHalf * aspect * v.z, ny * TanHalf * v.z, v.z);
		}
		Vector3 LocalToView(Vector3 l) {
			if (orthographic) return new Vector3((l.x / (orthographicSize * aspect) + 1f) / 2f, (l.y / orthographicSize + 1f) / 2f, l.z);
			float z = Math.Abs(l.z) < 1e-6f ? 1e-6f : l.z;
			return new Vector3((l.x / (z * TanHalf * aspect) + 1f) / 2f, (l.y / (z * TanHalf) + 1f) / 2f, l.z);
		}
		Vector3 ToWorld(Vector3 local) { return transform.position + transform.rotation * local; }
		Vector3 ToLocal(Vector3 world) { return Quaternion.Inverse(transform.rotation) * (world - transform.position); }

		public Vector3 ViewportToWorldPoint(Vector3 v) { return ToWorld(ViewToLocal(v)); }
		public Vector3 WorldToViewportPoint(Vector3 p) { return LocalToView(ToLocal(p)); }
		public Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3(p.x / Screen.width, p.y / Screen.height, p.z); }
		public Vector3 ViewportToScreenPoint(Vector3 p) { return new Vector3(p.x * Screen.width, p.y * Screen.height, p.z); }
		public Vector3 ScreenToWorldPoint(Vector3 p) { return ViewportToWorldPoint(ScreenToViewportPoint(p)); }
		public Vector3 WorldToScreenPoint(Vector3 p) { return ViewportToScreenPoint(WorldToViewportPoint(p)); }
		public Ray ViewportPointToRay(Vector3 v) {
			Vector3 near = ViewToLocal(new Vector3(v.x, v.y, nearClipPlane));
			Vector3 far = ViewToLocal(new Vector3(v.x, v.y, nearClipPlane + 1f));
			return new Ray(ToWorld(near), transform.rotation * (far - near));
		}
		public Ray ScreenPointToRay(Vector3 p) { return ViewportPointToRay(ScreenToViewportPoint(p)); }
		/// <summary>
		/// In this stub RenderToCubemap reports success without drawing, and Render does nothing.
		/// Unity renders into the target.
		/// </summary>
		public bool RenderToCubemap(RenderTexture rt, int mask) { return true; }
		public void Render() { }
	}

	public struct RaycastHit
	{
		public Vector3 point, normal;
		public float distance;
		public Vector2 textureCoord;
		/// <summary>
		/// This stub never sets triangleIndex, so it stays 0 for every hit. Unity gives -1 when the
		/// hit collider is not a MeshCollider.
		/// </summary>
		public int triangleIndex;
		public Collider collider { get; internal set; }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
		public Rigidbody rigidbody { get { return collider == null ? null : collider.attachedRigidbody; } }
	}

	public abstract class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
		public Rigidbody attachedRigidbody { get { return GetComponent<Rigidbody>(); } }
		/// The world-space box around the collider.
		public Bounds bounds { get { return WorldBounds(LocalBounds(), transform.localToWorldMatrix); } }
		/// The world box around a local box's eight corners.
		internal static Bounds WorldBounds(Bounds lb, Matrix4x4 m) {
			Bounds b = new Bounds(m.MultiplyPoint3x4(lb.center), Vector3.zero);
			for (int i = 0; i < 8; i++) {
				var c = new Vector3((i & 1) == 0 ? lb.min.x : lb.max.x, (i & 2) == 0 ? lb.min.y : lb.max.y, (i & 4) == 0 ? lb.min.z : lb.max.z);
				b.Encapsulate(m.MultiplyPoint3x4(c));
			}
			return b;
		}
		internal abstract Bounds LocalBounds();
		/// A hit in local space: the distance along the local ray, the point and the normal.
		internal virtual bool LocalRaycast(Vector3 o, Vector3 d, out float t, out Vector3 n, out Vector2 uv) {
			uv = Vector2.zero;
			return RayBox(LocalBounds(), o, d, out t, out n);
		}
		internal static bool RayBox(Bounds b, Vector3 o, Vector3 d, out float t, out Vector3 n) {
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			n = Vector3.zero; Vector3 nmin = Vector3.zero;
			for (int i = 0; i < 3; i++) {
				if (Math.Abs(d[i]) < 1e-9f) {
					if (o[i] < b.min[i] || o[i] > b.max[i]) { t = 0; return false; }
					continue;
				}
				float t1 = (b.min[i] - o[i]) / d[i], t2 = (b.max[i] - o[i]) / d[i];
				var axis = Vector3.zero; axis[i] = 1;
				Vector3 n1 = -axis;
				if (t1 > t2) { float s = t1; t1 = t2; t2 = s; n1 = axis; }
				if (t1 > tmin) { tmin = t1; nmin = n1; }
				tmax = Math.Min(tmax, t2);
			}
			t = tmin >= 0 ? tmin : tmax;
			n = nmin;
			return tmax >= tmin && tmax >= 0;
		}
		public bool Raycast(Ray ray, out RaycastHit hit, float distance) {
			hit = new RaycastHit();
			if (!enabled || !gameObject.activeInHierarchy) return false;
			var inv = transform.worldToLocalMatrix;
			Vector3 o = inv.MultiplyPoint3x4(ray.origin), d = inv.MultiplyVector(ray.direction);
			float t; Vector3 n; Vector2 uv;
			if (!LocalRaycast(o, d, out t, out n, out uv)) return false;
			var m = transform.localToWorldMatrix;
			Vector3 p = m.MultiplyPoint3x4(o + d * t);
			float dist = Vector3.Dot(p - ray.origin, ray.direction);
			if (dist < 0 || dist > distance) return false;
			hit = new RaycastHit { point = p, distance = dist, normal = m.MultiplyVector(n).normalized, collider = this, textureCoord = uv };
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;
		internal override Bounds LocalBounds() { return new Bounds(center, size); }
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;
		public float height = 2f;
		public int direction = 1;
		internal override Bounds LocalBounds() {
			var s = new Vector3(radius * 2, radius * 2, radius * 2);
			s[direction] = Math.Max(height, radius * 2);
			return new Bounds(center, s);
		}
		/// The capsule as the segment along its axis widened by the radius.
		internal override bool LocalRaycast(Vector3 o, Vector3 d, out float t, out Vector3 n, out Vector2 uv) {
			uv = Vector2.zero; n = Vector3.zero; t = 0;
			var axis = Vector3.zero; axis[direction] = 1;
			float half = Math.Max(0, height / 2 - radius);
			Vector3 a = center - axis * half;
			// march along the ray within the bounding box, then refine
			float t0, t1; Vector3 nn;
			if (!RayBox(LocalBounds(), o, d, out t0, out nn)) return false;
			// In this stub the capsule is found by stepping along the ray in steps of radius/16,
			// so the reported distance is only as close as one step. Unity computes the exact
			// intersection.
			float len = d.magnitude, step = radius / 16f / Math.Max(len, 1e-6f);
			for (float s = Math.Max(0, t0); s < t0 + (LocalBounds().size.magnitude * 2 / Math.Max(len, 1e-6f)); s += step) {
				Vector3 p = o + d * s;
				float k = Mathf.Clamp(Vector3.Dot(p - a, axis), 0, half * 2);
				Vector3 q = a + axis * k;
				if ((p - q).sqrMagnitude <= radius * radius) { t = s; n = (p - q).normalized; return true; }
			}
			t1 = 0;
			return false;
		}
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;
		public bool convex;
		internal override Bounds LocalBounds() { return sharedMesh == null ? new Bounds() : sharedMesh.bounds; }
		internal override bool LocalRaycast(Vector3 o, Vector3 d, out float t, out Vector3 n, out Vector2 uv) {
			t = float.PositiveInfinity; n = Vector3.zero; uv = Vector2.zero;
			if (sharedMesh == null) return false;
			var v = sharedMesh.vertices; var tri = sharedMesh.triangles_shared; var uvs = sharedMesh.uv_shared;
			bool hit = false;
			for (int i = 0; i + 2 < tri.Length; i += 3) {
				Vector3 a = v[tri[i]], b = v[tri[i + 1]], c = v[tri[i + 2]];
				Vector3 e1 = b - a, e2 = c - a, p = Vector3.Cross(d, e2);
				float det = Vector3.Dot(e1, p);
				if (Math.Abs(det) < 1e-12f) continue;
				Vector3 s = o - a;
				float u = Vector3.Dot(s, p) / det;
				if (u < 0 || u > 1) continue;
				Vector3 q = Vector3.Cross(s, e1);
				float w = Vector3.Dot(d, q) / det;
				if (w < 0 || u + w > 1) continue;
				float tt = Vector3.Dot(e2, q) / det;
				if (tt < 0 || tt >= t) continue;
				t = tt; hit = true;
				n = Vector3.Cross(e1, e2).normalized;
				if (uvs != null && uvs.Length == v.Length)
					uv = uvs[tri[i]] * (1 - u - w) + uvs[tri[i + 1]] * u + uvs[tri[i + 2]] * w;
			}
			return hit;
		}
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);
		static IEnumerable<Collider> Colliders() {
			return Player.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Collider>()).Where(c => c.enabled);
		}
		public static RaycastHit[] RaycastAll(Ray ray, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
			var hits = new List<RaycastHit>();
			foreach (var c in Colliders()) {
				if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
				RaycastHit h;
				if (c.Raycast(ray, out h, distance)) hits.Add(h);
			}
			return hits.OrderBy(h => h.distance).ToArray();
		}
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
			return RaycastAll(new Ray(origin, direction), distance, layerMask);
		}
		public static bool Raycast(Ray ray, out RaycastHit hit, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
			var all = RaycastAll(ray, distance, layerMask);
			hit = all.FirstOrDefault();
			return all.Length > 0;
		}
		public static bool Raycast(Ray ray, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
			return RaycastAll(ray, distance, layerMask).Length > 0;
		}
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
			return Raycast(new Ray(origin, direction), out hit, distance, layerMask);
		}
		public static Collider[] OverlapSphere(Vector3 p, float radius, int layerMask = -1) {
			return Colliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0).Where(c => {
				var b = c.bounds;
				var q = Vector3.Max(b.min, Vector3.Min(p, b.max));
				return (q - p).sqrMagnitude <= radius * radius;
			}).ToArray();
		}

		/// Moves the non-kinematic bodies: gravity down to the floor at y 0, with damping.
		internal static void Step(float dt) {
			foreach (var body in Player.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Rigidbody>()).ToArray()) {
				if (body.isKinematic) continue;
				if (body.useGravity) body.velocity += gravity * dt;
				body.velocity *= Math.Max(0, 1 - body.drag * dt);
				body.angularVelocity *= Math.Max(0, 1 - body.angularDrag * dt);
				var t = body.transform;
				t.position += body.velocity * dt;
				if (body.angularVelocity.sqrMagnitude > 1e-8f)
					t.rotation = Quaternion.AngleAxis(body.angularVelocity.magnitude * dt * Mathf.Rad2Deg, body.angularVelocity) * t.rotation;
				var col = body.GetComponent<Collider>();
				float bottom = col != null ? col.bounds.min.y : t.position.y;
				// In this stub every body rests on an implicit floor at y 0. Unity has no floor
				// unless a collider provides one.
				if (bottom < 0) {
					t.position += new Vector3(0, -bottom, 0);
					if (body.velocity.y < 0) body.velocity = new Vector3(body.velocity.x * 0.8f, 0, body.velocity.z * 0.8f);
				}
			}
		}
	}

	public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
	public enum RigidbodyConstraints { None = 0, FreezeRotation = 112, FreezeAll = 126 }

	public class Rigidbody : Component
	{
		public Vector3 velocity, angularVelocity;
		public float mass = 1f, drag, angularDrag = 0.05f;
		public bool isKinematic, useGravity = true;
		/// <summary>
		/// In this stub constraints is stored, but Step and the force methods never read it, so
		/// freezing position or rotation has no effect. Unity honours it.
		/// </summary>
		public RigidbodyConstraints constraints;
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
		public void MovePosition(Vector3 p) { transform.position = p; }
		public void MoveRotation(Quaternion q) { transform.rotation = q; }
		public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force) {
			if (isKinematic) return;
			velocity += mode == ForceMode.Force ? f / mass * Time.deltaTime : mode == ForceMode.Acceleration ? f * Time.deltaTime :
				mode == ForceMode.Impulse ? f / mass : f;
		}
		public void AddForceAtPosition(Vector3 f, Vector3 p, ForceMode mode = ForceMode.Force) {
			AddForce(f, mode);
			if (isKinematic) return;
			Vector3 torque = Vector3.Cross(p - transform.position, f);
			angularVelocity += mode == ForceMode.Impulse || mode == ForceMode.VelocityChange ? torque / mass : torque / mass * Time.deltaTime;
		}
		public void AddTorque(Vector3 t) { if (!isKinematic) angularVelocity += t / mass * Time.deltaTime; }
		public void Sleep() { velocity = angularVelocity = Vector3.zero; }
		public void WakeUp() { }
	}

	public sealed class Mesh : Object
	{
		Vector3[] _vertices = new Vector3[0], _normals = new Vector3[0];
		Vector2[] _uv = new Vector2[0], _uv2 = new Vector2[0];
		Color[] _colors = new Color[0];
		int[] _triangles = new int[0];
		public Vector3[] normals { get { return (Vector3[])_normals.Clone(); } set { _normals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])_uv.Clone(); } set { _uv = value == null ? new Vector2[0] : (Vector2[])value.Clone(); } }
		public Vector2[] uv2 { get { return (Vector2[])_uv2.Clone(); } set { _uv2 = value == null ? new Vector2[0] : (Vector2[])value.Clone(); } }
		public int[] triangles { get { return (int[])_triangles.Clone(); } set { _triangles = value == null ? new int[0] : (int[])value.Clone(); } }
		public Bounds bounds;
		public Vector3[] vertices { get { return (Vector3[])_vertices.Clone(); } set { _vertices = (Vector3[])value.Clone(); RecalculateBounds(); } }
		public Color[] colors { get { return (Color[])_colors.Clone(); } set { _colors = value == null ? new Color[0] : (Color[])value.Clone(); } }
		public Color32[] colors32 {
			get { return _colors.Select(c => (Color32)c).ToArray(); }
			set { _colors = value == null ? new Color[0] : value.Select(c => (Color)c).ToArray(); }
		}
		public int vertexCount { get { return _vertices.Length; } }
		/// <summary>
		/// In this stub subMeshCount is always 1 and setting it is ignored. SetTriangles and
		/// GetTriangles ignore the submesh index and use one shared list. Unity keeps a separate
		/// triangle list for each submesh.
		/// </summary>
		public int subMeshCount { get { return 1; } set { } }
		public void Clear() { _vertices = new Vector3[0]; _normals = new Vector3[0]; _uv = new Vector2[0]; _uv2 = new Vector2[0]; _colors = new Color[0]; _triangles = new int[0]; bounds = new Bounds(); }
		public void RecalculateBounds() {
			if (_vertices.Length == 0) { bounds = new Bounds(); return; }
			var b = new Bounds(_vertices[0], Vector3.zero);
			foreach (var v in _vertices) b.Encapsulate(v);
			bounds = b;
		}
		public void RecalculateNormals() {
			var n = new Vector3[_vertices.Length];
			var tri = _triangles;
			for (int i = 0; i + 2 < tri.Length; i += 3) {
				var f = Vector3.Cross(_vertices[tri[i + 1]] - _vertices[tri[i]], _vertices[tri[i + 2]] - _vertices[tri[i]]);
				for (int k = 0; k < 3; k++) n[tri[i + k]] += f;
			}
			_normals = n.Select(v => v.normalized).ToArray();
		}
		public void SetTriangles(int[] t, int submesh) { triangles = t; }
		public int[] GetTriangles(int submesh) { return triangles; }
		internal int[] triangles_shared { get { return _triangles; } }
		internal Vector2[] uv_shared { get { return _uv; } }
		public void MarkDynamic() { }
		public void Optimize() { }
	}

	public class MeshFilter : Component
	{
		Mesh _mesh;
		public Mesh sharedMesh { get { return _mesh; } set { _mesh = value; } }
		/// Like Unity, the first read gives this filter its own copy of a shared mesh.
		bool own;
		public Mesh mesh {
			get {
				if (_mesh == null) { _mesh = new Mesh(); own = true; }
				else if (!own) { _mesh = Object.Instantiate(_mesh); _mesh.name = _mesh.name.Replace("(Clone)", " Instance"); own = true; }
				return _mesh;
			}
			set { _mesh = value; own = true; }
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public bool castShadows, receiveShadows;
		public int sortingOrder;
		public string sortingLayerName = "Default";
		Material[] _materials = new Material[0];
		bool own;
		public Material sharedMaterial { get { return _materials.Length > 0 ? _materials[0] : null; } set { _materials = new[] { value }; own = false; } }
		public Material[] sharedMaterials { get { return _materials; } set { _materials = value; own = false; } }
		public Material material {
			get {
				if (_materials.Length == 0) return null;
				if (!own) { _materials = _materials.Select(m => m == null ? null : new Material(m)).ToArray(); own = true; }
				return _materials[0];
			}
			set { _materials = new[] { value }; own = true; }
		}
		public Material[] materials { get { var m = material; return _materials; } set { _materials = value; own = true; } }
		public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
		public MaterialPropertyBlock propertyBlock { get; private set; }
		public void SetPropertyBlock(MaterialPropertyBlock block) { propertyBlock = block; }
		/// The world box around the mesh.
		public virtual Bounds bounds {
			get {
				var mf = GetComponent<MeshFilter>();
				Mesh mesh = mf != null ? mf.sharedMesh : null;
				return Collider.WorldBounds(mesh != null ? mesh.bounds : new Bounds(), transform.localToWorldMatrix);
			}
		}
	}
	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer { }

	public sealed class MaterialPropertyBlock
	{
		internal readonly Dictionary<string, object> props = new Dictionary<string, object>();
		public void AddColor(string n, Color c) { props[n] = c; }
		public void AddFloat(string n, float f) { props[n] = f; }
		public void Clear() { props.Clear(); }
	}

	/// Text in the world; kept as data.
	public class TextMesh : Component
	{
		public string text = "";
		public Font font;
		public int fontSize;
		public Color color = Color.white;
		public TextAnchor anchor;
		public TextAlignment alignment;
		public float characterSize = 1f;
	}

	public class Shader : Object
	{
		/// <summary>
		/// In this stub Find returns a new shader for any name. Unity returns null when no shader
		/// has that name.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		public Shader shader;
		public int renderQueue = 2000;
		readonly Dictionary<string, object> props = new Dictionary<string, object>();
		public Material(Shader shader) { this.shader = shader; name = shader == null ? "" : shader.name; }
		public Material(Material source) {
			shader = source.shader; renderQueue = source.renderQueue; name = source.name;
			foreach (var p in source.props) props[p.Key] = p.Value;
		}
		public Material(string contents) { shader = new Shader { name = contents }; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return props.TryGetValue("_MainTex_ST", out var v) ? (Vector2)v : Vector2.one; } set { props["_MainTex_ST"] = value; } }
		/// <summary>
		/// In this stub HasProperty is true for every name. Unity checks whether the material's
		/// shader has the property.
		/// </summary>
		public bool HasProperty(string n) { return true; }
		public void SetColor(string n, Color c) { props[n] = c; }
		public Color GetColor(string n) { return props.TryGetValue(n, out var v) && v is Color ? (Color)v : Color.white; }
		public void SetFloat(string n, float f) { props[n] = f; }
		public float GetFloat(string n) { return props.TryGetValue(n, out var v) && v is float ? (float)v : 0f; }
		public void SetTexture(string n, Texture t) { props[n] = t; }
		public Texture GetTexture(string n) { return props.TryGetValue(n, out var v) ? v as Texture : null; }
		public void SetVector(string n, Vector4 v) { props[n] = v; }
		public void SetTextureOffset(string n, Vector2 o) { props[n + "_Offset"] = o; }
		public Vector2 GetTextureOffset(string n) { return props.TryGetValue(n + "_Offset", out var v) ? (Vector2)v : Vector2.zero; }
	}

	public enum TextureWrapMode { Repeat, Clamp }
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public TextureWrapMode wrapMode;
		public FilterMode filterMode = FilterMode.Bilinear;
		public int anisoLevel;
		public Vector2 texelSize { get { return new Vector2(width == 0 ? 0 : 1f / width, height == 0 ? 0 : 1f / height); } }
	}

	public class Texture2D : Texture
	{
		Color[] pixels;
		public TextureFormat format = TextureFormat.RGBA32;
		public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { this.format = format; }
		public Color GetPixel(int x, int y) { return pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
		public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
		public Color[] GetPixels() { return (Color[])pixels.Clone(); }
		public Color[] GetPixels(int x, int y, int w, int h) {
			var res = new Color[w * h];
			for (int j = 0; j < h; j++) for (int i = 0; i < w; i++) res[j * w + i] = GetPixel(x + i, y + j);
			return res;
		}
		public float mipMapBias;
		/// Lays the textures side by side in rows, as a packer would; gives each one's place in uv.
		public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize) {
			var rects = new Rect[textures.Length];
			int x = 0, y = 0, row = 0, w = 0;
			var places = new int[textures.Length, 2];
			for (int i = 0; i < textures.Length; i++) {
				var t = textures[i];
				if (t == null) continue;
				if (x + t.width > maximumAtlasSize) { x = 0; y += row + padding; row = 0; }
				places[i, 0] = x; places[i, 1] = y;
				x += t.width + padding; row = Math.Max(row, t.height); w = Math.Max(w, x);
			}
			width = Math.Max(1, w); height = Math.Max(1, y + row);
			pixels = new Color[width * height];
			for (int i = 0; i < textures.Length; i++) {
				var t = textures[i];
				if (t == null) continue;
				for (int j = 0; j < t.height; j++) for (int k = 0; k < t.width; k++) SetPixel(places[i, 0] + k, places[i, 1] + j, t.GetPixel(k, j));
				rects[i] = new Rect(places[i, 0] / (float)width, places[i, 1] / (float)height, t.width / (float)width, t.height / (float)height);
			}
			return rects;
		}
		public void SetPixels(Color[] c) { pixels = (Color[])c.Clone(); }
		public Color32[] GetPixels32() { return pixels.Select(c => (Color32)c).ToArray(); }
		public void Apply() { }
		public void Apply(bool mip) { }
		public bool LoadImage(byte[] data) {
			var t = FromPng(name, data);
			width = t.width; height = t.height; pixels = t.pixels;
			return true;
		}
		/// Reads the size from the PNG header; the pixels stay white (the art is a blank placeholder).
		internal static Texture2D FromPng(string name, byte[] data) {
			int w = 1, h = 1;
			if (data.Length >= 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G') {
				w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			}
			var t = new Texture2D(w, h) { name = name };
			for (int i = 0; i < t.pixels.Length; i++) t.pixels[i] = Color.white;
			return t;
		}
	}

	public class RenderTexture : Texture
	{
		public int depth;
		public bool isPowerOfTwo, isCubemap;
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
		public bool Create() { return true; }
		public void Release() { }
		public static RenderTexture active { get; set; }
	}

	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum TextAlignment { Left, Center, Right }

	public struct CharacterInfo
	{
		public int index, size;
		public FontStyle style;
		public float width;
		public Rect uv, vert;
		public bool flipped;
	}

	/// The built-in font: each glyph's metrics come from the font size (a wide glyph for CJK text),
	/// so text lays out and reports its size.
	public sealed class Font : Object
	{
		public int fontSize { get; private set; }
		public Material material { get; private set; }
		public static event Action<Font> textureRebuilt;
		internal static Font Builtin(string name) {
			var f = new Font { name = name, fontSize = 16 };
			f.material = new Material(Shader.Find("Font")) { mainTexture = new Texture2D(256, 256) { name = "Font Texture" } };
			return f;
		}
		public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal) { }
		/// <summary>
		/// In this stub HasCharacter is true for any character, and RequestCharactersInTexture does
		/// nothing. Unity checks the font's glyphs.
		/// </summary>
		public bool HasCharacter(char c) { return true; }
		public bool GetCharacterInfo(char ch, out CharacterInfo info, int size = 0, FontStyle style = FontStyle.Normal) {
			if (size == 0) size = fontSize;
			float w = ch > 0x2E80 ? size : ch == ' ' ? size * 0.3f : size * 0.55f;
			info = new CharacterInfo {
				index = ch, size = size, style = style, width = w,
				vert = new Rect(0, 0, w, -size),
				uv = new Rect((ch % 16) / 16f, ((ch / 16) % 16) / 16f, 1 / 16f, 1 / 16f)
			};
			return true;
		}
		internal static void RaiseRebuilt(Font f) { textureRebuilt?.Invoke(f); }
	}

	public enum LightType { Spot, Directional, Point }
	public enum LightShadows { None, Hard, Soft }
	public class Light : Behaviour
	{
		public LightType type = LightType.Point;
		public Color color = Color.white;
		public float intensity = 1f, range = 10f, spotAngle = 30f, shadowStrength = 1f;
		public LightShadows shadows;
		public int cullingMask = -1;
	}

	public class ParticleSystem : Component
	{
		public float startSize = 1f, startLifetime = 5f, startSpeed = 5f, emissionRate = 10f;
		public Color startColor = Color.white;
		public bool loop = true, playOnAwake = true, enableEmission = true;
		public bool isPlaying { get; private set; }
		public int particleCount { get; private set; }
		public void Play() { Play(true); }
		public void Play(bool withChildren) { isPlaying = true; }
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren) { isPlaying = false; }
		public void Clear() { particleCount = 0; }
		/// <summary>
		/// In this stub particleCount only grows through Emit and resets on Clear, and Play emits
		/// nothing. In Unity the count changes as particles are emitted and die.
		/// </summary>
		public void Emit(int count) { particleCount += count; }
		public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color32 color) { particleCount++; }
	}

	public sealed class AudioClip : Object
	{
		public float length { get; private set; }
		public int frequency { get; private set; }
		internal static AudioClip FromWav(string name, byte[] data) {
			int rate = data.Length >= 44 ? BitConverter.ToInt32(data, 24) : 44100;
			int bytes_per_sec = data.Length >= 44 ? BitConverter.ToInt32(data, 28) : 88200;
			return new AudioClip { name = name, frequency = rate, length = bytes_per_sec > 0 ? Math.Max(0, data.Length - 44) / (float)bytes_per_sec : 0 };
		}
	}

	/// Keeps the clip, volume and play state; no sound is played.
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f, pitch = 1f, time;
		public bool loop, playOnAwake = true, mute;
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = clip != null; }
		public void Stop() { isPlaying = false; }
		public void Pause() { isPlaying = false; }
		public void PlayOneShot(AudioClip c) { }
		public void PlayOneShot(AudioClip c, float v) { }
	}

	/// Cloth kept as a mesh that forces push about.
	public class InteractiveCloth : Component
	{
		public Mesh mesh;
		public float thickness, bendingStiffness, stretchingStiffness, damping;
		public bool useGravity = true;
		public Vector3 externalAcceleration, randomAcceleration;
		public void AddForceAtPosition(Vector3 force, Vector3 position, float radius, ForceMode mode = ForceMode.Force) {
			if (mesh == null) return;
			var v = mesh.vertices;
			var local = transform.InverseTransformPoint(position);
			for (int i = 0; i < v.Length; i++)
				if ((v[i] - local).sqrMagnitude <= radius * radius) v[i] += transform.InverseTransformDirection(force) * Time.deltaTime * 0.01f;
			mesh.vertices = v;
		}
	}

	public class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState();
		public Font font;
		public int fontSize;
		public FontStyle fontStyle;
		public TextAnchor alignment;
		public bool wordWrap;
	}
	public class GUIStyleState { public Texture2D background; public Color textColor = Color.black; }

	/// Immediate-mode GUI: nothing is drawn; text areas keep their text.
	public static class GUI
	{
		public static int depth;
		public static Color color = Color.white;
		static string next_name, focused;
		public static void Label(Rect r, Texture t, GUIStyle s) { }
		public static void Label(Rect r, string text) { }
		public static void Label(Rect r, string text, GUIStyle s) { }
		public static void DrawTexture(Rect r, Texture t) { }
		public static string TextArea(Rect r, string text) { return text; }
		public static string TextArea(Rect r, string text, GUIStyle s) { return text; }
		public static string TextField(Rect r, string text) { return text; }
		public static void SetNextControlName(string name) { next_name = name; }
		public static void FocusControl(string name) { focused = name; }
		public static string GetNameOfFocusedControl() { return focused ?? ""; }
	}
}
