/*
 * Shows the number of orbs needed, as one number or a range, and fades its words in. EndAnim stops
 * particles, fades the words out and destroys the panel after half a second.
 */
using UnityEngine;

public class NeedOrbPanel : MonoBehaviour {
	public void SetNum(params int[] nums) {
		bool zero = false;
		
		Word label = transform.FindChild("Label").GetComponent<Word>();
		label.text = string.Format(label.text,UIString.Get("need-orb-label"));
		
		Word num_range = transform.FindChild("NumRange").GetComponent<Word>();
		// Two differing values show a range; otherwise only the first value is shown, and if it is
		// zero every child object is destroyed instead of fading in.
		if(nums.Length == 2 && nums[0] != nums[1]) {
			num_range.text = string.Format("×{0}～{1}",nums[0],nums[1]);
			if(nums[0]==0 && nums[1]==0) zero = true;
		}
		else {
			num_range.text = string.Format("×{0}",nums[0]);
			if(nums[0]==0) zero = true;
		}
		
		
		
		
		if(zero) {
			foreach(Transform t in GetComponentsInChildren<Transform>()) {
				if(t != transform)
					Destroy(t.gameObject);
			}
		} else {
			foreach(Word w in GetComponentsInChildren<Word>()) {
				w.opacity = 0.0f;
				w.Fade(1.0f,0.5f);
			}
		}
	}
	
	public void EndAnim() {
		foreach(ParticleSystem ps in GetComponentsInChildren<ParticleSystem>()) {
			ps.Stop();
		}
		
		foreach(Word w in GetComponentsInChildren<Word>()) {
			w.FadeStop();
			w.Fade(0,0.5f);
		}
		
		Destroy(gameObject,0.5f);
	}
}
