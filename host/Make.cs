// The host's builders for the scene's objects and prefabs: what the Unity editor's scene and
// prefab files held (child names, components, colliders, layers, tags, serialized fields).
using System;
using UnityEngine;

public static class Make
{
	/// <summary>
	/// A GameObject under parent at the local position, with the components given.
	/// </summary>
	public static GameObject Obj(string name, Transform parent, Vector3 pos, params Type[] components) {
		var go = new GameObject(name, components);
		if(parent != null) { go.transform.SetParent(parent, false); }
		go.transform.localPosition = pos;
		return go;
	}

	public static T Add<T>(this GameObject go) where T : Component {
		return go.AddComponent<T>();
	}

	/// <summary>
	/// A flat w by h rectangle in the x-y plane facing -z, white, with uv and vertex colours.
	/// </summary>
	public static Mesh QuadMesh(float w, float h) {
		var mesh = new Mesh { name = "Quad" };
		mesh.vertices = new[] {
			new Vector3(-w / 2, -h / 2, 0), new Vector3(w / 2, -h / 2, 0),
			new Vector3(-w / 2, h / 2, 0), new Vector3(w / 2, h / 2, 0)
		};
		mesh.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
		mesh.colors = new[] { Color.white, Color.white, Color.white, Color.white };
		mesh.triangles = new[] { 0, 2, 1, 2, 3, 1 };
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		return mesh;
	}

	/// <summary>
	/// A w by h panel: mesh, renderer with its own material and, unless collider is false, a thin
	/// BoxCollider of the same size.
	/// </summary>
	public static GameObject Quad(string name, Transform parent, Vector3 pos, float w, float h, bool collider = true) {
		var go = Obj(name, parent, pos, typeof(MeshFilter), typeof(MeshRenderer));
		go.GetComponent<MeshFilter>().sharedMesh = QuadMesh(w, h);
		go.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Transparent")) { name = name };
		if(collider) {
			go.Add<BoxCollider>().size = new Vector3(w, h, 0.01f);
		}
		return go;
	}

	/// <summary>
	/// A text (the app's Word) with a line height in world units. With a collider it can be
	/// tapped: the box is w by the line height, a line below the origin where the glyphs sit.
	/// </summary>
	public static Word Text(string name, Transform parent, Vector3 pos, float height, string text = "", float w = 0) {
		var go = Obj(name, parent, pos);
		var word = go.Add<Word>();
		word.height = height;
		word.anchor = TextAnchor.MiddleCenter;
		word.alignment = TextAlignment.Center;
		word.text = text;
		if(w > 0) {
			var box = go.Add<BoxCollider>();
			box.size = new Vector3(w, height * 1.5f, 0.01f);
			box.center = Vector3.down * height;
		}
		return word;
	}

	/// <summary>
	/// A prefab: made outside the scene and never awoken, as an asset is.
	/// </summary>
	public static Transform Prefab(Func<GameObject> make) {
		return Player.Prefab(make).transform;
	}

	public static Light Spot(string name, Transform parent, Vector3 pos) {
		var l = Obj(name, parent, pos, typeof(Light)).GetComponent<Light>();
		l.type = LightType.Spot;
		l.transform.localEulerAngles = new Vector3(90, 0, 0);
		return l;
	}
}
