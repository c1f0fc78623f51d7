/*
 * Sets every child particle system's start color when shaine changes: white for true, a fixed
 * color for false. Assigning the current value does nothing.
 */
using UnityEngine;

public class OrbIcon : MonoBehaviour {
	private bool _shaine = true;
	public bool shaine {
		get {
			return _shaine;
		}
		set {
			bool prev = _shaine;
			_shaine = value;
			if (prev != _shaine) {
				Color startColor = Color.white;
				if (!_shaine) {
					startColor = new Color32(56, 58, 255, 255);
				}
				foreach (ParticleSystem particle in GetComponentsInChildren<ParticleSystem>()) {
					particle.startColor = startColor;
				}
			}
		}
	}

	private void Start() {
	}
	private void Update() {
	}
}
