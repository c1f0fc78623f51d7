/*
 * Holds the registered Symbol objects and, from a coroutine started in Start, calls Emit on every
 * one each frame with the per fraction. Emission uses the ParticleSystem on this same object, and
 * the instance is exposed as a static singleton set in Awake.
 */
using UnityEngine;
using System.Collections.Generic;

public class Symbols : MonoBehaviour {
	List<Symbol> symbols = new List<Symbol>();
	public float per = 0.5f;
	
	static Symbols me = null;
	public ParticleSystem ps {
		get {
			return GetComponent<ParticleSystem>();
		}
	}
	public static Symbols Instance {
		get {
			return me;
		}
	}
	
	void Awake() {
		me = this;
	}
	
	void Start() {
		StartCoroutine("anim");
	}
	
	public void Add(Symbol symbol) {
		symbols.Add(symbol);
	}
	
	public void Remove(Symbol symbol) {
		symbols.Remove(symbol);
	}
	
	System.Collections.IEnumerator anim() {
		while(true) {
			foreach(Symbol symbol in symbols) {
				symbol.Emit(per);
			}
			// Yielding 0 waits one frame between emission passes.
			yield return 0;
		}
	}
}
