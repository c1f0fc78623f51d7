// The start: the part of the Unity player that loads the scene "stage" and runs it, and the
// device. Commands come one a line on standard input:
//   tap X Y, drag X1 Y1 X2 Y2, back, type TEXT, pause, resume, wait S, screen
// Screen pixels, y growing upward as in Unity. End of input ends the program.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Host
{
	public static int Main(string[] args) {
		Console.SetOut(new System.IO.StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
		Start();
		string line;
		while((line = Console.ReadLine()) != null) {
			Run(line.Trim());
		}
		return 0;
	}

	/// <summary>
	/// Loads the scene "stage" and runs its first frame.
	/// </summary>
	public static void Start() {
		Prefabs.RegisterResources();
		Stage.Register();
		Player.LoadLevelNow("stage");
		Player.Frame();
	}

	static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

	public static void Run(string line) {
		var cmd = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if(cmd.Length == 0 || cmd[0].StartsWith("#")) { return; }
		switch(cmd[0]) {
		case "tap":
			Input.SetPointer(F(cmd[1]), F(cmd[2]), true);
			Player.Frame();
			Input.SetPointer(F(cmd[1]), F(cmd[2]), false);
			Player.Frame();
			break;
		case "drag": {
			float x1 = F(cmd[1]), y1 = F(cmd[2]), x2 = F(cmd[3]), y2 = F(cmd[4]);
			const int steps = 10;
			for(int i = 0; i <= steps; i++) {
				Input.SetPointer(x1 + (x2 - x1) * i / steps, y1 + (y2 - y1) * i / steps, true);
				Player.Frame();
			}
			Input.SetPointer(x2, y2, false);
			Player.Frame();
			break;
		}
		case "back":
			Input.PressKey(KeyCode.Escape);
			Player.Frame();
			break;
		case "type":
			if(InputField.focused) {
				InputField.focused.text = line.Length > 5 ? line.Substring(5) : "";
			}
			Player.Frame();
			break;
		case "pause":
			Player.Pause(true);
			Player.Frame();
			break;
		case "resume":
			Player.Pause(false);
			Player.Frame();
			break;
		case "wait": {
			int frames = Mathf.CeilToInt(F(cmd[1]) / Player.frameStep);
			for(int i = 0; i < frames; i++) { Player.Frame(); }
			break;
		}
		case "screen":
			PrintScreen();
			break;
		default:
			Console.WriteLine("unknown command: " + cmd[0]);
			break;
		}
	}

	/// <summary>
	/// The header title, then every text shown on the screen with the screen pixel of its middle.
	/// </summary>
	static void PrintScreen() {
		Console.WriteLine("header: " + (Header.Instance ? Header.Instance.title : ""));
		Camera cam = Camera.main;
		foreach(Word word in UnityEngine.Object.FindObjectsOfType<Word>()) {
			if(string.IsNullOrEmpty(word.text) || word.opacity < 0.05f) { continue; }
			Renderer r = word.renderer;
			if(r == null || !r.enabled) { continue; }
			Vector3 p = cam.WorldToScreenPoint(r.bounds.center);
			if(p.z <= 0 || p.x < 0 || p.y < 0 || p.x > Screen.width || p.y > Screen.height) { continue; }
			Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "text \"{0}\" at {1:F0} {2:F0}",
				word.text.Replace("\n", "\\n"), p.x, p.y));
		}
		if(InputField.focused && InputField.focused.gameObject.activeInHierarchy) {
			Console.WriteLine("input \"" + InputField.focused.text + "\"");
		}
		Console.WriteLine("end");
	}
}
