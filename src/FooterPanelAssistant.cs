/*
 * Shrinks the base screen rect by the footer's height, after scaling the footer's collider so its
 * width equals the screen width.
 */
using UnityEngine;

public class FooterPanelAssistant : AdPanelAssistant {

	public override Rect ScreenSize() {
		var footer_size = Footer.Instance.GetComponent<PanelAssistant>().colliderSize;
		footer_size *= 1f/footer_size.x * Screen.width;
		var rect = base.ScreenSize();	
		rect.y += footer_size.y;
		rect.height -= footer_size.y;
		return rect;
	}
}
