/*
 * Builds one day cell of the month grid and animates it in. Start reads the date and result ids
 * that CalendarPanel set after creating the cell, then draws and colours the day number. It waits
 * a delay that grows with the day, so cells appear in order. If the day has results, it stacks up
 * to three cards and makes a touch open that day's history. EndAnim fades the cell and destroys
 * it.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;


public class CalendarDay : MonoBehaviour {
	public Transform vcard;
	public DateTime date;
	public bool force_start;

	/// <summary>
	/// Stays null until AddResult is first called, so null means the day has no results and no
	/// touch handler or cards are set up.
	/// </summary>
	List<long> result_ids = null;

	public void AddResult(long result_id) {
		if (result_ids == null) {
			result_ids = new List<long>();
		}
		result_ids.Add(result_id);
	}

	IEnumerator Start() {
		Transform tdate = transform.FindChild("Date");

		Word word = tdate.GetComponent<Word>();
		word.text = date.Day + string.Empty;

		// Sunday gets a reddish tint and Saturday a bluish one; the alpha is carried over from the
		// current colour, scaled from 0..1 to a byte.
		if (date.DayOfWeek == DayOfWeek.Sunday) {
			word.color = new Color32((byte)255, (byte)110, (byte)94, (byte)(word.color.a * 255));
			word.outlineColor = new Color32((byte)255, (byte)177, (byte)177, (byte)(word.outlineColor.a * 255));
		}
		if (date.DayOfWeek == DayOfWeek.Saturday) {
			word.color = new Color32((byte)177, (byte)177, (byte)255, (byte)(word.color.a * 255));
			word.outlineColor = new Color32((byte)177, (byte)177, (byte)255, (byte)(word.outlineColor.a * 255));
		}

		ParticleWord pw = word.gameObject.AddComponent<ParticleWord>();
		pw.scale = 0.2f;
		// Later days animate slightly longer, e.g. day 20 gives 0.8 + 0.2 = 1.0 s.
		pw.anim_time = 0.8f + 0.01f * date.Day;

		Vector3 card_first_pos = new Vector3(-0.25f, -0.2f, 0f) * 0.12f;

		TouchSide ts = TouchSide.Attach(this);

		// Delay grows with the day number: day 1 waits 0.12 s and day 31 waits 0.72 s.
		yield return new WaitForSeconds(0.1f + 0.02f * date.Day);

		if (result_ids != null) {
			// Loads each stored id on touch and skips ids that fail to load, then moves the
			// panel's DaySelect particles to this cell.
			TouchSide.EventFunc on_touch = delegate(TouchSide.Event evt) {
				List<ResultSpreadP> results = new List<ResultSpreadP>();

				foreach (long result_id in result_ids) {
					ResultSpreadP result = ResultSpreadP.Load(result_id);
					if (result != null) {
						results.Add(result);
					}
				}

				CalendarSelector.Instance.OpenHistory(date, results);

				transform.parent.GetComponent<CalendarPanel>().EmitMe(transform.localPosition);

				return true;
			};


			ts.OnTouch(on_touch);

			int card_num = result_ids.Count;

			int ii = 0;
			// At most three cards are shown, however many results exist, with 0.1 s between them.
			while (ii < Mathf.Min(card_num, 3)) {
				yield return new WaitForSeconds(0.1f);

				Transform card = (Transform)Instantiate(vcard);
				card.parent = transform;

				// Each card shifts right and slightly down by its index, e.g. the third card (ii =
				// 2) is 0.4 × 0.12 further right than the first.
				card.localPosition = card_first_pos
					+ new Vector3(0.2f, -0.02f, 0f) * 0.12f * (float)ii;
				card.localEulerAngles = Vector3.zero;

				CardCalendar scard = card.GetComponent<CardCalendar>();
				scard.cardIdx = ii;

				ii++;
			}

			// CalendarPanel sets force_start after creating the cell, and it is only read here
			// after the delays, so the flag still takes effect and opens the history without a
			// touch.
			if (force_start) {
				on_touch(null);
			}
		}
	}

	public void EndAnim() {
		StartCoroutine("end_anim");
	}

	IEnumerator end_anim() {
		// Staggers the fade-out by day, up to 0.31 s; with the 0.3 s fade this ends before the
		// panel destroys itself 1 s later.
		yield return new WaitForSeconds(0.01f * date.Day);

		MeshAlpha.FadeWithWord(this, 0.0f, 0.3f);

		yield return new WaitForSeconds(0.3f);
		
		Destroy(gameObject);
	}
};
