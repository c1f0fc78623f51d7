/*
 * Looks up the text for one card state in the "results" resource table by matching kind, suit,
 * number and reversed flag. The first matching row is kept, and the properties read its fields.
 */
using UnityEngine;

public class CardResult {
    private ResourceHash hash;

    private const string RESOURCE_NAME = "results";

    public CardResult(CardState.Kind kind,
                       CardState.Suit suit,
                       int no, bool reverse) {
        if (hash == null) {
            ResourceStrings resource = StepDirector.LoadResourceStrings(RESOURCE_NAME);

            foreach (ResourceHash rh in resource) {
                if (rh["kind"] != kind.ToString()) {
                    continue;
                }

                if (rh["suit"] != suit.ToString()) {
                    continue;
                }

                if (rh["no"] != no.ToString()) {
                    continue;
                }

                // The table stores the reversed flag as "1" or "0", so the bool is turned into
                // that string before comparing.
                if (rh["reverse"] != (reverse ? "1" : "0")) {
                    continue;
                }

                hash = rh;
                break;
            }
        }
    }

    public string name {
        get {
            return hash["name"];
        }
    }

    public string title {
        get {
            return hash["title"];
        }
    }

    public string vno {
        get {
            return hash["vno"];
        }
    }

	public string[] subs {
		get {
			// Read through hash.Array rather than the string indexer used by the other properties.
			return hash.Array("subs");
		}
	}

	public string note {
		get {
			return hash["note"];
		}
	}
}
