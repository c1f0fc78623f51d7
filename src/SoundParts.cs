/*
 * Plays one clip on its own object, taken from audios by number or loaded through Sounds by
 * resource name, and destroys the object once a non-looping clip stops.
 */
using UnityEngine;
using System.Collections;

/// 効果音を再生するためのもの
public class SoundParts : MonoBehaviour {
	public AudioClip [] audios;
	private int no;
    private string resource_name;

	IEnumerator Start () {
        if(resource_name != null) {
            audio.clip = Sounds.Instance.LoadResource(resource_name);
        }
        else {
            audio.clip = audios[no];
        }
		if(!audio.clip) {
			Object.Destroy(this.gameObject);
			yield break;
		}
		name = "SoundParts:"+audio.clip.name;
		audio.Play();
		// Disabling the component does not stop this coroutine, so the loop below keeps polling
		// each frame.
		enabled = false;
		for(;;) {
			yield return 0;
			if(! audio.loop && ! audio.isPlaying) {
				Object.Destroy(this.gameObject);
			}
		}
	}

    public void SetNo(int no) {
        this.no = no;
    }

    public void SetResourceName(string resource_name) {
        this.resource_name = resource_name;
    }
}
