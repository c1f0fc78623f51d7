/*
 * Store list entry that, after the base HMenu is built, fills its optional Price and Message child
 * labels from the item's hash and leaves them fully transparent.
 */
using UnityEngine;

public class StoreHMenu : HMenu {
	public override void Make() {
		base.Make();
		Transform price_transform = transform.FindChild("Price");
		if(price_transform) {
			Word word = price_transform.GetComponent<Word>();
			word.text = hash["price"];
			word.opacity = 0;
		}

		Transform message_transform = transform.FindChild("Message");
		if(message_transform) {
			Word word = message_transform.GetComponent<Word>();
			word.text = hash["message"];
			word.opacity = 0;
		}
	}
}
