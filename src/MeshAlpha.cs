/*
 * Fades the vertex-colour alpha of meshes over time by adding one MeshAlpha component per fade,
 * whose coroutine runs and then destroys the component. The static helpers walk a component's
 * child MeshFilters, handing objects with a Word to Word.Fade and giving the others a MeshAlpha.
 * Several fades on one object queue: each waits until every MeshAlpha that existed when it started
 * is gone, so they run in creation order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MeshAlpha : MonoBehaviour {
	List<MeshHelper> helpers = new List<MeshHelper>();
	
	public static void FadeWithWord(Component component, float end_val, float max_time) {
		MeshFilter[] filters = component.GetComponentsInChildren<MeshFilter>();
		foreach(MeshFilter mf in filters) {
			Word word = mf.GetComponent<Word>();
			if(!word) {
                Fade(mf, end_val, max_time);
			} else {
				word.Fade(end_val, max_time);
			}
		}
	}
	public static void FadeWithoutWord(Component component, float end_val, float max_time) {
		MeshFilter[] filters = component.GetComponentsInChildren<MeshFilter>();
		foreach(MeshFilter mf in filters) {
			Word word = mf.GetComponent<Word>();
			if(!word) {
                Fade(mf, end_val, max_time);
			}
		}
	}
	/// <summary>
	/// A negative end_val means fade in to the mesh's current alpha; -1 starts from fully
	/// transparent.
	/// </summary>
	public static MeshAlpha FadeIn(Component component, float max_time) {
		return Fade(component, -1f, max_time);
	}
	public static MeshAlpha Fade(Component component, float end_val, float max_time) {
		MeshAlpha ma = component.gameObject.AddComponent<MeshAlpha>();
		ma.GoEnd(end_val, max_time);
		return ma;
	}
	public static void FadeInChildren(Component component, float end_val, float max_time) {
		if(component) {
			MeshFilter[] mfs = component.GetComponentsInChildren<MeshFilter>();
			foreach(MeshFilter mf in mfs) {
				Fade(mf, end_val, max_time);
			}
		}
	}

	void GoEnd(float end_val, float max_time) {
		StartCoroutine("fade_anim", new float[] { end_val, max_time });
	}
	
	IEnumerator fade_anim(float[] vals) { 
		float timer = 0f;
		
		// StartCoroutine runs this up to the first yield at once, so the snapshot holds the
		// earlier fades on this object plus this one.
		MeshAlpha[] mas = GetComponents<MeshAlpha>();
		
		while(true) {
			bool before_flag = false;
			foreach(MeshAlpha ma in mas) {
				if(ma && ma != this) {
					before_flag = true;
					break;
				}
			}
			if(!before_flag) {
				break;
			}
			
			yield return 0;
		}

		float end_val = vals[0];
		float max_time = vals[1];
		MeshHelper mh = MeshHelper.Attach(this);
		
		// If the mesh is not ready, wait one frame; if it is still missing, drop the fade.
		if(mh.mesh==null) yield return 0;
		if(mh.mesh==null) {
			Destroy(this);
			yield break;
		}
		
		Color[] start_colors = null;
		
		// Fade in: the current alphas become the targets, and alpha starts at (1+end_val) times
		// them, so -0.5 starts at half.
		if(end_val<0) {
			start_colors = mh.mesh.colors;

			Color[] cs = mh.mesh.colors;
			for(int ii=0; ii<cs.Length; ii++) {
				cs[ii].a *= 1f + end_val;
			}
			mh.mesh.colors = cs;
		}
		
		while(true) {
			float dt = Time.deltaTime;
			
			float remaining_time = max_time - timer;
			
			Color[] cs = mh.mesh.colors;
			for(int ii=0; ii<cs.Length; ii++) {
				float vend = end_val;
				if(end_val<0) {
					vend = start_colors[ii].a;
				}
				float alpha = cs[ii].a;
				if(remaining_time==0) {
					alpha = vend;
				} else {
					// Linear step: the remaining gap is covered evenly over the remaining time, and a
					// frame longer than that time stops on the target.
					alpha += (vend - alpha) * Mathf.Min(1f, dt / remaining_time);
				}
				cs[ii].a = alpha;
			}
			mh.mesh.colors = cs;

			// Checked after the write so the last pass lands exactly on the target; with max_time
			// 0 the first pass sets the target and ends.
			if(max_time<=timer) {
				break;
			}
			
			yield return 0;

			timer += Time.deltaTime;
			// Clamping keeps remaining_time from going negative on the next pass.
			if(max_time<timer) {
				timer = max_time;
			}
		}
		
		Destroy(this);
	}

	public void Stop() {
		StopCoroutine("fade_anim");
		Destroy(this);
	}

	/// <summary>
	/// Stops and removes every MeshAlpha on the given component's object; a null or destroyed
	/// component is ignored.
	/// </summary>
	public void Stop(Component component) {
		if(component) {
			MeshAlpha[] mas = component.GetComponents<MeshAlpha>();
			foreach(MeshAlpha ma in mas) {
				ma.Stop();
			}
		}
	}

	public static void StopInChildren(Component component) {
		if(component) {
			MeshAlpha[] mas = component.GetComponentsInChildren<MeshAlpha>();
			foreach(MeshAlpha ma in mas) {
				ma.Stop();
			}
		}
	}

	public static void StopWithWord(Component component) {
		StopInChildren(component);
		Word.FadeStopInChildren(component);
	}
	
	static List<MeshHelper> FindMeshFilters(Component component) {
		List<MeshHelper> helpers = new List<MeshHelper>();
		MeshFilter[] filters = component.GetComponentsInChildren<MeshFilter>();
		foreach(MeshFilter mf in filters) {
			MeshHelper helper = MeshHelper.Attach(mf);
			helpers.Add(helper);
		}
		return helpers;
	}
	
	static List<MeshHelper> FindMeshFiltersWithoutWord(Component component) {
		List<MeshHelper> helpers = new List<MeshHelper>();
		MeshFilter[] filters = component.GetComponentsInChildren<MeshFilter>();
		foreach(MeshFilter mf in filters) {
			if(!mf.GetComponent<Word>()) {
				MeshHelper helper = MeshHelper.Attach(mf);
				helpers.Add(helper);
			}
		}
		return helpers;
	}
}
