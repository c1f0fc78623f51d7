using UnityEngine;

public class FadeInGUI : MonoBehaviour
{

	private Texture2D fadeTexture;
	private GUIStyle backgroundStyle;
	private float alpha = 1.0f;
	private int last_frame = -1;

	void OnGUI()
	{
		if (fadeTexture == null) {
			fadeTexture = new Texture2D(1, 1);
			backgroundStyle = new GUIStyle();
			backgroundStyle.normal.background = fadeTexture;
		}

		// Alpha drops from 1 at 0.4 per second, so the fade lasts 2.5 s before the component
		// destroys itself. OnGUI runs several times a frame; only the first call steps it.
		if (last_frame != Time.frameCount) alpha -= Time.deltaTime * 0.4f;
		last_frame = Time.frameCount;
		alpha = Mathf.Clamp01(alpha);

		if (alpha != 0.0f) {
			Color col = Color.black;
			col.a = alpha;
			fadeTexture.SetPixel(0, 0, col);
			fadeTexture.Apply();
			// A lower depth draws above other OnGUI output.
			GUI.depth = -1000;
			GUI.Label(new Rect(0, 0, Screen.width, Screen.height), fadeTexture, backgroundStyle);
		} else {
			Destroy(fadeTexture);
			Destroy(this);
		}
	}
}
