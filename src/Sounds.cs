/*
 * Keeps one live Sounds component, added to the main camera when created on demand. It starts
 * sounds either by cloning the vpart prefab with a clip number or by building a new AudioSource
 * for a resource name. A number or name is recorded when played and LateUpdate clears the records,
 * so a second request within the same frame plays nothing; the string form then returns the source
 * already started.
 */
using UnityEngine;
using System.Collections.Generic;

/// Sound再生時ににAttachするもの
/// 　　同時的な再生を抑制する（最初のインスタンスは再生するものの後続は捨てる）
public class Sounds : MonoBehaviour {
	public AudioSource vpart;
	private static Sounds me;
    private static AudioSource svpart = null;

    /// <summary>
    /// Weak references, so the cache does not keep clips alive; a collected or destroyed clip is
    /// loaded again.
    /// </summary>
    private Dictionary<string, System.WeakReference> cache_clips = new Dictionary<string, System.WeakReference>();

    private Dictionary<int, bool> frame_nos = new Dictionary<int, bool>();
    private Dictionary<string, AudioSource> frame_resources = new Dictionary<string, AudioSource>();

    public static Sounds Instance {
        get {
            if(! me) {
                me = Camera.main.gameObject.AddComponent<Sounds>();
            }
            return me;
        }
    }

    /// リソースファイルの読み込み
    public AudioClip LoadResource(string resource_name) {
        AudioClip clip = null;
        System.WeakReference wr = null;
        if(cache_clips.TryGetValue(resource_name, out wr)) {
            if(wr.IsAlive) {
                clip = (AudioClip)wr.Target;
            }
            if(clip) {
                return clip;
            }
        }
        clip = (AudioClip)Resources.Load(resource_name);
        cache_clips[resource_name] = new System.WeakReference(clip);
        return clip;
    }

	/// <summary>
	/// The newest instance replaces the old one, and its vpart becomes the prefab that Play(int)
	/// clones.
	/// </summary>
	void Awake() {
		svpart = vpart;
		if(me) {
			Destroy(me);
		}
		me = this;
	}
	
	/// サウンド
	public static void Play (int no, Transform prt) {
		if( Instance.frame_nos.ContainsKey(no) ) {
			return;
		}
		// vpart is expected to carry a SoundParts component, which receives the clip number before
		// its Start runs.
		AudioSource s = (AudioSource)Object.Instantiate(svpart);
		if(prt != null) {
			s.transform.parent = prt;
			s.transform.localPosition = Vector3.zero;
		}
		else {
			s.transform.position = Vector3.zero;
		}
		s.GetComponent<SoundParts>().SetNo( no );
		Instance.frame_nos[no] = true;
	}

    /// サウンド
    /// リソース名で再生する
    /// 戻り値はAudioSourceクラス
    public static AudioSource Play (string resource, Transform prt = null) {
		if( Instance.frame_resources.ContainsKey(resource) ) {
            return Instance.frame_resources[resource];
		}
        GameObject go = new GameObject();
        AudioSource s = go.AddComponent<AudioSource>();
		if(prt != null) {
			s.transform.parent = prt;
			s.transform.localPosition = Vector3.zero;
		}
		else {
			s.transform.position = Vector3.zero;
		}
		go.AddComponent<SoundParts>().SetResourceName( resource );
		Instance.frame_resources[resource] = s;
        return s;
    }

	void LateUpdate() {
		frame_nos.Clear();
		frame_resources.Clear();
	}
}
