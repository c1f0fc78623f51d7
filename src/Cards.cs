/*
 * On start, spawns every card of every suit as Waite kind, each at a random point in a 40-unit
 * cube centred 5 units up, pausing 0.3 s after each suit. CreateCard instantiates vcard under this
 * transform at unit scale and fills in its state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Cards : MonoBehaviour {
	public Transform vcard;

	void Start() {
		StartCoroutine("make_cards");
    }

	IEnumerator make_cards() {
		foreach(CardState.Suit csuits in CardState.GetSuitsEnumerator()) {
			for(int i = 0; i < CardState.GetSuitsNum(csuits); ++i) {
				Card card = CreateCard(CardState.Kind.Waite, csuits, i);
				
				card.transform.localPosition = 
					new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f)) * 20 +
					Vector3.up * 5;
			}
			yield return new WaitForSeconds(0.3f);
		}
	}

	public Card CreateCard(CardState.Kind kind, CardState.Suit suits, int no) {
		Transform tcard = Instantiate(vcard) as Transform;
		tcard.parent = transform;
		tcard.localScale = Vector3.one;
		Card card = tcard.GetComponent<Card>();
		card.state.kind = kind;
		card.state.suit = suits;
		card.state.no = no;
		return card;
	}

	void Update() {
    }
}
