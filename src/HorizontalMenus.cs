/*
 * Horizontally paged strip of panels placed oneWidth apart from x 0. target_x is the page offset
 * (0, -w, -2w and so on). Update eases scroll_x toward it and Draw shifts the collider centre by
 * -scroll_x. Dragging moves target_x directly, flicks add a velocity-based offset, and release
 * snaps to the nearest page after 0.1 s through GoStep. SendCenter notifies the centred panel and
 * sets the MenuUI side handlers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HorizontalMenus : Selector {

	private bool touch_flag;
	
	protected List<MenuPanel> panels = new List<MenuPanel>();
	public void Add(MenuPanel panel) {
		panels.Add(panel);
	}
	
	public void Insert(int idx, MenuPanel panel) {
		panels.Insert(idx, panel);
	}
	
	public void Remove(MenuPanel panel) {
		panels.Remove(panel);
	}
	
	protected virtual float oneWidth {
		get {
			PanelAssistant pa = GetComponent<PanelAssistant>();
			if(!pa) { return 0; }
			return pa.colliderSize.x;
		}
	}
	
	protected float target_x;
	protected float scroll_x;
	
	
	
	private bool _disabled;
	public bool disabled {
		get { return _disabled; }
		set { _disabled = value; }
	}
	
	protected virtual void SendCenter() {
		if(panels.Count == 0) { return; }
	
		// 中央にいるものの番号
		int sign = target_x < 0 ? -1 : 1;
		// Rounding is done on the absolute value and then negated, because later panels have
		// negative offsets. For example, oneWidth 10 and target_x -26 give cidx 3. The result is
		// then clamped to a valid index.
		int cidx = -sign * Mathf.RoundToInt(sign * target_x / oneWidth);
		if(cidx < 0) { cidx = 0; }
		if(panels.Count - 1 < cidx) { cidx = panels.Count - 1; }
	
		for(int i = 0; i < panels.Count; ++i) {
			if(i != cidx) {
				if(panels[i]) { panels[i].OnUnCenter(); }
			}
		}
		
		if(panels[cidx]) { panels[cidx].OnCenter(); }
	
		// menuuiの設定
		if(cidx == panels.Count - 1) {
			// At the ends the matching side handler is removed, so the arrows cannot page past the
			// first or last panel.
			MenuUI.Instance.on_right = null;
		}
		else {
			MenuUI.Instance.on_right = delegate(TouchSide.Event evt) {
				GoStep(-oneWidth);
				return true;
			};
		}
		
		if(cidx == 0) {
			MenuUI.Instance.on_left = null;
		}
		else {
			MenuUI.Instance.on_left = delegate(TouchSide.Event evt) {
				GoStep(oneWidth);
				return true;
			};
		}
	}
	
	protected void Init() {
		MenuUI.Instance.show = true;
		TouchSide ts = GetComponent<TouchSide>();
		
		ts.OnMove(delegate(TouchSide.Event evt) {
			if(disabled) { return true; }
		
			float move = transform.InverseTransformDirection(evt.frameVector).x;
			target_x += move;
			scroll_x = target_x;
			
			// touch_flag is true only between OnDown and OnUp, so the centre is updated while
			// dragging.
			if(touch_flag) {
				SendCenter();
			}
			
			return true;
		});
		ts.OnFlick(delegate(TouchSide.Event evt) {
			if(disabled) { return true; }
		
			
			float move = transform.InverseTransformDirection(evt.frameVector).x;
			// Frame movement divided by deltaTime and by 10 becomes an extra offset. For example,
			// 0.5 units in 1/60 s adds 3 before rounding to a page.
			GoStep(move / Time.deltaTime / 10);
			return true;
		});
		
		ts.OnDown(delegate(TouchSide.Event evt) {
			if(disabled) { return true; }
		
			target_x = scroll_x;
			touch_flag = true;
			return false;
		});
		ts.OnUp(delegate(TouchSide.Event evt) {
			if(disabled) { return true; }
		
			touch_flag = false;
			// Restarting the coroutine means only the latest release snaps. A touch within 0.1 s
			// sets touch_flag and cancels the snap.
			StopCoroutine("touch_move_reguler");
			StartCoroutine("touch_move_reguler");
			return false;
		});
		
		SendCenter();
	}
	
	IEnumerator touch_move_reguler() {
		yield return new WaitForSeconds(0.1f);
		if(!touch_flag) {
			GoStep(0);
		}
	}
	
	public void GoStep(float plus_idx) {
		// With no PanelAssistant, oneWidth is 0 and paging is skipped, avoiding a division by
		// zero.
		if(oneWidth == 0) { return; }
	
		float width = target_x + plus_idx;
	
		int sign = width < 0 ? -1 : 1;
	
		int idx = -sign * Mathf.RoundToInt(sign * width / oneWidth);
		
		if(idx < 0) { idx = 0; }
		if(panels.Count - 1 < idx) { idx = panels.Count - 1; }
		
		target_x = -idx * oneWidth;
		// Offsets are never positive, so the first panel is the leftmost stop.
		if(0 < target_x) { target_x = 0; }
		
		SendCenter();
	}
	
	public virtual void Draw(float x) {
		PanelAssistant pa = GetComponent<PanelAssistant>();
		if(!pa) { return; }
	
		Vector3 colpos = pa.colliderCenter;
		colpos.x = -x;
		pa.colliderCenter = colpos;
		
		float max_width = oneWidth * panels.Count;
		float curr_x = 0;
		foreach(MenuPanel pnl in panels) {
			Vector3 pos = Vector3.right * curr_x;
			if(pnl) {
				pnl.transform.localPosition = pos;
				pnl.transform.localEulerAngles = Vector3.zero;
			}
			
			curr_x += oneWidth;
		}
	}
	
	private void Update() {
		// Closes deltaTime*5 of the gap each frame, about 8% at 60 fps.
		scroll_x += (target_x - scroll_x) * Time.deltaTime * 5;
	
		Draw(scroll_x);
	}
}
