// Stand-in for the Unity engine's UI (UnityEngine.UI): InputField, Text and CanvasRenderer, kept
// as data. The host types into the focused InputField.
namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
		public CanvasRenderer canvasRenderer { get { return GetComponent<CanvasRenderer>(); } }
	}

	public class Text : Graphic
	{
		public string text = "";
		public int fontSize = 14;
		public Font font;
	}

	public class CanvasRenderer : Component
	{
		float alpha = 1f;
		public void SetAlpha(float a) { alpha = a; }
		public float GetAlpha() { return alpha; }
	}

	public class Selectable : MonoBehaviour
	{
		public bool interactable = true;
		public virtual void Select() { }
	}

	public class InputField : Selectable
	{
		/// The field that ActivateInputField last focused (the device types into it).
		public static InputField focused { get; private set; }
		public Text textComponent;
		public Graphic placeholder;
		public int characterLimit;
		string _text = "";
		public string text {
			get { return _text; }
			set {
				_text = value ?? "";
				if (textComponent != null) textComponent.text = _text;
				if (placeholder != null) placeholder.enabled = _text.Length == 0;
			}
		}
		public bool isFocused { get { return focused == this && this && gameObject.activeInHierarchy; } }
		public void ActivateInputField() { focused = this; }
		public void DeactivateInputField() { if (focused == this) focused = null; }
		public override void Select() { focused = this; }
	}
}
