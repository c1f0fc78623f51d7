/*
 * Lays out one month as a calendar panel. When the panel is centred, Create builds the grid-line
 * mesh and title once. OnCenter then creates a CalendarDay for each day, fills in that day's
 * result ids and fades the panel in. OnUnCenter and EndAnim fade the days and title out. The
 * wait_and_fade coroutine is always started by name, so each new one can stop the one before it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class CalendarPanel : MenuPanel {
	private const float BORDER_SIZE = 0.12f;

	public Transform vday;

	public int year;
	public int month;

	DateTime first_dt;
	int day_of_month;
	int first_week;
	int span_weeks;
	Mesh init_mesh;
	float opacity_per;
	bool centerd;
	bool created;
	protected bool ended;

	public List<long> GetList() {

		return ResultListP.Instance.GetList(year, month);
	}

	void Start() {
		EmitMe(Vector3.zero);
	}

	/// <summary>
	/// Moves opacity_per a fraction (deltaTime / max_time) of the remaining distance toward the
	/// target each frame. It runs for max_time seconds (2 s in, 0.7 s out) and then snaps every
	/// vertex alpha to the exact target.
	/// </summary>
	IEnumerator wait_and_fade(bool vec_opacity) {
		MeshHelper mh = MeshHelper.Attach(this);
		mh.Color(Color.white);

		Color32[] cs = mh.mesh.colors32;

		float max_time = 2f;
		if (!vec_opacity) {
			max_time = 0.7f;
		}

		float mopacity = 1f;
		if (!vec_opacity) {
			mopacity = 0f;
		}

		float start_opacity_per = opacity_per;

		float timer = 0f;
		while (true) {
			// This step shrinks as it nears the target and never reaches it on its own; the final
			// loop after the break sets the exact end value.
			opacity_per = (mopacity - opacity_per) * (Time.deltaTime / max_time) + opacity_per;

			if (opacity_per < 0) {
				opacity_per = 0f;
			} else if (1 < opacity_per) {
				opacity_per = 1f;
			}

			byte bopacity = (byte)(opacity_per * 255f);
			for (int ii = 0; ii < cs.Length; ii++) {
				cs[ii].a = bopacity;
			}
			mh.mesh.colors32 = cs;

			if (max_time <= timer) {
				break;
			}

			timer += Time.deltaTime;

			yield return 0;
		}

		byte bopacitye = (byte)(mopacity * 255f);
		for (int ii = 0; ii < cs.Length; ii++) {
			cs[ii].a = bopacitye;
		}
		mh.mesh.colors32 = cs;

	}

	// CalendarDayをメッシュで作りつつ
	public override void OnCenter() {
		// Guard so repeated centring doesn't create a second set of day cells.
		if (centerd) {
			return;
		}
		centerd = true;
		renderer.enabled = true;
		Create();

		EmitMe(Vector3.zero);

		Word word = transform.FindChild("Title").GetComponent<Word>();
		word.FadeStop();
		word.opacity = 1;
		word.AllReDraw();

		ParticleWord mp = word.gameObject.AddComponent<ParticleWord>();
		mp.anim_time = 0.6f;

		// String-based StopCoroutine only stops coroutines started by name, which is why both
		// calls use the name.
		StopCoroutine("wait_and_fade");
		StartCoroutine("wait_and_fade", true);

		List<long> ids = GetList();

		CalendarDay force_cdy = null;

		for (int day = 1; day <= day_of_month; day++) {
			Transform tday = (Transform)Instantiate(vday);

			tday.parent = transform;

			// Offsets the day index by the weekday of the 1st. For a month starting on Wednesday
			// (3), day 10 gives local_day 12, so column 12 % 7 - 3 = 2 and row -1 + 2.5 = 1.5,
			// each times BORDER_SIZE.
			int local_day = first_week + day - 1;
			tday.localPosition = new Vector3(local_day % 7 - 3, -local_day / 7 + 2.5f, 0f) * BORDER_SIZE;
			tday.localEulerAngles = Vector3.zero;

			
			CalendarDay cdy = tday.GetComponent<CalendarDay>();
			cdy.date = new DateTime(year, month, day);

			// gather result_ids
			bool res_exist = false;
			// Every id whose timestamp falls on this calendar date is attached to the cell; ids
			// from other days of the month are skipped.
			for (int ii = 0; ii < ids.Count; ii++) {
				if (ResultListP.Id2DateTime(ids[ii]).Date == cdy.date) {
					cdy.AddResult(ids[ii]);
					res_exist = true;
				}
			}

			// Only the day matching StepDirector's calendar_day is auto-opened, and only if it has
			// results.
			if (StepDirector.Instance.calendar_day == day) {
				if (res_exist) {
					force_cdy = cdy;
				}
			}
		}

		if (force_cdy) {
			force_cdy.force_start = true;
		}
	}

	public override void OnUnCenter() {
		if (!centerd) {
			return;
		}
		EmitMe(Vector3.zero);
		centerd = false;
		renderer.enabled = false;
		EndAnimDays();
	}

	/// <summary>
	/// Vector3.zero is a sentinel: it stops the DaySelect particles and leaves them where they are.
	/// Any other position plays them and moves DaySelect there.
	/// </summary>
	public void EmitMe(Vector3 pos) {
		Transform daySelect = transform.FindChild("DaySelect");
		ParticleSystem[] pss = daySelect.GetComponentsInChildren<ParticleSystem>();

		foreach (ParticleSystem ps in pss) {
			if (pos == Vector3.zero) {
				ps.Stop();
			}
			else {
				ps.Play();
			}
		}

		if (pos != Vector3.zero) {
			daySelect.localPosition = pos;
		}
	}

	/// <summary>
	/// Runs once per panel. It pads the month out to whole weeks: a 30-day month starting on
	/// Tuesday (2) ends on Wednesday (3), so it spans 2 + 30 + 3 = 35 days and 5 weeks.
	/// </summary>
	void Create() {
		if (created) {
			return;
		}
		created = true;

		EmitMe(Vector3.zero);

		MeshHelper mh = MeshHelper.Attach(this);
		if (init_mesh == null) {
			init_mesh = MeshHelper.Copy(mh.mesh);
		}

		first_dt = new DateTime(year, month, 1);

		first_week = (int)first_dt.DayOfWeek;
		DateTime last_dt = first_dt.AddMonths(1).AddDays(-1);

		day_of_month = last_dt.Day;
		int last_week = (int)last_dt.DayOfWeek;

		DateTime start_dt = first_dt.AddDays(-first_week);
		DateTime end_dt = last_dt.AddDays(6 - last_week);

		int span_day = (int)(end_dt - start_dt).TotalDays + 1;
		span_weeks = span_day / 7;

		// Quad count is two per cell (top and left edge) plus 7 bottom lines plus one right line
		// per week; for 35 days that is 70 + 7 + 5 = 82.
		mh.MultiplyMesh(span_day * 2 + span_weeks + 7,
		                delegate(int idx, ref Vector3 rotate, ref Vector3 pos, ref Vector3 scale, ref Vector2[] uvs) {

			// 縦仕切り線と横仕切り線の交差する線を描かないとテクスチャクリアの際に抜けてしまう
			// 矩形に見えるように線の長さを調整しています
			// 線の長さに固定値を入れているので伸び縮みすると矩形には見えなくなります

			int day_idx = idx / 2;

			if (idx < span_day * 2) {
				// 縦線と横線は日数1日分のずれ
				pos += new Vector3(day_idx % 7 - 3, -day_idx / 7 + 2.5f, 0f) * BORDER_SIZE;

				if (idx % 2 == 0) {
					scale = new Vector3(1f, 0.04f, 1f) * 128f / 116f * BORDER_SIZE;
					pos += Vector3.up * BORDER_SIZE / 2f;
				}
				else {
					scale = new Vector3(0.04f, 1f, 1f) * 128f / 116f * BORDER_SIZE;
					pos -= Vector3.right * BORDER_SIZE / 2f;
				}
			}
			else if (idx < span_day * 2 + 7) {
				day_idx = idx - span_day * 2;
				// 横線
				scale = new Vector3(1f, 0.04f, 1f) * 128f / 116f * BORDER_SIZE;
				pos += new Vector3(day_idx - 3, -span_weeks + 2.5f, 0f) * BORDER_SIZE;
				pos += Vector3.up * BORDER_SIZE / 2f;
			}
			else {
				// The last span_weeks quads form the right border, at column 4 minus half a cell,
				// which is 3.5 cells from centre.
				day_idx = idx - (span_day * 2 + 7);
				// 縦線
				scale = new Vector3(0.04f, 1f, 1f) * 128f / 116f * BORDER_SIZE;
				pos += new Vector3(4f, -day_idx + 2.5f, 0f) * BORDER_SIZE;
				pos -= Vector3.right * BORDER_SIZE / 2f;
			}
		});

		Word word_ym = transform.FindChild("Title").GetComponent<Word>();
		
		// The "y" format prints year and month in the current culture.
		word_ym.text = first_dt.ToString("y");
	}

	void EndAnimDays() {
		CalendarDay[] cdys = GetComponentsInChildren<CalendarDay>();

		StopCoroutine("wait_and_fade");
		StartCoroutine("wait_and_fade", false);
		Word word = transform.FindChild("Title").GetComponent<Word>();
		word.Fade(0f, 1f);

		foreach (CalendarDay cdy in cdys) {
			Bounds bs = cdy.collider.bounds;

			Vector3 min_screen = transform.InverseTransformPoint(bs.min);
			Vector3 max_screen = transform.InverseTransformPoint(bs.max);

			cdy.EndAnim();

		}
	}

	public void EndAnim() {
		// Ensures end_anim, and so the Destroy, runs only once.
		if (ended) {
			return;
		}
		ended = true;
		StartCoroutine("end_anim");
	}

	IEnumerator end_anim() {
		StopCoroutine("start_anim");

		if (centerd) {
			EndAnimDays();
		}

		yield return new WaitForSeconds(1f);

		Destroy(gameObject);
	}

};
