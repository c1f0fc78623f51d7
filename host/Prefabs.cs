// The prefabs of the start-up and the menus, built in code as the editor's prefab files held
// them: the title, the menu list and its rows, the scroll border and the dialog.
using UnityEngine;

public static partial class Prefabs
{
	static Transform _title, _hselector, _dialog;

	/// <summary>
	/// The title: curtains that open, the shine, the title text and its lights.
	/// </summary>
	public static Transform title {
		get {
			return _title ?? (_title = Make.Prefab(() => {
				var go = Make.Obj("Title", null, Vector3.zero);
				Make.Obj("Start", go.transform, new Vector3(0, -1, 0));
				Make.Obj("SunShaftsShine", go.transform, new Vector3(0, -2, 2));
				Make.Text("Title", go.transform, new Vector3(0, 0.5f, 2), 0.8f, "Tarot");
				Make.Quad("TitleBackFrare", go.transform, new Vector3(0, 0, 3), 4, 4, false);
				Make.Obj("TitleBackLight", go.transform, new Vector3(0, 0, 3), typeof(ParticleSystem));
				foreach(float x in new[] { -1.5f, 1.5f }) {
					var curtain = Make.Quad("Curtain", go.transform, new Vector3(x, 0, 1), 3, 8);
					curtain.Add<Curtain>();
					var cloth = Make.Obj("Cloth", curtain.transform, Vector3.zero).Add<InteractiveCloth>();
					cloth.mesh = Make.QuadMesh(3, 8);
				}
				Make.Obj("TitleLight", go.transform, new Vector3(0, 2, -2), typeof(Light));
				go.Add<Titles>();
				return go;
			}));
		}
	}

	/// <summary>
	/// The menu list: Born holds the rows, MaskDown hides rows below the list.
	/// </summary>
	public static Transform hselector {
		get {
			return _hselector ?? (_hselector = Make.Prefab(() => {
				var go = Make.Obj("HSelector", null, Vector3.zero, typeof(BoxCollider));
				go.GetComponent<BoxCollider>().size = new Vector3(4f, 6f, 0.01f);
				go.Add<HeaderFooterPanelAssistant>();
				Make.Obj("Born", go.transform, Vector3.zero);
				Make.Quad("MaskDown", go.transform, new Vector3(0, -6, -0.05f), 4, 0.5f, false);
				go.Add<HSelector>();
				return go;
			}));
		}
	}

	/// <summary>
	/// The dialog: its note and the submit and cancel buttons.
	/// </summary>
	public static Transform dialog {
		get {
			return _dialog ?? (_dialog = Make.Prefab(() => {
				var go = Make.Quad("Dialog", null, Vector3.zero, 3.6f, 2.4f);
				Make.Text("Note", go.transform, new Vector3(0, 0.4f, -0.01f), 0.16f);
				Make.Text("SubmitButton", go.transform, new Vector3(0.8f, -0.7f, -0.01f), 0.2f, "", 1.2f);
				Make.Text("CancelButton", go.transform, new Vector3(-0.8f, -0.7f, -0.01f), 0.2f, "", 1.2f);
				go.Add<PanelAssistant>();
				go.Add<Dialog>();
				return go;
			}));
		}
	}

	/// <summary>
	/// Registers the prefabs that Resources.Load asks for by name.
	/// </summary>
	public static void RegisterResources() {
		foreach(string shader in new[] { "Word", "Word-Front", "Word-Lighting", "Word-Lighting-Front" }) {
			Shader s = Shader.Find(shader);
			Resources.Register(shader, () => s);
		}
		Resources.Register("Menus/HMenu", () => hmenu.gameObject);
		Resources.Register("Menus/ScrollBorder", () => scrollBorder.gameObject);
		Resources.Register("Menus/ResultMenu", () => resultMenu.gameObject);
		RegisterMoreResources();
	}
	static partial void RegisterMoreResources();

	static Transform _hmenu, _scrollBorder;

	/// <summary>
	/// A menu row: title and note on a panel whose collider takes the tap.
	/// </summary>
	public static Transform hmenu {
		get {
			return _hmenu ?? (_hmenu = Make.Prefab(() => {
				var go = Make.Quad("HMenu", null, Vector3.zero, 3.8f, 0.8f);
				go.GetComponent<BoxCollider>().center = new Vector3(0, 0, 0);
				Make.Text("Title", go.transform, new Vector3(0, 0.1f, -0.01f), 0.22f);
				Make.Text("Note", go.transform, new Vector3(0, -0.22f, -0.01f), 0.12f);
				go.Add<HMenu>();
				return go;
			}));
		}
	}

	public static Transform scrollBorder {
		get {
			return _scrollBorder ?? (_scrollBorder = Make.Prefab(() => {
				var go = Make.Obj("ScrollBorder", null, Vector3.zero);
				Make.Quad("Line", go.transform, Vector3.zero, 4f, 0.02f, false);
				go.Add<ScrollBorder>();
				return go;
			}));
		}
	}
}
