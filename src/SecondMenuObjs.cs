/*
 * Builds SecondMenuObj copies of the vmenuobj template under this transform, each set up from a
 * ResourceHash. It gives them a child Symbols set that is looked up lazily. Instance is whichever
 * object last ran Awake.
 */
using UnityEngine;

public class SecondMenuObjs : MenuObjs {
	public Transform vmenuobj;
	
	private Symbols _symbols = null;

	public Symbols symbols {
		get {
			// Searches again while nothing has been found, then keeps the result.
			if (!_symbols)
				_symbols = GetComponentInChildren<Symbols>();
			return _symbols;
		}
	}

	private static SecondMenuObjs me = null;
	public static SecondMenuObjs Instance {
		get {
			return me;
		}
	}
	private void Awake() {
		me = this;
	}
	
	public SecondMenuObj AddMenuObj(ResourceHash hash) {
		Transform obj = (Transform)Instantiate(vmenuobj);
		obj.parent = transform;
		
		SecondMenuObj mb = obj.GetComponent<SecondMenuObj>();
		mb.hash = hash;
		mb.Make();
		return mb;
	}
}
