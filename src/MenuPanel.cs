/*
 * Base for menu panels, with empty virtual hooks for being centred, uncentred and focused.
 */
using UnityEngine;

public class MenuPanel : MonoBehaviour {

	public int idx = -1;

	/**
	 * パネルがカメラの視線の中央にとらえられたとき
	 */
	public virtual void OnCenter() {
	}

	/**
	 * パネルがカメラの視線から外れたとき
	 */
	public virtual void OnUnCenter() {
	}

	/**
	 * パネルがフォーカスされたとき
	 */
	public virtual void OnFocus() {
	}
}
