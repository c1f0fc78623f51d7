/*
 * Animates a Word's character quads flying into place: each quad starts rotated and shifted by
 * pseudo-random amounts and eases back to rest while its alpha rises. It listens to the Word's
 * meshChange event to capture rest vertices and colours, writes moved copies to the mesh each
 * LateUpdate, and removes itself once every quad has finished.
 */
using UnityEngine;

public class ParticleWord : MonoBehaviour {
	public float timer = 0;
	public float fade_timer = 0;
	public float anim_time = 1f;
	public float scale = 0.5f;
	
	/// <summary>
	/// Rest vertices and colours (vecs, colors) and working copies (nvecs, ncolors) are assigned
	/// only in MeshChange, so Draw needs it to have run first.
	/// </summary>
	Vector3[] vecs = null;
	Vector3[] nvecs = null;
	Color32[] colors = null;
	Color32[] ncolors = null;
	bool fade_flag = false;
	
	Word word {
		get { return GetComponent<Word>(); }
	}
	
	Mesh mesh {
		get {
			MeshFilter mf = GetComponent<MeshFilter>();
			return mf.mesh;
		}
	}
	
	void Awake () {
		if(word) {
			word.meshChange += MeshChange;

			word.opacity = 1f;

			ReMesh();
			Draw();
		}
	}

	void OnDestroy() {
		word.meshChange -= MeshChange;
	}
	
	void LateUpdate () {
		bool finished = Draw();
		timer += Time.deltaTime;
		if(fade_flag) fade_timer += Time.deltaTime;

		if(finished) {
			word.meshChange -= MeshChange;

			if(fade_flag) if(word) word.opacity = 0;
			Destroy(this);
		}
	}

	bool Draw() {
		int length = word.drawLength;
		int outlineLength = Word.OutlineSize(word.outlinePosition);
		
		var sq_easeType = iTween.EaseType.easeOutQuad;
		var sq_easing = iTween.GetEasingFunction(sq_easeType);
		var sc_easeType = iTween.EaseType.easeOutQuad;
		var sc_easing = iTween.GetEasingFunction(sc_easeType);
		bool ending_flag = true;
		
		// Seeding with drawLength gives the same offsets every frame, so each quad keeps one path.
		var random = new System.Random(length);
		int index = 0;
		for(int ii=0; ii<length; ii++) {
			Vector3 rot_vec = new Vector3((float)random.NextDouble()-0.5f,
				(float)random.NextDouble()-0.5f,
				(float)random.NextDouble()-0.5f)*720;
			rot_vec.z = 0;
			
			Vector3 shift_vec = new Vector3((float)random.NextDouble(),
				-(float)random.NextDouble(),
				(float)random.NextDouble())*scale;
			shift_vec.x *= 2;
			
			// The delay grows with the squared distance of the quad's first vertex from
			// (-1.4,0,0): a vertex at the origin waits 1.96 × 0.25 = 0.49 s.
			float length_sq = (vecs[index*4] - new Vector3(-1.4f,0,0)).sqrMagnitude;
			
			float start_anim_time = length_sq * 0.25f
				+ (float)random.NextDouble()*0.001f;
			float anim_rate = 0;
			if(start_anim_time<=timer) {
				anim_rate = (timer-start_anim_time) / anim_time;
			}
			if(1<anim_rate) anim_rate = 1;
			// After FadeOut the progress shrinks to zero over half a second of fade time, running
			// the animation backwards.
			if(fade_flag) anim_rate *= (0.5f-fade_timer)/0.5f;
			if(anim_rate<0) anim_rate = 0;

			Vector3 rot = new Vector3(
				sq_easing(rot_vec.x, 0, anim_rate),
				sq_easing(rot_vec.y, 0, anim_rate),
				sq_easing(rot_vec.z, 0, anim_rate));
			Vector3 sh = new Vector3(
				sq_easing(shift_vec.x, 0, anim_rate),
				sq_easing(shift_vec.y, 0, anim_rate),
				sq_easing(shift_vec.z, 0, anim_rate));

			Quaternion q = Quaternion.Euler(rot);
			
			Vector3 cog = Vector3.zero;
			for(int jj=0; jj<4; jj++) {
				cog += vecs[index*4 + jj]/4;
			}

			for(int jj=0; jj<4; jj++) {
				// Alpha follows the square of progress, so at 0.5 it is a quarter of the rest
				// alpha.
				ncolors[index*4 + jj].a = (byte)(colors[index*4 + jj].a * anim_rate*anim_rate);
				Vector3 nvec = cog + q*(vecs[index*4 + jj] - cog) + sh;
				nvecs[index*4 + jj] = nvec;
			}

			for(int jj=0; jj<outlineLength; jj++) {
				// Outline quads follow all glyph quads, outlineLength per character; indices past
				// the arrays are skipped by the catch.
				int outline_index = length*4 + index*outlineLength*4 + jj*4;
				for(int kk=0; kk<4; kk++) {
					try {
						ncolors[kk + outline_index].a = (byte)(colors[kk + outline_index].a * anim_rate*anim_rate);
						Vector3 nvec = cog + q*(vecs[kk + outline_index] - cog) + sh;
						nvecs[kk + outline_index] = nvec;
					} catch(System.IndexOutOfRangeException) {
					}
				}
			}
			index++;
			
            if (timer < anim_time + start_anim_time)
            {
				ending_flag =false;
			}
		}
		
		mesh.vertices = nvecs;
		mesh.colors32 = ncolors;

		return ending_flag;
	}
	
	void MeshChange(Word cword, Word.RedrawFlag redraw) {
		// Unity's destroyed check, so a destroyed component ignores late event calls.
		if(!this) {
			return;
		}
		if((redraw&Word.RedrawFlag.Vector)!=0) {
			vecs = mesh.vertices;
			nvecs = mesh.vertices;
		}
		if((redraw&Word.RedrawFlag.Color)!=0) {
			colors = mesh.colors32;
			ncolors = mesh.colors32;
		}
	}

	/// <summary>
	/// Asks the Word to redraw vectors and colours, then removes the animation at once.
	/// </summary>
	public static void StopAndReMesh(Component comp) {
		ParticleWord pw = comp.GetComponent<ParticleWord>();
		if(pw) {
			pw.ReMesh();
			Destroy(pw);
		}
	}

	public static bool FadeOutAndReMesh(Component comp) {
		ParticleWord pw = comp.GetComponent<ParticleWord>();
		if(pw) {
			pw.FadeOut();
			return true;
		}
		return false;
	}

	public void FadeOut() {
		fade_flag = true;
	}

	public void ReMesh() {
		word.ReDraw(Word.RedrawFlag.Vector|Word.RedrawFlag.Color);
	}
}
