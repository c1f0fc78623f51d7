using UnityEngine;

/// <summary>
/// Edits the mesh of the MeshFilter beside it. A mesh handed in through mesh may be shared by
/// other objects, so the first read of mesh after that makes this object's own copy, and the
/// edits never reach the other objects.
/// </summary>
public class MeshHelper : MonoBehaviour {

	public delegate void MultiplyFunc(int idx, ref Vector3 rotate, ref Vector3 pos, ref Vector3 scale, ref Vector2[] uvs);

	Mesh own_mesh;

	MeshFilter filter { get { return GetComponent<MeshFilter>(); } }

	public static MeshHelper Attach(Component component) {
		MeshHelper mh = component.GetComponent<MeshHelper>();
		if(!mh) {
			mh = component.gameObject.AddComponent<MeshHelper>();
		}
		return mh;
	}

	/// <summary>
	/// Null while the filter has no mesh.
	/// </summary>
	public Mesh mesh {
		get {
			Mesh shared = filter.sharedMesh;
			if(shared == null) return null;
			if(shared != own_mesh) {
				own_mesh = Copy(shared);
				filter.sharedMesh = own_mesh;
			}
			return own_mesh;
		}
		set {
			filter.sharedMesh = value;
			own_mesh = null;
		}
	}

	public void Scale(Vector3 scale) {
		Mesh m = mesh;
		Vector3[] vs = m.vertices;
		for(int i=0; i<vs.Length; i++) {
			vs[i] = Vector3.Scale(vs[i], scale);
		}
		m.vertices = vs;
	}

	/// <summary>
	/// Turns the vertices and normals by Euler angles in degrees, about the mesh origin.
	/// </summary>
	public void Rotate(Vector3 euler) {
		Mesh m = mesh;
		Quaternion q = Quaternion.Euler(euler);
		Vector3[] vs = m.vertices;
		for(int i=0; i<vs.Length; i++) {
			vs[i] = q * vs[i];
		}
		m.vertices = vs;
		Vector3[] ns = m.normals;
		for(int i=0; i<ns.Length; i++) {
			ns[i] = q * ns[i];
		}
		m.normals = ns;
	}

	/// <summary>
	/// Gives every vertex the one colour.
	/// </summary>
	public void Color(Color color) {
		Mesh m = mesh;
		Color[] cs = new Color[m.vertices.Length];
		for(int i=0; i<cs.Length; i++) {
			cs[i] = color;
		}
		m.colors = cs;
	}

	/// <summary>
	/// Replaces the mesh with n copies of it in one mesh. For each copy func may set the scale,
	/// then the rotation (Euler degrees), then the offset, and edit the uvs; they start at one,
	/// zero, zero and the mesh's own uvs. Copy idx takes vertices idx*count to (idx+1)*count-1.
	/// </summary>
	public void MultiplyMesh(int n, MultiplyFunc func) {
		Mesh src = mesh;
		Vector3[] svs = src.vertices;
		Vector2[] suvs = src.uv;
		Color[] scs = src.colors;
		Vector3[] sns = src.normals;
		int[] stris = src.triangles;
		int count = svs.Length;

		Vector3[] vs = new Vector3[count * n];
		Vector2[] uvs = new Vector2[count * n];
		Color[] cs = new Color[(scs.Length == count) ? count * n : 0];
		Vector3[] ns = new Vector3[(sns.Length == count) ? count * n : 0];
		int[] tris = new int[stris.Length * n];
		for(int idx=0; idx<n; idx++) {
			Vector3 rotate = Vector3.zero;
			Vector3 pos = Vector3.zero;
			Vector3 scale = Vector3.one;
			Vector2[] cuvs = (Vector2[])suvs.Clone();
			func(idx, ref rotate, ref pos, ref scale, ref cuvs);

			Quaternion q = Quaternion.Euler(rotate);
			for(int i=0; i<count; i++) {
				vs[idx * count + i] = q * Vector3.Scale(svs[i], scale) + pos;
				uvs[idx * count + i] = cuvs[i];
				if(cs.Length != 0) cs[idx * count + i] = scs[i];
				if(ns.Length != 0) ns[idx * count + i] = q * sns[i];
			}
			for(int i=0; i<stris.Length; i++) {
				tris[idx * stris.Length + i] = stris[i] + idx * count;
			}
		}

		Mesh m = new Mesh();
		m.vertices = vs;
		m.uv = uvs;
		m.colors = cs;
		m.normals = ns;
		m.triangles = tris;
		own_mesh = m;
		filter.sharedMesh = m;
	}

	public static Mesh Copy(Mesh src) {
		Mesh dst = new Mesh();
		Copy(src, dst);
		return dst;
	}

	/// <summary>
	/// Overwrites dst with the vertices, normals, uvs, colours and triangles of src.
	/// </summary>
	public static void Copy(Mesh src, Mesh dst) {
		dst.name = src.name;
		dst.vertices = src.vertices;
		dst.normals = src.normals;
		dst.uv = src.uv;
		dst.colors = src.colors;
		dst.triangles = src.triangles;
	}
}
