// The scene "stage", built in code as the Unity editor's scene file held it: the camera, the
// director with its prefabs, header, footer, arrows, floor, light, the data and purchase objects
// and the loading screen. Prefabs are built once and kept, as assets are.
using UnityEngine;

public static partial class Stage
{
	public static void Register() {
		Player.RegisterLevel("stage", Build);
	}

	/// <summary>
	/// Screens sit this far in front of the camera; PanelAssistant fits them to the screen.
	/// </summary>
	const float PANEL_DEPTH = 9f;

	static void Build() {
		var cam_go = Make.Obj("Main Camera", null, new Vector3(0, 5, -20), typeof(Camera));
		cam_go.tag = "MainCamera";
		Camera cam = cam_go.GetComponent<Camera>();
		cam.fieldOfView = 60f;
		cam_go.Add<AudioSource>();
		cam_go.Add<CameraFly>();
		cam_go.Add<SunShafts>().enabled = false;
		cam_go.Add<BloomAndLensFlares>().enabled = false;

		var light = Make.Obj("MainDirectionalLight", null, new Vector3(0, 10, 0), typeof(Light));
		light.GetComponent<Light>().type = LightType.Directional;
		light.transform.localEulerAngles = new Vector3(50, 0, 0);
		light.Add<MainDirectionalLight>();

		var floor = Make.Quad("Floor", null, Vector3.zero, 100f, 100f);
		floor.transform.localEulerAngles = new Vector3(90, 0, 0);
		floor.layer = LayerMask.NameToLayer("Floor");
		floor.Add<Floor>().lowspec_material = new Material(Shader.Find("Diffuse")) { name = "FloorLow" };

		Header(cam_go.transform);
		Footer(cam_go.transform);
		MenuUI(cam_go.transform);

		Make.Obj("DataIniter", null, Vector3.zero).Add<DataIniter>();
		Make.Obj("ResultListConvert", null, Vector3.zero).Add<ResultListConvert>();
		Make.Obj("PurchaseDirector", null, Vector3.zero).Add<PurchaseDirector>();

		var loading = Make.Quad("Loading", cam_go.transform, new Vector3(0, 0, PANEL_DEPTH), 6f, 10f);
		loading.Add<Loading>();
		Make.Text("Title", loading.transform, new Vector3(0, 0, -0.01f), 0.3f, "Loading");

		var sd = Make.Obj("StepDirector", null, Vector3.zero).Add<StepDirector>();
		sd.vtitle = Prefabs.title;
		sd.vhselector = Prefabs.hselector;
		sd.vdialog = Prefabs.dialog;
		SetReadingPrefabs(sd);
		SetCalendarPrefabs(sd);
	}

	static partial void SetReadingPrefabs(StepDirector sd);
	static partial void SetCalendarPrefabs(StepDirector sd);

	/// <summary>
	/// The header band at the top of the screen: the step's title and note.
	/// </summary>
	static void Header(Transform cam) {
		var go = Make.Obj("Header", cam, new Vector3(0, 0, PANEL_DEPTH), typeof(BoxCollider));
		go.GetComponent<BoxCollider>().size = new Vector3(4f, 0.7f, 0.01f);
		go.Add<PanelAssistant>().vertical = PanelAssistant.Vertical.UP;
		go.Add<Header>();
		Make.Text("Title", go.transform, new Vector3(0, 0.12f, 0), 0.25f);
		Make.Text("Note", go.transform, new Vector3(0, -0.2f, 0), 0.12f);
	}

	/// <summary>
	/// The footer band above the ad: Back on the left, Next on the right. Its collider's centre
	/// sits above the band by half the rest of the screen, so FitCamera's centring lays the band
	/// at the bottom.
	/// </summary>
	static void Footer(Transform cam) {
		var go = Make.Obj("Footer", cam, new Vector3(0, 0, PANEL_DEPTH), typeof(BoxCollider));
		var box = go.GetComponent<BoxCollider>();
		box.size = new Vector3(4f, 0.6f, 0.01f);
		float rest = 4f * (Screen.height - AdPanelAssistant.AD_HEIGHT) / Screen.width;
		box.center = new Vector3(0, rest / 2 - 0.3f, 0);
		go.Add<AdPanelAssistant>();
		go.Add<Footer>();
		Make.Text("NextButton", go.transform, new Vector3(1.4f, 0, -0.01f), 0.22f, "", 1.1f);
		Make.Text("BackButton", go.transform, new Vector3(-1.4f, 0, -0.01f), 0.22f, "", 1.1f);
	}

	/// <summary>
	/// The arrows that turn carousels, on the sides of the space between header and footer.
	/// </summary>
	static void MenuUI(Transform cam) {
		var go = Make.Obj("MenuUI", cam, new Vector3(0, 0, PANEL_DEPTH), typeof(BoxCollider));
		go.GetComponent<BoxCollider>().size = new Vector3(4f, 4f, 0.01f);
		go.Add<HeaderFooterPanelAssistant>();
		foreach(var arrow in new[] { new { n = "LeftArrow", p = new Vector3(-1.7f, 0, -0.02f) }, new { n = "RightArrow", p = new Vector3(1.7f, 0, -0.02f) },
			new { n = "UpArrow", p = new Vector3(0, 1.7f, -0.02f) }, new { n = "DownArrow", p = new Vector3(0, -1.7f, -0.02f) } }) {
			var a = Make.Quad(arrow.n, go.transform, arrow.p, 0.5f, 0.5f);
			a.Add<ParticleSystem>();
			a.Add<TouchSide>();
		}
		go.Add<MenuUI>();
	}
}
