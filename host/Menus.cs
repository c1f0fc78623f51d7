// The rows of the menu screens, built in code as the editor's prefab files held them: the store's
// pack row, the help list row and the detail row that sizes itself to its text.
using UnityEngine;

public static partial class Prefabs
{
	static Transform _storeHMenu, _helpMenu, _detail;

	static partial void RegisterMoreResources() {
		Resources.Register("Menus/StoreHMenu", () => storeHMenu.gameObject);
		Resources.Register("Menus/HelpMenu", () => helpMenu.gameObject);
		Resources.Register("Menus/Detail", () => detail.gameObject);
	}

	/// <summary>
	/// A store row: the pack's title and note, its price on the right and the hint below.
	/// </summary>
	public static Transform storeHMenu {
		get {
			return _storeHMenu ?? (_storeHMenu = Make.Prefab(() => {
				var go = Make.Quad("StoreHMenu", null, Vector3.zero, 3.8f, 0.9f);
				Make.Text("Title", go.transform, new Vector3(-0.4f, 0.2f, -0.01f), 0.22f);
				Make.Text("Note", go.transform, new Vector3(-0.4f, -0.08f, -0.01f), 0.12f);
				Make.Text("Price", go.transform, new Vector3(1.4f, 0.1f, -0.01f), 0.2f);
				Make.Text("Message", go.transform, new Vector3(0, -0.32f, -0.01f), 0.12f);
				go.Add<StoreHMenu>();
				return go;
			}));
		}
	}

	/// <summary>
	/// A help list row: the entry's title only.
	/// </summary>
	public static Transform helpMenu {
		get {
			return _helpMenu ?? (_helpMenu = Make.Prefab(() => {
				var go = Make.Quad("HelpMenu", null, Vector3.zero, 3.8f, 0.6f);
				Make.Text("Title", go.transform, new Vector3(0, 0, -0.01f), 0.22f);
				go.Add<HMenu>();
				return go;
			}));
		}
	}

	/// <summary>
	/// A detail row: title and wrapped note hanging from the top edge; HAutoMenu fits the collider
	/// to them.
	/// </summary>
	public static Transform detail {
		get {
			return _detail ?? (_detail = Make.Prefab(() => {
				var go = Make.Obj("Detail", null, Vector3.zero, typeof(BoxCollider));
				go.GetComponent<BoxCollider>().size = new Vector3(3.8f, 0.8f, 0.01f);
				foreach(var w in new[] { Make.Text("Title", go.transform, Vector3.zero, 0.22f), Make.Text("Note", go.transform, Vector3.zero, 0.14f) }) {
					w.anchor = TextAnchor.UpperCenter;
					w.maxWidth = 3.6f;
				}
				go.Add<HAutoMenu>();
				return go;
			}));
		}
	}
}
