// Stand-ins for the outside camera image effects SunShafts and BloomAndLensFlares (Unity's image
// effect scripts), written from the calls in src/. Nothing is drawn: they are components that keep
// the values they are handed.
using UnityEngine;

public class SunShafts : MonoBehaviour {
}

public class BloomAndLensFlares : MonoBehaviour {
	public float bloomThreshhold = 0.5f;
}
