/*
 * Shrinks the base screen rect by the header and footer heights, each scaled so its collider width
 * spans Screen.width. The rect then starts just above the footer. For example, a 10x1 header
 * collider on a 1080-wide screen takes 108 pixels.
 */
using UnityEngine;

public class HeaderFooterPanelAssistant : AdPanelAssistant {
	public override Rect ScreenSize() {
		Vector2 header_size = Header.Instance.GetComponent<PanelAssistant>().colliderSize;
		Vector2 footer_size = Footer.Instance.GetComponent<PanelAssistant>().colliderSize;
		
		// footer,headerの大きさを画面内にフィットさせる
		header_size *= (1 / header_size.x) * Screen.width;
		footer_size *= (1 / footer_size.x) * Screen.width;
		
		// 左右にheader,footer, 変更しない
	
		Rect rct = base.ScreenSize();
		rct.y += footer_size.y;
		rct.height -= footer_size.y + header_size.y;
		
		return rct;
	}
}
