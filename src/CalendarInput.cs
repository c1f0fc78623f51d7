/*
 * Draws a tiny 10×10 text area every GUI pass and forces focus onto it, keeping the typed text in
 * a field between frames.
 */
using UnityEngine;

public class CalendarInput : MonoBehaviour
{
    public GUIStyle guiStyle;

    private string text = string.Empty;

    void Start()
    {
    }

    void OnGUI()
    {
        Rect noteft_rect = new Rect(0f, 0f, 10, 10);

        GUI.SetNextControlName("ResultNoteTextField");
        text = GUI.TextArea(noteft_rect, text, guiStyle);

        // Focus is set again on every OnGUI call, so the named field keeps keyboard input while
        // this component is active.
        GUI.FocusControl("ResultNoteTextField");
    }
}
