/*
 * Names the object after the hash's id and gives its child Symbol the texture "Symbol" plus that
 * id, along with the shared Symbols set.
 */
using UnityEngine;

public class SecondMenuObj : MenuObj {
	public ResourceHash hash;

	private void Start() {
		Make();
	}
	
	public void Make() {
		gameObject.name = "Menu" + hash["id"];
		Symbol s = transform.GetComponentInChildren<Symbol>();
		s.texture = ResourceTexture.Load("Symbols", "Symbol"+hash["id"]);
		s.symbols = SecondMenuObjs.Instance.symbols;
	}
}
