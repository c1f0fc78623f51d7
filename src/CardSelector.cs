/*
 * Runs the card-kind selection scene. On start it spawns one title per entry of the "cardtitles"
 * resource strings, half a second apart, while anim_rotate orbits the CameraFly around the origin
 * for as long as the selector lives. Tapping a title calls SetFocus, which rearranges the titles,
 * deletes existing shadows with their cards, and runs a two-phase sweep of the camera look target.
 * EaseFunction tweens drive that sweep by writing into shared fields (rotate_speed, end_r,
 * target_r, target_y_deg) that both coroutines read every frame. GoNext logs an analytics event
 * and waits until the chosen kind's cards have finished spawning before advancing StepDirector's
 * step.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class CardSelector : Selector {
	public Transform vtitle;

	List<CardTitle> titles;
	/// <summary>
	/// Set in Awake, so the most recently awoken selector is the one Instance returns.
	/// </summary>
	private static CardSelector me = null;
	Transform camera_target;
	bool started = false;

	public Transform tlight { get; set; }

	public static CardSelector Instance {
		get { return me; }
	}


	EaseFunction rotate_function;
	float rotate_speed = 10;
	public int focus_idx = -1;
	float target_r = 0;
	float target_y_deg = 0;
	EaseFunction target_y_deg_function;
	EaseFunction target_rotate_function;
	EaseFunction target_up_function;
	float end_y = 20;
	EaseFunction end_r_function;
	float end_r = 20;

	void Awake() {
		me = this;
    }

	void Start() {
		Data.player.reserve_stamina = 0;
		Make();
		StartAnim();
	}

	public void Make() {
	}

	public void StartAnim() {
		// The look target rises to y = 6 over 2 s while the titles appear. The coroutine is
		// started by name so end_wait can stop it by name.
		camera_target = CameraFly.Instance.CreateLookTarget(1f);
		iTween.MoveTo(camera_target.gameObject, iTween.Hash("position", Vector3.up * 6, "time", 2f,
		                                                    "easetype", iTween.EaseType.easeOutSine));
		StartCoroutine("start_anim");
	}

	IEnumerator start_anim() {
		transform.localEulerAngles = Vector3.zero;
		tlight = transform.Find("CardSelectorSpotlight");
		// Unparenting keeps the spotlight still while this object moves, which is why end_wait
		// must destroy it separately.
		tlight.parent = null;
		tlight.localScale = Vector3.one;
		// Puts the light on the vertical axis at its current height, pointing straight down.
		tlight.position = Vector3.up * tlight.position.y;
		tlight.eulerAngles = Vector3.right * 90;

		StartCoroutine("anim_rotate");
		titles = new List<CardTitle>();

		ResourceStrings rs = StepDirector.LoadResourceStrings("cardtitles");
		int cnt = 0;

		foreach(ResourceHash rh in rs) {
			Transform ttitle = Instantiate(vtitle) as Transform;
			CardTitle title = ttitle.GetComponent<CardTitle>();
			// The kind comes from the entry's position, so the nth resource hash becomes Kind n
			// and the resource order must match the CardState.Kind order.
			title.kind = (CardState.Kind)(cnt);
			title.hash = rh;
			title.Make();
			ttitle.parent = transform;
			titles.Add(title);
			cnt += 1;
			title.StartAnim();
			yield return new WaitForSeconds(0.5f);
		}
		// Set only after every title exists; until then SetFocus defers through start_focus_wait.
		started = true;
	}

	IEnumerator start_focus_wait(CardState.Kind kind) {
		// Polls once per frame and applies the focus on the first frame after started becomes
		// true.
		while(true) {
			yield return 0;
			if(started) {
				SetFocus(kind);
				break;
			}
		}
	}

	public void SetFocus(CardState.Kind kind) {
		if(!started) {
			// Restarting the waiter means only the last kind requested before start-up is applied.
			StopCoroutine("start_focus_wait");
			StartCoroutine("start_focus_wait", kind);
			return;
		}
		// Refocusing the same kind returns early, so the camera sweep is not restarted.
		if(focus_idx == (int)kind)
			return;
		focus_idx = (int)kind;
		foreach(CardTitle title in titles) {
			title.Focus(kind);
		}
		foreach(GameObject shape in GameObject.FindGameObjectsWithTag("Shadow")) {
			CardShadow shadow = shape.GetComponent<CardShadow>();
			if(shadow) {
				float time = 0.5f + UnityEngine.Random.Range(0f, 0.2f);
				// CardShadow.DeleteOut also deletes the shadow's card, so each focus clears every
				// spawned card over a random 0.5 to 0.7 s.
				shadow.DeleteOut(time);
			}
		}
		StopCoroutine("focus_camera_anim");
		StartCoroutine("focus_camera_anim");
	}

	IEnumerator focus_camera_anim() {
		iTween.Stop(camera_target.gameObject);

		if(rotate_function)
			rotate_function.Stop();
		// Phase one. The orbit speed drops from 120 deg/s to 0 over 6 s, the orbit radius shrinks
		// from 20 to 5, and the target turns once around the camera yaw while moving out to radius
		// 1 and up to y = 16, all over 4 s.
		rotate_function = EaseFunction.Ease(this, delegate(float val) {
			rotate_speed = val;
		}, 120, 0, 6, iTween.EaseType.easeInOutSine);

		if(end_r_function)
			end_r_function.Stop();
		end_r_function = EaseFunction.Ease(this, delegate(float val) {
			end_r = val;
		}, 20, 5, 4, iTween.EaseType.easeInOutSine);

		if(target_y_deg_function)
			target_y_deg_function.Stop();
		target_y_deg_function = EaseFunction.Ease(this, delegate(float val) {
			target_y_deg = val;
		}, target_y_deg, target_y_deg + 360, 4f, iTween.EaseType.linear);

		if(target_rotate_function)
			target_rotate_function.Stop();
		target_rotate_function = EaseFunction.Ease(this, delegate(float val) {
			target_r = val;
		}, target_r, 1, 4f, iTween.EaseType.easeOutSine);

		if(target_up_function)
			target_up_function.Stop();
		// target_y is a local captured by the closures below, so only this coroutine run sees its
		// eased value.
		float target_y = camera_target.position.y;
		target_up_function = EaseFunction.Ease(this, delegate(float val) {
			target_y = val;
		}, target_y, 16f, 4f, iTween.EaseType.easeOutSine);

		float timer = 0;
		while(true) {
			Vector3 pos = camera_target.position;
			// The target sits at yaw now_ydeg + target_y_deg, distance target_r from the y axis
			// and height target_y. The half-way Lerp smooths each frame's jump; after 4 s
			// target_y_deg has gained exactly 360, so it lines up with the camera yaw again.
			Vector3 npos = Quaternion.Euler(new Vector3(0, now_ydeg + target_y_deg, 0)) * Vector3.forward * target_r;
			npos.y = target_y;
			camera_target.position = Vector3.Lerp(pos, npos, 0.5f);
			if(4 <= timer)
				break;
			yield return 0;
			timer += Time.deltaTime;
		}

		// Phase two. Over 4 to 8 s the radius returns to 20, the target turns a further half
		// circle while closing to the axis, and it drops to y = 2.
		end_r_function = EaseFunction.Ease(this, delegate(float val) {
			end_r = val;
		}, end_r, 20, 4, iTween.EaseType.easeInOutSine);
		
		target_y_deg_function = EaseFunction.Ease(this, delegate(float val) {
			target_y_deg = val;
		}, target_y_deg, target_y_deg + 180, 8f, iTween.EaseType.easeInOutQuad);
		
		target_rotate_function = EaseFunction.Ease(this, delegate(float val) {
			target_r = val;
		}, target_r, 0f, 8f, iTween.EaseType.easeInOutQuad);

		target_up_function = EaseFunction.Ease(this, delegate(float val) {
			target_y = val;
		}, target_y, 2f, 4f, iTween.EaseType.easeInOutSine);
		
		timer = 0;
		while(true) {
			Vector3 pos = camera_target.position;
			Vector3 npos = Quaternion.Euler(new Vector3(0, now_ydeg + target_y_deg, 0)) * Vector3.forward * target_r;
			npos.y = target_y;
			camera_target.position = Vector3.Lerp(pos, npos, 0.5f);
			if(8 <= timer)
				break;
			yield return 0;
			timer += Time.deltaTime;
		}
    }

	/// <summary>
	/// Written by anim_rotate and read by focus_camera_anim to place the target relative to the
	/// camera's orbit angle.
	/// </summary>
	float now_ydeg;
	/// <summary>
	/// Guards GoNext so it acts only once.
	/// </summary>
	bool next_flag = false;
	bool ended = false;

	IEnumerator anim_rotate() {
		float time = 0;
		// Starts from the camera's current distance and height so the orbit takes over without a
		// jump.
		float now_r = Camera.main.transform.position.magnitude;
		float r_speed = 5;
		float now_y = CameraFly.Instance.transform.position.y;

		// Yaw of the camera position measured from -z, the same convention used to place the
		// camera below.
		now_ydeg = Quaternion.FromToRotation(-Vector3.forward, CameraFly.Instance.transform.position).eulerAngles.y;
		float end_ydeg = 0;

		Vector3 camera_pos = CameraFly.Instance.transform.position;

		while(true) {
			// Dividing by timeScale keeps the orbit at real-time speed when game time is scaled.
			float real_dtime = Time.deltaTime / Time.timeScale;
			// now_r approaches end_r at 5 per second. end_ydeg gains rotate_speed degrees each
			// second, and now_ydeg trails it with a lerp factor of about 1/60 per frame at 60 fps.
			now_r += (end_r - now_r) * r_speed * real_dtime;
			end_ydeg += rotate_speed * real_dtime;
			now_ydeg = Mathf.Lerp(now_ydeg, end_ydeg, real_dtime);
			now_y = Mathf.Lerp(now_y, end_y, real_dtime);

			// Camera target: angle now_ydeg on a circle of radius now_r, height now_y easing
			// toward 20. It is then smoothed half-way each frame.
			camera_pos = Vector3.Lerp(camera_pos,
			                          Quaternion.Euler(Vector3.up * now_ydeg) * -Vector3.forward * now_r +
			                          Vector3.up * now_y, 0.5f);
			CameraFly.Instance.transform.position = camera_pos;
			yield return 0;
			time += Time.deltaTime;
		}
	}

	public void GoNext() {
		if(next_flag)
			return;
		next_flag = true;
		StartCoroutine("next_wait");

		var ga_tevent = new GoogleAnalytics.GAEvent();
		ga_tevent.category = "cardkind";
		ga_tevent.action = "select";
		string tlabel = string.Empty;
		// The label is "<id>-<title>:" when a category was chosen and is non-null, then "<spread
		// title>:" and the kind name. For example, id 3, title "A", spread "B" and kind Waite give
		// "3-A:B:Waite".
		if(StepDirector.Instance.category_selected) {
			Category tcategory = StepDirector.Instance.category;
			if(tcategory != null)
				tlabel = tcategory.id+"-"+tcategory.title+":";
		}
		tlabel += StepDirector.Instance.spread_data.title + ":";
		ga_tevent.label = tlabel + StepDirector.Instance.kind.ToString();
		GoogleAnalytics.Instance.Add(ga_tevent);
	}

	IEnumerator next_wait() {
		MeshAlpha.FadeWithWord(this, 0, 0.5f);
		while(true) {
			bool ok_flag = false;
			// One frame is yielded per title checked, so a scan over N titles takes N frames plus
			// one.
			foreach(CardTitle title in GetComponentsInChildren<CardTitle>()) {
				// Ready when the chosen kind's major suit has finished spawning and, if miner_type
				// is 1, its minor suits have too.
				if(title.kind == StepDirector.Instance.kind && title.exists_mager) {
					if(StepDirector.Instance.miner_type == 1 && title.exists_miner ||
					   StepDirector.Instance.miner_type == 0) {
						ok_flag = true;
					}
				}
				yield return 0;
			}
			if(ok_flag)
				break;
			yield return 0;
		}
		// ステップを次に進める
		++StepDirector.Instance.step;
    }

	public void AddMiners(CardState.Kind kind) {
		// Only titles of the given kind spawn minor cards.
		foreach(CardTitle title in GetComponentsInChildren<CardTitle>()) {
			if(title.kind == kind)
				title.AddMiners();
		}
	}


	/// <summary>
	/// Only the first call acts. Cards are cleared only while the step is still before
	/// ShuffleFinger, so they remain when the flow moves on.
	/// </summary>
	public override void EndAnim() {
		if(ended)
			return;
		ended = true;
		if(StepDirector.Instance.step < StepDirector.Step.ShuffleFinger) {
			foreach(GameObject shape in GameObject.FindGameObjectsWithTag("Shadow")) {
				CardShadow shadow = shape.GetComponent<CardShadow>();
				if(shadow) {
					float time = 0.5f + UnityEngine.Random.Range(0f, 0.2f);
					shadow.DeleteOut(time);
				}
			}
		}
		// Fades every mesh and word to 0 over 0.5 s, matching the delayed destroy in end_wait.
		MeshAlpha.FadeWithWord(this, 0, 0.5f);
		StartCoroutine("end_wait");
	}

	IEnumerator end_wait() {
		// Stopping every named coroutine first keeps none of them touching camera_target or the
		// spotlight once they are gone.
		StopCoroutine("start_focus_wait");
		StopCoroutine("start_anim");
		StopCoroutine("anim_rotate");
		StopCoroutine("focus_camera_anim");
		Destroy(tlight.gameObject);
		Destroy(gameObject, 0.5f);
		yield break;
	}
}
