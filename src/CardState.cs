/*
 * Describes one drawn card by deck kind, suit, number and orientation, and lists the enum values
 * for iteration. Implicit casts pack a state into a ushort and back, and result fetches the card's
 * text entry.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class CardState {
	public enum Kind {
		Waite,
		Marseille,
		Thoth,
	};

	public enum Suit {
		Majer,
		Wand,
		Sword,
		Cup,
		Coin,
	};

	public Kind kind;
	public Suit suit;
	public int no;
	public bool reverse;

    public bool can_reverse {
        get {
            switch (kind) {
            // Thoth is the only kind whose cards can't be reversed.
            case Kind.Thoth:
                return false;
            }
            return true;
        }
    }

	public CardResult result {
		get {
			return new CardResult(kind, suit, no, reverse);
		}
	}

    public static IEnumerable<Suit> GetSuitsEnumerator() {
        foreach (var csuits in Enum.GetValues(typeof(Suit))) {
            yield return (Suit)csuits;
        }
    }

    /// <summary>
    /// Yields every suit in declaration order except Majer.
    /// </summary>
    public static IEnumerable<Suit> GetMinerEnumerator() {
        foreach (var csuits in Enum.GetValues(typeof(Suit))) {
            Suit csuit = (Suit)csuits;
            if (csuit != Suit.Majer) {
                yield return csuit;
            }
        }
    }

    public static IEnumerable<Kind> GetKindEnumerator() {
        foreach (var ckind in Enum.GetValues(typeof(Kind))) {
            yield return (Kind)ckind;
        }
    }

	public static int GetSuitsNum(Suit suits) {
		if (suits == Suit.Majer) {
			// Majer holds 22 cards; every other suit holds 14.
			return 22;
		} else {
			return 14;
		}
	}

    public static implicit operator ushort(CardState cs) {
        // Bit layout: kind in bits 0–6, suit in 7–9, number in 10–14, reversed in 15. Reversed
        // Waite Cup 5 packs to 32768 + 5120 + 384 + 0 = 38272.
        int packed = ((cs.reverse ? 1 : 0) << 15) + (cs.no << 10) + ((int)cs.suit << 7) + (int)cs.kind;
        return (ushort)packed;
    }

    public static implicit operator CardState(ushort us) {
        Kind kind = (Kind)(us & 127);
        Suit suit = (Suit)((us >> 7) & 7);
        // The 5-bit mask limits card numbers to 0..31 after a round trip.
        int no = (us >> 10) & 31;
        bool reverse = ((us >> 15) & 1) == 0 ? false : true;
        return new CardState(){kind=kind, suit=suit, no=no, reverse=reverse};
    }
}
