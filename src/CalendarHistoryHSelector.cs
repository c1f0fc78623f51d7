/*
 * Lists the saved results for one calendar date as menu rows and handles replaying or editing an
 * entry. Building the rows clears the director's current spread and category, and each row stores
 * its list index for the touch handlers. Replay hands the result, date and scroll position to the
 * director before ending. Edit opens an input panel, saves the new text and rebuilds that row.
 */
using UnityEngine;
using System;  
using System.Collections.Generic;

public class CalendarHistoryHSelector : HSelector {
  public DateTime dt;
  public List<ResultSpreadP> results;
  public Transform vcarendarinput;

  CalendarInput carendarinput;

  EaseFunction escape_anim;
  /// <summary>
  /// Marker value meaning the resting center is not captured yet; the first call to Escape records
  /// the real center.
  /// </summary>
  Vector3 init_colider_center = Vector3.up * 100f;
  
  static CalendarHistoryHSelector me = null;
  public static CalendarHistoryHSelector Instance {
    get {
      return me;
    }
  }

  void Awake() {
    me = this;
  }
  
  public void SetScrollY( float y ) {
    scroll_y = y;
  }

	protected override List<ResourceHash> GetResourceHashes() {
    StepDirector.Instance.result_spread = null;
    StepDirector.Instance.event_type = 0;
    StepDirector.Instance.category = null;
    StepDirector.Instance.subcategory = null;

    int i = 0;

		List<ResourceHash> list = new List<ResourceHash>();
    foreach( ResultSpreadP result in results ) {
			ResourceHash addrow = new ResourceHash();
			// The row index is stored as a string, and the touch handlers parse it back to index
			// results.
			addrow["idx"] = "" + i;
      addrow["title"] = result.spread_data.title + "\n<height=60%>" + result.localDatetime.ToString( "yyyy/MM/dd HH:mm" ) + "</height>";
      addrow["note"] = result.text;
			addrow["result_id"] = result.id.ToString();
			list.Add( addrow );
			i++;
		}
		return list;
	}

	protected override bool forceBorder {
		get {
			return true;
		}
	}

  /// <summary>
  /// True slides the collider center x to -3 with an ease-in; false returns it to the recorded
  /// center x with an ease-out, both over one second.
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
        center.x = val;
        ((BoxCollider)collider).center = center;
      }, center.x, -3f, 1f, iTween.EaseType.easeInCirc );
    } else {
      escape_anim = EaseFunction.Ease( this, delegate( float val ) {
        center.x = val;
        ((BoxCollider)collider).center = center;
      }, center.x, init_colider_center.x, 1f, iTween.EaseType.easeOutCirc );
    }
  }

  public override void OnTouch( HMenu menu ) {
  }

  public void OnTouchReplay( HMenu menu ) {
    if( ended ) return;

    int idx = menu.hash.Int("idx");
    ResultSpread result = results[idx];

    StepDirector.Instance.result_spread = result;
    StepDirector.Instance.step = StepDirector.Step.OpenHistorySpread;
    
    // The date parts and the scroll offset are saved so that the calendar can reopen at the same
    // day and position.
    StepDirector.Instance.calendar_year = dt.Year;
    StepDirector.Instance.calendar_month = dt.Month;
    StepDirector.Instance.calendar_day = dt.Day;
    StepDirector.Instance.calendar_scroll_y = scroll_y;

    Debug.Log( "PutResultId:" + result.id + ", " + result.localDatetime );
    
    EndAnim();
  }

  
	public void OnTouchEdit( HMenu menu ) {
		if( ended ) return;
    int idx = menu.hash.Int("idx");
		long result_id = long.Parse( menu.hash["result_id"] );
    
    
		Transform newselector = (Transform) Instantiate( vcarendarinput );
		newselector.parent = transform;

    MessageInput.Instance.text = results[idx].text;
    // On submit, saves the text to the result, then replaces the row with a newly built menu that
    // carries the updated hash, and resizes the list.
    MessageInput.Instance.submitCallback = delegate( string text ) {
      results[idx].text = text;
      results[idx].Save();
      
      menu.hash["note"] = text;
      HMenu nmenu = CreateMenu();
      nmenu.hash = menu.hash;
      nmenu.Make();
      menus[idx] = nmenu;
      Destroy( menu.gameObject );
      ResizeMenus();
    };
    // Both this list and the calendar slide out while the input is shown.
    Escape( true );
    CalendarSelector.Instance.Escape( true );
	}
}
