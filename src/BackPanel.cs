/*
 * Shows one card result as a panel that eases open, lays out its title and note text, and lets the
 * body scroll vertically. Start spawns a header under the camera, records the panel's first
 * geometry, then runs Open and the text-drawing coroutine. Close, SecondOpen and the two geometry
 * properties later read these recorded values. Open, Close and SecondOpen each stop any running
 * eases before starting new ones on the collider center and size, so only one pair animates at a
 * time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BackPanel : MonoBehaviour {
  public CardResult card_result;
  public SpreadData.CardPosition card_position;
  public Transform vheader;

  /// <summary>
  /// Running eases on the collider center and width, kept so the next Open, Close or SecondOpen can
  /// stop them first.
  /// </summary>
  EaseFunction center_efunc;
  EaseFunction size_efunc;

  /// <summary>
  /// Geometry captured once in Start after FitCamera, before any easing moves the collider.
  /// </summary>
  Bounds init_bounds;
  Vector3 init_col_size = Vector3.zero;
  Vector2 init_col_center = Vector2.zero;
  Vector3 init_pos = Vector3.zero;

  Transform header;
  Vector2 init_header_size = Vector2.zero;

  void Start() {
    StartCoroutine( "change_render_order" );

    // The header sits one unit forward at unit scale under the camera, so it stays fixed in view
    // while the panel moves.
    header = (Transform) Instantiate( vheader );
    header.parent = CameraFly.Instance.transform;
    header.localPosition = Vector3.forward;
    header.localScale = Vector3.one;
    header.localEulerAngles = Vector3.zero;

		PanelAssistant pa = header.GetComponent<PanelAssistant>();
    pa.FitCamera();
    init_header_size = pa.colliderSize; 
    
    PanelAssistant panel = GetComponent<PanelAssistant>();
    panel.FitCamera();
    // These reads must come before Open, which immediately starts changing the collider center and
    // size.
    init_bounds = panel.ScreenToLocalBounds();
    init_col_size = ((BoxCollider)collider).size;
    init_pos = transform.localPosition;
    init_col_center = panel.colliderCenter;
    Open();
    StartCoroutine( "draw_text" );
  }

  void Open() {
    if (center_efunc) center_efunc.Stop();
    if (size_efunc) size_efunc.Stop();

    PanelAssistant panel = GetComponent<PanelAssistant>();

    Vector2 col_center = panel.colliderCenter;
		// Slides the collider center from one unit above its initial y down to the initial y over
		// one second.
		center_efunc = EaseFunction.Ease( this, delegate( float val ) {
			col_center.y = val;
			panel.colliderCenter = col_center;
		}, init_col_center.y+1f, init_col_center.y, 1f, iTween.EaseType.easeOutQuad );

    Vector3 col_size = panel.colliderSize;
		// Grows the collider width from a tenth of its current value back to the initial width; a
		// width of 4 jumps to 0.4 and then eases to 4.
		size_efunc = EaseFunction.Ease( this, delegate( float val ) {
			col_size.x = val;
			panel.colliderSize = col_size;
		}, col_size.x * 0.1f, init_col_size.x, 1f, iTween.EaseType.easeOutQuad );
  }

  IEnumerator draw_text() {
    Word title_word = transform.FindChild("Body/Title").GetComponent<Word>();
    Word note_word = transform.FindChild("Body/Note").GetComponent<Word>();

    string title_text = card_result.name;
    string subj = string.Empty;
    // Each sub becomes "[sub] ", so two subs give "[a] [b] "; the Substring below cuts the
    // trailing space.
    foreach( string sub in card_result.subs ) {
      subj += "[" + sub + "] ";
    }

    if( 0 < subj.Length ) {
      title_text += "<height=60%>\n\n" + subj.Substring(0, subj.Length-1) + "</height><height=20%>\n\n</height>";
    }

    title_text += "<height=80%>" + card_result.title + "</height><height=50%>\n</height>";
    title_text += "<height=33%>━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━</height>";
    
    // The title is nearly invisible while its first layout is measured; full opacity returns once
    // the scroll handler is installed.
    title_word.opacity = 0.01f;

    string note_text = string.Empty;

    bool rend_sized = false;
    Bounds render_bounds = new Bounds();
    Word.MeshChangeFunc mesh_change = null;
    float rmin_y = 0f;
    
    // One-shot handler that records the rendered title's bottom edge in the parent's space,
    // unsubscribes itself and releases the wait loop below.
    mesh_change += new Word.MeshChangeFunc( delegate( Word cword, Word.RedrawFlag redraw ) {
			render_bounds = cword.renderer.bounds;
      rmin_y = cword.transform.parent.InverseTransformPoint( render_bounds.min ).y;
			title_word.meshChange -= mesh_change;
      rend_sized = true;
    });

    // The handler is attached before the text is assigned, so it catches the mesh rebuild that the
    // assignment causes.
    title_word.meshChange += mesh_change;
    title_word.text = title_text;

    while( !rend_sized ) yield return 0;

    Vector3 npos = note_word.transform.localPosition;
    // Places the note just below the title's bottom edge with a gap of 0.03.
    npos.y = rmin_y - 0.03f;
    note_word.transform.localPosition = npos;
    
    note_text += card_result.note;

    float min_y = 0f;
    Word.MeshChangeFunc mesh_func = null;
    // Records the note's bottom edge in Body space once, to use as the scroll limit; unlike the
    // title, nothing waits for this value.
    mesh_func += new Word.MeshChangeFunc( delegate( Word cword, Word.RedrawFlag redraw ) {
			Bounds bounds = cword.renderer.bounds;
      Vector3 v = transform.FindChild("Body").InverseTransformPoint( bounds.min );
			min_y = v.y;
      note_word.meshChange -= mesh_func;
    });

    note_word.meshChange += mesh_func;
    note_word.text = note_text;

    float init_body_y = transform.FindChild("Body").localPosition.y;
    // Visible height between the bottom of MaskUp and the top of MaskDown, in this panel's local
    // space.
    float body_size_y = transform.InverseTransformPoint( transform.FindChild("MaskUp").renderer.bounds.min ).y;
    body_size_y -= transform.InverseTransformPoint( transform.FindChild("MaskDown").renderer.bounds.max ).y;

    float born_y = init_body_y;
    TouchSide ts = TouchSide.Attach( this );
    ts.OnMove( delegate( TouchSide.Event evt ) {
      Vector3 dv = transform.InverseTransformDirection( evt.frameVector );
      born_y += dv.y;
      
      // Clamps Body between its start y and the point where the note's bottom meets the lower
      // mask; with a start y of 0, min_y of -5 and a visible height of 3, the Body y stays within
      // 0..2.
      if( -min_y -body_size_y + init_body_y < born_y ) born_y = -min_y -body_size_y + init_body_y;
      if( born_y < init_body_y ) born_y = init_body_y;
      
      Vector3 s = transform.FindChild("Body").localPosition;
      s.y = born_y;
      transform.FindChild("Body").localPosition = s;
      return true;
    });

    title_word.opacity = 1f;

		title_word.gameObject.AddComponent<ParticleWord>();
		note_word.gameObject.AddComponent<ParticleWord>();

    Word header_word = header.GetComponentInChildren<Word>();
		header_word.text = card_position.title;
    header_word.opacity = 0f;
    header_word.Fade( 1f, 0.5f );
  }

  /// <summary>
  /// Waits until the end of the first frame, then raises every Body renderer by one sorting order
  /// and sets both edge pieces to order 1.
  /// </summary>
  IEnumerator change_render_order() {
    yield return new WaitForEndOfFrame();
    foreach( Renderer rend in transform.FindChild("Body").GetComponentsInChildren<Renderer>() ) {
      rend.sortingOrder += 1;
    }
    transform.FindChild("BackPanelUp").renderer.sortingOrder = 1;
    transform.FindChild("BackPanelDown").renderer.sortingOrder = 1;
  }

  /// <summary>
  /// Eases the center back to one unit above its initial y and the width out to 2, fades the meshes
  /// and the header, then destroys the header at 0.5 s and the panel at 1 s.
  /// </summary>
  public  void Close() {
    if (center_efunc) center_efunc.Stop();
    if (size_efunc) size_efunc.Stop();

    PanelAssistant panel = GetComponent<PanelAssistant>();

    Vector3 col_center = panel.colliderCenter;
		center_efunc = EaseFunction.Ease( this, delegate( float val ) {
			col_center.y = val;
			panel.colliderCenter = col_center;
		}, col_center.y, init_col_center.y+1f, 1f, iTween.EaseType.easeOutQuad );

    Vector3 col_size = panel.colliderSize;
    float prev = col_size.x;
		size_efunc = EaseFunction.Ease( this, delegate( float val ) {
			col_size.x = val;
			panel.colliderSize = col_size;
		}, prev, 2f, 1f, iTween.EaseType.easeOutQuad );

    MeshAlpha.FadeWithWord( this, 0f, 1f );
    
    Word header_word = header.GetComponentInChildren<Word>();
    header_word.Fade( 0f, 0.5f );
    
    Destroy( header.gameObject, 0.5f );
		Destroy( gameObject, 1f );
  }

  /// <summary>
  /// Raises only the collider center to one unit above its initial y and leaves the width alone;
  /// SecondClose reverses it by replaying Open.
  /// </summary>
  public void SecondOpen() {
    if (center_efunc) center_efunc.Stop();
    if (size_efunc) size_efunc.Stop();

    PanelAssistant panel = GetComponent<PanelAssistant>();

    Vector3 col_center = panel.colliderCenter;
		center_efunc = EaseFunction.Ease( this, delegate( float val ) {
			col_center.y = val;
			panel.colliderCenter = col_center;
		}, col_center.y, init_col_center.y+1f, 1f, iTween.EaseType.easeOutQuad );
  }

  public void SecondClose() {
    Open();
  }

  /// <summary>
  /// Initial panel height minus the collider and header heights, scaled to 90%.
  /// </summary>
  public float card_height {
    get {
      return (init_bounds.size.y - init_col_size.y - init_header_size.y) * 0.9f;
    }
  }

  /// <summary>
  /// x is zero, z is the starting local z, and y is the midpoint of the area below the header, all
  /// taken from values captured in Start.
  /// </summary>
  public Vector3 card_center_in_camera {
    get {
      PanelAssistant ba = GetComponent<PanelAssistant>();
      Rect ssize = ba.ScreenSize();
      float hx = init_bounds.size.y - init_col_size.y;
      float wx = init_col_size.x / ssize.width * ssize.height;
      return new Vector3( 0f, init_bounds.max.y - init_header_size.y/2f - hx/2f, init_pos.z );
    }
  }
}
