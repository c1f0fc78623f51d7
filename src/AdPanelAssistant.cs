/*
 * Works out an ad strip height in pixels once and caches it, then gives panels the screen rect
 * that starts below that strip.
 */
using UnityEngine;

public class AdPanelAssistant : PanelAssistant {

	static float cached_ad_height = -1f;	
	public static float AD_HEIGHT {
		get {
			if(0 <= cached_ad_height) return cached_ad_height;
			float height = 0.085f*Screen.height;
			float dpi = Screen.dpi;
				
			if( dpi != 0 ) {
				height = 50 * (dpi/160);
				int[] dpis = new int[] { 120, 160, 240, 320, 480 };
				float[] scales = new float[] { 0.75f, 1f, 1.5f, 2f, 3f };

				int index = dpis.Length-1;
				for(int i=0; i<dpis.Length; i++) {
					if(dpi<=dpis[i]) {
						index = i;
						break;
					}
				}
				// Drops to smaller scales while the screen is narrower than 320 times the scale:
				// dpi 300 picks 2, and a 600-pixel-wide screen falls back to 1.5, so the height is
				// 75.
				while(Screen.width<320*scales[index]) {
					index--;
					if(index<=0) {
						index=0;
						break;
					}
				}
				height = scales[index] * 50;
			}
			
			cached_ad_height = height;
			return height;
		}
	}
	
	public override Rect ScreenSize() {
		return new Rect(0, 0+AD_HEIGHT, Screen.width, Screen.height-AD_HEIGHT);
	}
}
