/*
 * Shows one selectable row of the card-kind menu, with its texts taken from a ResourceHash. Make
 * fills the title, note, major and minor Word children and wires three touch handlers. Tapping the
 * row focuses it through CardSelector; the two buttons act only while the row is focused, and they
 * record the kind and miner_type in StepDirector before calling GoNext. Focus shifts every row up
 * or down around the focused kind, reveals or hides the buttons, and spawns the major-suit cards.
 * anim_cards drops shuffled cards from above and records in card_exists when each suit is done,
 * which exists_mager and exists_miner report to CardSelector.next_wait.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CardTitle : MonoBehaviour {
	public CardState.Kind kind = CardState.Kind.Marseille;
	public Transform vorbnumpanel;
	public ResourceHash hash;

	Word title_word;
	Word note_word;
	Word majer_title_word;
	Word miner_title_word;
	Word majer_note_word;
	Word miner_note_word;

	Vector3 init_majer_lpos = Vector3.zero;
	Vector3 init_miner_lpos = Vector3.zero;

	/// <summary>
	/// Per suit: false while its cards are spawning, true once all are spawned, and absent if never
	/// started.
	/// </summary>
	Dictionary<CardState.Suit, bool> card_exists = new Dictionary<CardState.Suit, bool>();

	public void Make() {
		title_word = GetComponent<Word>();
		title_word.text = hash["name"];
		note_word = transform.FindChild("CardNote").GetComponent<Word>();
		note_word.text = hash["note"];
		majer_title_word = transform.FindChild("MajerButton").GetComponent<Word>();
		majer_title_word.text = hash["majer"];
		init_majer_lpos = majer_title_word.transform.localPosition;

		miner_title_word = transform.FindChild("MinerButton").GetComponent<Word>();
		miner_title_word.text = hash["miner"];
		init_miner_lpos = miner_title_word.transform.localPosition;

		majer_note_word = transform.FindChild("MajerButton/MajerNote").GetComponent<Word>();
		majer_note_word.text = hash["majernote"];

		miner_note_word = transform.FindChild("MinerButton/MinerNote").GetComponent<Word>();
		miner_note_word.text = hash["minernote"];

		TouchSide ts = GetComponent<TouchSide>();
		ts.OnTouch(delegate(TouchSide.Event evt) {
			CardSelector.Instance.SetFocus(kind);
			return true;
		});

		TouchSide.Attach(majer_title_word).OnTouch(delegate(TouchSide.Event evt) {
			// フォーカスしてない場合は無効
			if(CardSelector.Instance.focus_idx != (int)kind)
				return false;
			if(!CheckStamina(StepDirector.Instance.spread_data.majer_stamina)) {
				return false;
			}
			StepDirector.Instance.kind = kind;
			StepDirector.Instance.miner_type = 0;
			CardSelector.Instance.GoNext();
			return true;
		});

		TouchSide.Attach(miner_title_word).OnTouch(delegate(TouchSide.Event evt) {
			// フォーカスしてない場合は無効
			if(CardSelector.Instance.focus_idx != (int)kind)
				return false;
			if(!CheckStamina(StepDirector.Instance.spread_data.miner_stamina)) {
				return false;
			}
			StepDirector.Instance.kind = kind;
			StepDirector.Instance.miner_type = 1;
			// The minor button spawns the minor suits as well before moving on; the major button
			// relies on the major suit that Focus already spawned.
			CardSelector.Instance.AddMiners(kind);
			CardSelector.Instance.GoNext();

			return true;
		});

	}

	bool CheckStamina(int need_stamina) {
		return true;
	}

	public Vector3 lpos {
		get {
			// Row height from the kind index is (1.5 - k) * 0.5 - 0.1. Kinds 0 to 3 sit at 0.65,
			// 0.15, -0.35 and -0.85, half a unit apart from top to bottom.
			return Vector3.up * ((1.5f - (int)kind) * 0.5f - 0.1f);
		}
	}

	public void StartAnim() {
		StartCoroutine("start_anim");
	}

	IEnumerator start_anim() {
		transform.localEulerAngles = Vector3.zero;
		transform.localPosition = lpos;
		// Everything starts invisible. The row is raised 0.3 and then tweened back down over 1 s,
		// so it lands on its slot while the title fades in over 2 s.
		MeshAlpha.FadeWithWord(this, 0.0f, 0.0f);
		transform.localPosition += Vector3.up * 0.3f;
		// 移動アニメ
		iTween.MoveBy(gameObject, iTween.Hash("y", -0.3f, "islocal", true, "time", 1f,
		                                      "easetype", iTween.EaseType.easeOutQuad));
		
		title_word.Fade(1f, 2f);

		yield return new WaitForSeconds(0.5f);

		note_word.opacity = 1f;
		note_word.gameObject.AddComponent<ParticleWord>();
	}

	public void Focus(CardState.Kind fkind) {
		// Rows at or above the focused kind move up 0.25 and rows below drop 0.28, opening space
		// under the focused row for its buttons.
		if(kind <= fkind) {
			iTween.MoveTo(
				gameObject, 
				iTween.Hash("position", lpos + (Vector3.up * 0.25f), "islocal", true, "time", 0.5f,
				            "easetype", iTween.EaseType.easeOutQuad));
		}
		else {
			iTween.MoveTo(
				gameObject, 
				iTween.Hash("position", lpos - (Vector3.up * 0.28f), "islocal", true, "time", 0.5f,
				            "easetype", iTween.EaseType.easeOutQuad));
		}
		if(kind == fkind) {
			Word.FadeStopInChildren(title_word);
			title_word.Fade(1f, 0.4f);
			note_word.Fade(1f, 0.6f);
			majer_title_word.Fade(1f, 0.8f);
			miner_title_word.Fade(1f, 1f);
			majer_note_word.opacity = 1f;
			ParticleWord.StopAndReMesh(majer_note_word);
			majer_note_word.gameObject.AddComponent<ParticleWord>();
			miner_note_word.opacity = 1f;
			ParticleWord.StopAndReMesh(miner_note_word);
			miner_note_word.gameObject.AddComponent<ParticleWord>();
			// The buttons start slightly high and settle back to their rest positions, with
			// staggered fades and tweens.
			majer_title_word.transform.localPosition = init_majer_lpos + (Vector3.up * 0.2f);
			miner_title_word.transform.localPosition = init_miner_lpos + (Vector3.up * 0.25f);
			iTween.MoveTo(
				majer_title_word.gameObject, 
				iTween.Hash("position", init_majer_lpos, "islocal", true, "time", 1f,
				            "easetype", iTween.EaseType.easeOutQuad));
			iTween.MoveTo(
				miner_title_word.gameObject, 
				iTween.Hash("position", init_miner_lpos, "islocal", true, "time", 1.2f,
				            "easetype", iTween.EaseType.easeOutQuad));

			// Stopping by name ends every anim_cards this title runs, minor suits included, before
			// the major suit is spawned again.
			StopCoroutine("anim_cards");
			StartCoroutine("anim_cards", CardState.Suit.Majer);
		}
		else {
			Word.FadeStopInChildren(title_word);
			majer_title_word.Fade(0f, 0.5f);
			miner_title_word.Fade(0f, 0.5f);
			// Fades the note through its particle effect, or through the mesh fade when that call
			// returns false.
			if(!ParticleWord.FadeOutAndReMesh(majer_note_word))
				MeshAlpha.FadeWithWord(majer_note_word, 0.0f, 0.7f);
			if(!ParticleWord.FadeOutAndReMesh(miner_note_word))
				MeshAlpha.FadeWithWord(miner_note_word, 0.0f, 0.7f);
			StopCoroutine("anim_cards");
			title_word.Fade(0.5f, 1.1f);
			note_word.Fade(0.5f, 0.9f);
			foreach(NeedOrbPanel nop in GetComponentsInChildren<NeedOrbPanel>()) {
				nop.EndAnim();
			}
		}
	}

	public void AddMiners() {
		// Each minor suit gets its own anim_cards, and they run at the same time.
		foreach(CardState.Suit suits in CardState.GetMinerEnumerator()) {
			StartCoroutine("anim_cards", suits);
		}
	}

	public bool exists_mager {
		get { 
			bool b = false;
			card_exists.TryGetValue(CardState.Suit.Majer, out b);
			return b;
		}
	}

	public bool exists_miner {
		get {
			bool b = false;
			foreach(CardState.Suit miner in CardState.GetMinerEnumerator()) {
				// Returns false as soon as any recorded minor suit is still spawning. Otherwise it
				// returns the last minor suit's entry, which is false if that suit was never
				// recorded.
				if(card_exists.TryGetValue(miner, out b) && (b == false))
					return false;
			}
			return b;
		}
	}

	IEnumerator anim_cards(CardState.Suit suits) {
		// Marked false first so next_wait sees the suit as still in progress.
		card_exists[suits] = false;
		int num = CardState.GetSuitsNum(suits);
		List<int> nos = new List<int>();
		for(int i = 0; i < num; ++i)
			nos.Add(i);
		for(int i = 0; i < num; ++i) {
			// Swaps each slot with a random slot anywhere in the list; the result still holds each
			// number from 0 to num-1 exactly once.
			int ridx = Random.Range(0, num);
			int w = nos[i];
			nos[i] = nos[ridx];
			nos[ridx] = w;
		}
		for(int i = 0; i < num; ++i) {
			// 順番にカード生成
			CardState state = new CardState();
			state.kind = kind;
			state.suit = suits;
			state.no = nos[i];
			Card card = StepDirector.Instance.CreateCard(state);
			
			// ランダムに生成位置を決める
			card.transform.position = new Vector3(Random.Range(-4f, 4f) * 3
			                                      , 25 + (float)i
			                                      , Random.Range(-4f, 4f) * 3);
			
			card.transform.localEulerAngles = new Vector3(Random.Range(-45f, 45f) + 90
			                                              , Random.Range(-180f, 180f)
			                                              , Random.Range(-45f, 45f));
			// num cards take about num × 0.05 s to spawn.
			yield return new WaitForSeconds(0.05f);
		}
		card_exists[suits] = true;
	}
}
