// The prefabs of the reading screens, built in code as the editor's prefab files held them:
// category carousel, spread ring, card kinds, the cards and their shadow, finger shuffle, cut,
// open spread and open card with its back panel.
using UnityEngine;

public static partial class Stage
{
	/// <summary>
	/// Cached prefabs, each built on its first request and kept, so later calls return the same
	/// Transform. The card's shadow, for one, is shared by Card and CardTrans.
	/// </summary>
	static Transform _card, _shadow, _cardtitle, _secondmenuobjs, _secondmenu, _spreadplace, _cutobj, _objtitle, _backpanel;

	/// <summary>
	/// vsecondmenuobjs is set before the SecondSelector is built, so the selector's fill hands the
	/// same cached carousel objects to its vobjs as the director holds.
	/// </summary>
	static partial void SetReadingPrefabs(StepDirector sd) {
		sd.vsecondmenuobjs = SecondMenuObjsPrefab();
		sd.vsecondselector = ScreenPrefab("SecondSelector", go => {
			var s = go.Add<SecondSelector>();
			s.vobjs = sd.vsecondmenuobjs;
			s.vpanel = SecondMenuPrefab();
		});
		sd.vspreadselector = ScreenPrefab("SpreadSelector", go => go.Add<SpreadSelector>().vspread_place = SpreadPlacePrefab());
		sd.vcardselector = ScreenPrefab("CardSelector", go => {
			// The spotlight sits 20 units above the screen's origin; Make.Spot turns it 90 degrees
			// about x, so it points straight down at the cards.
			Make.Spot("CardSelectorSpotlight", go.transform, new Vector3(0, 20, 0));
			go.Add<CardSelector>().vtitle = CardTitlePrefab();
		});
		sd.vcard = CardPrefab();
		sd.vshufflefinger = ScreenPrefab("ShuffleFinger", go => {
			Make.Spot("ShuffleFingerSpotlight", go.transform, new Vector3(0, 20, 0));
			// Make.Text gives the 1.1-wide tap box a height of 0.33 centred 0.22 down; Lower keeps
			// that centre and makes it 0.55 tall, so it spans local y -0.495 to 0.055.
			Lower(Make.Text("NextButton", go.transform, new Vector3(1.4f, -1.7f, -0.01f), 0.22f, "", 1.1f).gameObject, 0.22f);
			go.Add<ShuffleFinger>();
		});
		sd.vshufflecut = ScreenPrefab("ShuffleCut", go => {
			Make.Spot("ShuffleCutSpotlight", go.transform, new Vector3(0, 20, 0));
			go.Add<ShuffleCut>().vcutobj = CutObjPrefab();
		});
		sd.vopenspread = ScreenPrefab("OpenSpread", go => {
			Make.Spot("OpenSpreadSpotlight", go.transform, new Vector3(0, 20, 0));
			go.Add<OpenSpread>().vobj = ObjTitlePrefab();
		});
		sd.vopencard = ScreenPrefab("OpenCard", go => {
			Make.Spot("OpenCardSpotlight", go.transform, new Vector3(0, 20, 0));
			go.Add<OpenCard>().vbackpanel = BackPanelPrefab();
		});
	}

	/// <summary>
	/// A screen: a 4 by 4 panel kept between header and footer, with its touch side.
	/// </summary>
	static Transform ScreenPrefab(string name, System.Action<GameObject> fill) {
		// Unlike the other builders, this one is not cached: each call makes a new prefab.
		return Make.Prefab(() => {
			var go = Make.Obj(name, null, Vector3.zero, typeof(BoxCollider));
			go.GetComponent<BoxCollider>().size = new Vector3(4f, 4f, 0.01f);
			go.Add<HeaderFooterPanelAssistant>();
			go.Add<TouchSide>();
			// fill runs last, so the screen's own component is added after the collider,
			// HeaderFooterPanelAssistant and TouchSide already exist on the object.
			fill(go);
			return go;
		});
	}

	static Transform ShadowPrefab() {
		return _shadow ?? (_shadow = Make.Prefab(() => {
			var go = Make.Quad("CardShadow", null, Vector3.zero, 1, 1, false);
			// The shadow is tagged "Shadow", so it can be told apart from the card it follows.
			go.tag = "Shadow";
			go.Add<CardShadow>();
			return go;
		}));
	}

	static Transform CardPrefab() {
		return _card ?? (_card = Make.Prefab(() => {
			var go = Make.Quad("Card", null, Vector3.zero, 1, 1);
			go.layer = LayerMask.NameToLayer("Card");
			go.Add<Rigidbody>();
			var card = go.Add<Card>();
			// The front is not cached itself, but the card is, so the front is still built only
			// once.
			card.vfront = Make.Prefab(() => Make.Quad("CardFront", null, Vector3.zero, 1, 1, false));
			card.vshadow = ShadowPrefab();
			return go;
		}));
	}

	/// <summary>
	/// The objects of the category carousel: the turning card with its front, the spotlight and
	/// the symbols' particles.
	/// </summary>
	static Transform SecondMenuObjsPrefab() {
		return _secondmenuobjs ?? (_secondmenuobjs = Make.Prefab(() => {
			var go = Make.Obj("SecondMenuObjs", null, Vector3.zero);
			var born = Make.Obj("CardBorn", go.transform, Vector3.zero);
			// CardTrans and CardTransFront are both children of CardBorn at the same spot, so
			// moving CardBorn moves both together.
			var card = Make.Quad("CardTrans", born.transform, Vector3.zero, 1, 1, false);
			card.Add<CardTrans>().vshadow = ShadowPrefab();
			Make.Quad("CardTransFront", born.transform, Vector3.zero, 1, 1, false);
			var light = Make.Obj("SpotlightBorn", go.transform, Vector3.zero);
			Make.Spot("Spotlight", light.transform, new Vector3(0, 20, 0));
			Make.Obj("Symbols", go.transform, Vector3.zero, typeof(ParticleSystem)).Add<Symbols>();
			go.Add<SecondMenuObjs>();
			return go;
		}));
	}

	static Transform SecondMenuPrefab() {
		return _secondmenu ?? (_secondmenu = Make.Prefab(() => {
			var go = Make.Obj("SecondMenu", null, Vector3.zero, typeof(BoxCollider));
			go.GetComponent<BoxCollider>().size = new Vector3(1.8f, 0.8f, 0.01f);
			Make.Text("Title", go.transform, new Vector3(0, 0.15f, -0.01f), 0.3f);
			Make.Text("Note", go.transform, new Vector3(0, -0.2f, -0.01f), 0.12f);
			go.Add<SecondMenu>();
			return go;
		}));
	}

	static Transform SpreadPlacePrefab() {
		return _spreadplace ?? (_spreadplace = Make.Prefab(() => {
			var go = Make.Obj("SpreadPlace", null, Vector3.zero, typeof(BoxCollider));
			go.GetComponent<BoxCollider>().size = new Vector3(1.8f, 1.6f, 0.01f);
			go.Add<TouchSide>();
			Make.Quad("SpreadPlace", go.transform, new Vector3(0, -0.3f, 0), 1, 1, false);
			Make.Text("Title", go.transform, new Vector3(0, 0.5f, -0.01f), 0.25f);
			Make.Text("Note", go.transform, new Vector3(0, 0.2f, -0.01f), 0.12f);
			var place = go.Add<SpreadPlace>();
			// The card place and orb panel prefabs are built inside the SpreadPlace builder, so
			// they exist once, with the cached SpreadPlace.
			place.vcardplace = Make.Prefab(() => {
				var cp = Make.Quad("CardPlace", null, Vector3.zero, 1, 1, false);
				cp.Add<CardPlace>();
				return cp;
			});
			place.vorbnumpanel = Make.Prefab(() => {
				var op = Make.Obj("NeedOrbPanel", null, Vector3.zero);
				Make.Text("Label", op.transform, new Vector3(-0.3f, 0, 0), 0.1f, "{0}");
				Make.Text("NumRange", op.transform, new Vector3(0.3f, 0, 0), 0.1f);
				op.Add<NeedOrbPanel>();
				return op;
			});
			return go;
		}));
	}

	static Transform CardTitlePrefab() {
		return _cardtitle ?? (_cardtitle = Make.Prefab(() => {
			// The title text is the prefab's root, with a 2-wide tap box from Make.Text.
			var word = Make.Text("CardTitle", null, Vector3.zero, 0.2f, "", 2f);
			var go = word.gameObject;
			// With a height of 0.2, Lower centres the box 0.2 down and makes it 0.5 tall.
			Lower(go, 0.2f);
			go.Add<TouchSide>();
			Make.Text("CardNote", go.transform, new Vector3(0, -0.15f, 0), 0.1f);
			var majer = Make.Text("MajerButton", go.transform, new Vector3(-0.8f, -0.35f, -0.01f), 0.16f, "", 1f);
			Lower(majer.gameObject, 0.16f);
			// Each note is a child of its button, so it sits 0.12 below the button and moves with
			// it.
			Make.Text("MajerNote", majer.transform, new Vector3(0, -0.12f, 0), 0.08f);
			var miner = Make.Text("MinerButton", go.transform, new Vector3(0.8f, -0.35f, -0.01f), 0.16f, "", 1f);
			Lower(miner.gameObject, 0.16f);
			Make.Text("MinerNote", miner.transform, new Vector3(0, -0.12f, 0), 0.08f);
			go.Add<CardTitle>();
			return go;
		}));
	}

	/// <summary>
	/// A text's glyphs sit about a line below its origin: the tap box is moved down over them.
	/// </summary>
	static void Lower(GameObject go, float height) {
		// The object must already have a BoxCollider, as Make.Text gives it when w is above zero;
		// without one, box is null and the next line throws.
		var box = go.GetComponent<BoxCollider>();
		box.center = Vector3.down * height;
		// Only the height changes: 2.5 line heights instead of Make.Text's 1.5, while the width
		// and depth stay as Make.Text set them.
		box.size = new Vector3(box.size.x, height * 2.5f, box.size.z);
	}

	/// <summary>
	/// A stack of the cut: its collider takes the tap over the lying cards, its tint fades.
	/// </summary>
	static Transform CutObjPrefab() {
		return _cutobj ?? (_cutobj = Make.Prefab(() => {
			var go = Make.Obj("ShuffleCutObj", null, Vector3.zero, typeof(BoxCollider));
			// The box is 5.6 deep so it matches the tint, which is turned flat into the x-z plane
			// below as a 3.4 by 5.6 sheet.
			go.GetComponent<BoxCollider>().size = new Vector3(3.4f, 3f, 5.6f);
			var tint = Make.Quad("Tint", go.transform, Vector3.zero, 3.4f, 5.6f, false);
			tint.transform.localEulerAngles = new Vector3(90, 0, 0);
			// Make.Quad gives each quad its own material, so this half-alpha tint touches only
			// this stack's material.
			tint.GetComponent<Renderer>().sharedMaterial.SetColor("_TintColor", new Color(1, 1, 1, 0.5f));
			tint.Add<TintFade>();
			go.Add<ShuffleCutObj>();
			return go;
		}));
	}

	static Transform ObjTitlePrefab() {
		return _objtitle ?? (_objtitle = Make.Prefab(() => {
			var go = Make.Text("OpenSpreadObjTitle", null, Vector3.zero, 0.6f).gameObject;
			go.tag = "Marker";
			// Direction 0 lays the capsule along the x axis, the way the text runs.
			go.Add<CapsuleCollider>().direction = 0;
			// A kinematic body is moved by its transform, not by forces, while it still takes part
			// in collisions and triggers.
			go.Add<Rigidbody>().isKinematic = true;
			go.Add<OpenSpreadObjTitle>();
			return go;
		}));
	}

	/// <summary>
	/// The card's meaning: a band at the bottom (its collider), the body that scrolls between
	/// the masks, and the header with the position's title.
	/// </summary>
	static Transform BackPanelPrefab() {
		return _backpanel ?? (_backpanel = Make.Prefab(() => {
			var go = Make.Obj("BackPanel", null, Vector3.zero, typeof(BoxCollider));
			var box = go.GetComponent<BoxCollider>();
			box.size = new Vector3(4f, 2.6f, 0.01f);
			// With its centre at 1.3 and a height of 2.6, the tap band spans local y 0 to 2.6
			// above the origin.
			box.center = new Vector3(0, 1.3f, 0);
			go.Add<AdPanelAssistant>();
			// The body is at z -0.01 and the masks below are at -0.02, nearer to the camera, so
			// text scrolled past their edges is covered.
			var body = Make.Obj("Body", go.transform, new Vector3(0, 1.1f, -0.01f));
			Make.Text("Title", body.transform, Vector3.zero, 0.2f);
			Make.Text("Note", body.transform, new Vector3(0, -0.5f, 0), 0.12f);
			Make.Quad("MaskUp", go.transform, new Vector3(0, 1.3f, -0.02f), 4f, 0.05f, false);
			Make.Quad("MaskDown", go.transform, new Vector3(0, -1.25f, -0.02f), 4f, 0.05f, false);
			// The band quads sit at z 0, behind the body's text.
			Make.Quad("BackPanelUp", go.transform, new Vector3(0, 1.3f, 0), 4f, 0.1f, false);
			Make.Quad("BackPanelDown", go.transform, new Vector3(0, -1.25f, 0), 4f, 0.1f, false);
			go.Add<BackPanel>().vheader = Make.Prefab(() => {
				var h = Make.Obj("BackPanelHeader", null, Vector3.zero, typeof(BoxCollider));
				h.GetComponent<BoxCollider>().size = new Vector3(4f, 0.7f, 0.01f);
				// Vertical UP lays the header against the top of the screen, as the Header band in
				// Stage is laid.
				h.Add<PanelAssistant>().vertical = PanelAssistant.Vertical.UP;
				Make.Text("Title", h.transform, new Vector3(0, -0.15f, -0.01f), 0.2f);
				return h;
			});
			return go;
		}));
	}
}
