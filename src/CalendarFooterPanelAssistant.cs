/*
 * Gives the screen rectangle left between the footer and the calendar selector by scaling both
 * collider sizes to screen pixels by width; with no selector present it returns the last rectangle
 * computed.
 */
using UnityEngine;

public class CalendarFooterPanelAssistant : AdPanelAssistant {

  Rect old_rect;
  public override Rect ScreenSize() {
    if (!CalendarSelector.Instance) return old_rect;

    Vector2 csize = CalendarSelector.Instance.GetComponent<PanelAssistant>().colliderSize;
    Vector2 fsize = Footer.Instance.GetComponent<PanelAssistant>().colliderSize;
    csize -= Vector2.up * 0.5f;

    csize *= 1f / csize.x * Screen.width;
    fsize *= 1f / fsize.x * Screen.width; 

    Rect rect = base.ScreenSize();
    rect.y += fsize.y;
    rect.height -= fsize.y;

    rect.height -= csize.y;

    old_rect = rect;
    return rect;
  }
}
