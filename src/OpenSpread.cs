/*
 * Lays out one card per position of the current spread data with tweened moves, a title label
 * above each and camera bounds that grow around them, then gives each card a CardOpend and
 * advances StepDirector's step. Start finds the spotlight child, fades it in and runs start_anim.
 * start_anim checks StepDirector's result_spread to choose between replaying saved cards and
 * dealing from the deck. EndAnim fades the light and words out and destroys the object half a
 * second later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class OpenSpread : Selector {
	public Transform vobj;
	
	protected Transform tlight;
	
	/// <summary>
	/// Scales position coordinates into world space: a position (1, 2) lands at x = 5 ×
	/// SpreadPlace.diff_card.x and z = 10 × SpreadPlace.diff_card.z.
	/// </summary>
	protected Vector3 diff_card = SpreadPlace.diff_card * 5;

	/// <summary>
	/// Set by the latest Awake and null before any has run.
	/// </summary>
	private static OpenSpread me = null;
	public static OpenSpread Instance {
		get {
			return me;
		}
	}
	private void Awake() {
		me = this;
	}

	// camera position
	protected float camera_y {
		get {
			// The camera ends at (0, 20, -10), looking at a target 2 units above the origin.
			return 20;
		}
	}

	private void Start() {
		tlight = transform.FindChild("OpenSpreadSpotlight");
		// spot light
		LightFly.Attach(tlight).FadeIn(1);
		
		StartCoroutine("start_anim");
	}
	
	/// <summary>
	/// Deals one card from the top of the deck onto each position of the spread, turned by its
	/// degree and upside down when reversed, with the position's title, and saves the reading. A
	/// history replay deals the saved cards instead and saves nothing.
	/// </summary>
	protected IEnumerator start_anim() {
		StepDirector sd = StepDirector.Instance;
		ResultSpread history = sd.result_spread;
		// A replay must use the saved spread data so that its positions line up with history.cards
		// by index.
		SpreadData spread_data = history != null ? history.spread_data : sd.spread_data;

		// camera
		CameraFly.Instance.ClearBounds();
		Transform target = CameraFly.Instance.CreateLookTarget(1f);
		iTween.Stop(target.gameObject);
		iTween.MoveTo(target.gameObject, iTween.Hash(
			"position", Vector3.up * 2,
			"time", 1.5f, "easetype", iTween.EaseType.easeOutSine));
		iTween.MoveTo(CameraFly.Instance.gameObject, iTween.Hash(
			"position", new Vector3(0, camera_y, -camera_y * 0.5f),
			"time", 1.5f, "easetype", iTween.EaseType.easeOutSine));

		List<Card> cards = new List<Card>();
		List<CardState> states = new List<CardState>();
		for(int i = 0; i < spread_data.positions.Count; ++i) {
			SpreadData.CardPosition pos = spread_data.positions[i];
			Card card;
			if(history != null) {
				card = sd.CreateCard(history.cards[i]);
				card.shadow.light = tlight;
				// Replayed cards are created 10 units above their place and fall onto it through
				// the tween below.
				card.transform.position = new Vector3(pos.position.x * diff_card.x, 10, pos.position.y * diff_card.z);
				card.transform.eulerAngles = Vector3.right * 90;
			} else {
				// A live deal takes deck cards in order, so sd.cards must hold at least as many
				// cards as there are positions. Random.Range(0, 2) returns 0 or 1, so a card that
				// can reverse does so half the time.
				card = sd.cards[i];
				card.state.reverse = card.state.can_reverse && Random.Range(0, 2) == 1;
				card.forceback = false;
			}
			card.rigidbody.isKinematic = true;
			cards.Add(card);
			states.Add(card.state);

			// Each later card rests a little higher than the one before: the first at 0.1, the
			// fourth at 0.25.
			Vector3 place = new Vector3(pos.position.x * diff_card.x, 0.1f + i * 0.05f, pos.position.y * diff_card.z);
			iTween.MoveTo(card.gameObject, iTween.Hash(
				"position", place,
				"time", 0.8f, "easetype", iTween.EaseType.easeOutQuad));
			iTween.RotateTo(card.gameObject, iTween.Hash(
				"rotation", new Vector3(90, pos.degree + (card.state.reverse ? 180 : 0), 0),
				"time", 0.8f, "easetype", iTween.EaseType.easeOutQuad));
			// Each card adds one cell of bounds, so the camera can frame the whole spread.
			CameraFly.Instance.AddBounds(new Bounds(place, new Vector3(diff_card.x, 1, diff_card.z)));

			Transform tobj = Instantiate(vobj) as Transform;
			tobj.position = place + Vector3.up * 0.5f;
			tobj.GetComponent<Word>().text = pos.title;
			yield return new WaitForSeconds(0.3f);
		}
		// The cards left in the deck go.
		if(history == null) {
			// Deck cards from index cards.Count onward were not dealt. Entries that are already
			// destroyed test false and are skipped.
			for(int i = cards.Count; i < sd.cards.Count; ++i) {
				if(sd.cards[i]) sd.cards[i].shadow.DeleteOut(1f);
			}
		}
		yield return new WaitForSeconds(1f);

		foreach(Card card in cards) {
			CardOpend opend = card.gameObject.AddComponent<CardOpend>();
			// The index in cards matches the position index because cards were added in position
			// order.
			opend.card_position = spread_data.positions[cards.IndexOf(card)];
			opend.Make();
		}

		if(history == null) {
			ResultSpread result = new ResultSpread();
			result.event_type = sd.event_type;
			result.category_id = sd.category != null ? sd.category.id : null;
			result.subcategory_id = spread_data.subcategory_id;
			result.spread_id = spread_data.id;
			result.cards = states;
			ResultList.Instance.Add(result);
			ResultSpreadP resultp = result.ConvertP();
			ResultListP.Instance.Set(resultp);
			sd.result_spreadp = resultp;
		}
		// With no result to replay OpenHistorySpread passes straight on to OpenCard.
		sd.result_spread = null;
		// Done last, after every card is placed and opened.
		sd.step++;
	}

	public override void EndAnim() {
		LightFly.Attach(tlight).FadeDestroy(0.5f);
		// Takes 0.5 s, the same as the wait in end_wait before the object is destroyed.
		MeshAlpha.FadeWithWord(this, 0, 0.5f);

		// end
		StartCoroutine("end_wait");
	}
	
	private IEnumerator end_wait() {
		yield return new WaitForSeconds(0.5f);
		
		Destroy(gameObject);
	}
}
