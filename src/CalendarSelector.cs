/*
 * Horizontal calendar with one month panel for each month between the earliest and latest recorded
 * results, plus a history list that opens for a date. Start builds the panels oldest first and
 * scrolls to the month stored in the director. OpenHistory spawns the list on the camera, routes
 * the footer's back button to CloseHistory, disables paging and raises the collider; CloseHistory
 * undoes these steps. Collider centers use 100 units up to mean not yet captured.
 */
using UnityEngine;
using System.Collections;
using System;  
using System.Collections.Generic;

public class CalendarSelector : HorizontalMenus {
	public Transform vcalendarpanel;
	public Transform vcalendarhistoryhselector;

	int panel_length;
  int max_year;
  int max_month;
  int min_year;
  int min_month;

	EaseFunction panelup_func;
	EaseFunction panelup_func2;
  EaseFunction escape_anim;
  protected bool ended = false;

  Vector3 init_colider_center = Vector3.up * 100f;
  Vector3 up_colider_center = Vector3.up * 100f;

  
  static CalendarSelector me = null;
  public static CalendarSelector Instance {
    get {
      return me;
    }
  }

  void Awake() {
    me = this;
  }

	void Start() {
    MenuUI.Instance.downMode = true;

    int set = 0;
    panel_length = ResultListP.Instance.YearMonthRange( out min_year, out min_month, out max_year, out max_month );
    // The loop runs from -panel_length to 0, giving panel_length+1 panels from the oldest month up
    // to the latest.
    for( int i = -panel_length; i <= 0; i++ ) {
      // Months are counted as year*12+month so the offset carries across years: latest year 10,
      // month 2 and i = -3 give 122, then (122-3-1)/12 = 9 and (118%12)+1 = 11, which is year 9,
      // month 11.
      int total_month = max_year*12 + max_month;
      int year = (total_month +i-1) / 12;
      int month = ((total_month +i-1) % 12)+1;
      Add( CreatePanel( year, month ) );
      if( StepDirector.Instance.calendar_year == year && StepDirector.Instance.calendar_month == month ) {
        set = i;
      }
    }
    // Scrolls to the panel matching the stored year and month; when none matches, set stays 0 and
    // the last (latest) panel is shown.
    scroll_x = target_x = -((panels.Count-1)+set)*oneWidth;
    
    GoStep( 0f );
    
    Init();
  }

	CalendarPanel CreatePanel( int year, int month ) {
		Transform newpanel = (Transform) Instantiate( vcalendarpanel );
		CalendarPanel panel = newpanel.GetComponent<CalendarPanel>();
    panel.year = year;
    panel.month = month;

		newpanel.parent = transform;
		newpanel.localPosition = Vector3.zero;
		newpanel.localEulerAngles = Vector3.zero;
    return panel;
	}

  public void OpenHistory( DateTime date, List<ResultSpreadP> results ) {
    MenuUI.Instance.on_left = null;
    MenuUI.Instance.on_right = null;
    MenuUI.Instance.show = false;
    

    Transform newpanel = (Transform) Instantiate( vcalendarhistoryhselector );
    newpanel.parent = Camera.main.transform;
    newpanel.localPosition = Vector3.forward;
    newpanel.localEulerAngles = Vector3.zero;
    
    
		Footer.Instance.hook_back_touch = delegate( TouchSide.Event evt) {
      CloseHistory();
      return true;
    };

    CalendarHistoryHSelector th = newpanel.GetComponent<CalendarHistoryHSelector>();
    th.dt = date;
    th.results = results;
		disabled = true;

    // A nonzero saved scroll is passed on and then cleared, so it is applied only once.
    if( StepDirector.Instance.calendar_scroll_y != 0f ) {
      th.SetScrollY( StepDirector.Instance.calendar_scroll_y );
    }
    StepDirector.Instance.calendar_scroll_y = 0f;

    PanelUp( true );
  }

  /// <summary>
  /// Eases the collider center y back to the resting value, or to a raised value when up_flag is
  /// set. The raised value is computed once by fitting the panel top-aligned and measuring how far
  /// its position shifts from the centered fit.
  /// </summary>
  void PanelUp( bool up_flag ) {

    BoxCollider bcol = (BoxCollider) collider;
    if( init_colider_center == Vector3.up*100f ) {
      init_colider_center = bcol.center;
    }

    
    Vector3 center = transform.localPosition;
    float to_center_y = init_colider_center.y;
    if( up_flag ) {
      if( up_colider_center == Vector3.up*100f ) {
        PanelAssistant pa = GetComponent<PanelAssistant>();
        pa.vertical = PanelAssistant.Vertical.UP;
        pa.FitCamera();
        Vector3 center2 = transform.localPosition;
        pa.vertical = PanelAssistant.Vertical.CENTER;
        pa.FitCamera();
        Vector3 shift = center - center2;
        up_colider_center = init_colider_center + shift;
      }
      to_center_y = up_colider_center.y;
    } 

    if( panelup_func ) {
      panelup_func.Stop();
    }
    panelup_func = EaseFunction.Ease( this, delegate( float val ) {
      Vector3 pc = bcol.center;
      pc.y = val;
      bcol.center = pc;
    }, bcol.center.y, to_center_y, 1f, iTween.EaseType.easeOutQuad );
  }
  /// <summary>
  /// Out drops the collider center y to -6 over 0.8 s; back restores the raised center over 1.2 s,
  /// so it relies on PanelUp(true) having set that value.
  /// </summary>
  public void Escape( bool out_flag ) {

    Vector3 center = ((BoxCollider)collider).center;
    if( init_colider_center == Vector3.up*100f ) {
      init_colider_center = center;
    }

    if( escape_anim ) {
      escape_anim.Stop();
    }

    if( out_flag ) {
      escape_anim = EaseFunction.Ease( this, delegate( float val ) {
        center.y = val;
        ((BoxCollider)collider).center = center;
      }, center.y, -6f, 0.8f, iTween.EaseType.easeInCirc );
    } else {
      escape_anim = EaseFunction.Ease( this, delegate( float val ) {
        center.y = val;
        ((BoxCollider)collider).center = center;
      }, center.y, up_colider_center.y, 1.2f, iTween.EaseType.easeOutCirc );
    }
  }

  public void CloseHistory() {
    Footer.Instance.hook_back_touch = null;
    MenuUI.Instance.show = true;
    
    CalendarHistoryHSelector.Instance.EndAnim();
    
    PanelUp( false );

    // Every month panel is re-emitted, then paging is enabled again and the view recentered.
    foreach( MenuPanel panel in panels ) {
      ((CalendarPanel)panel).EmitMe( Vector3.zero );
    }
    disabled = false;
    SendCenter();
  }

  /// <summary>
  /// The ended flag makes repeated calls start the exit only once; the panels animate out and the
  /// object is destroyed after one second.
  /// </summary>
  public override void EndAnim() {
    if( ended ) return;
    ended = true;
    MenuUI.Instance.downMode = false;
    StartCoroutine( "end_anim" );
  }

  IEnumerator end_anim() {
    StopCoroutine( "start_anim" );
    MenuUI.Instance.on_left = null;
    MenuUI.Instance.on_right = null;
    MenuUI.Instance.show = false;
    
    foreach( MenuPanel panel in panels ) {
      ((CalendarPanel)panel).EndAnim();
    }

    yield return new WaitForSeconds( 1f );
    Destroy( gameObject );
  }
}
