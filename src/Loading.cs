/*
 * Loading screen. Start keeps the original title text, requests the term load and starts
 * wait_loaded. wait_loaded polls every frame until the state is Loaded or Error. It then applies
 * any saved language table, advances the step by one and calls EndAnim. Until then, Update appends
 * 0 to 3 dots, cycling once per second.
 */
using UnityEngine;
using System.Collections;

public class Loading : MonoBehaviour {

	private string init_loading_text;
	private Word loading_word;
	IEnumerator Start() {
		loading_word = transform.FindChild("Title").GetComponent<Word>();
		init_loading_text = loading_word.text;
	
		ServerData.LoadTerm();
		StartCoroutine("wait_loaded");
		
		yield return 0;
	}
	
	private IEnumerator wait_loaded() {
		while(true) {
			switch(ServerData.term_values.state) {
			case GLog.Values.State.Loaded:
			case GLog.Values.State.Error:
				string lang = (string)SavePath.DeSerialize("language.txt", ServerData.SERVER_TERMS_PATH);
				if(lang != null) {
					ResourceStrings.SetLanguageResourceStrings(ResourceStrings.Parse(lang));
				}
				++StepDirector.Instance.step;
				
				EndAnim();
				yield break;
			}
			yield return 0;
		}
	}
	
	float timer;
	bool end_flag;
	void Update() {
		if(end_flag) { return; }
	
		timer += Time.deltaTime;
		
		string eles = string.Empty;
		
		// The dot count is the whole seconds modulo 4; for example, timer 5.3 gives 1 dot.
		for(int i = 0; i < (int)timer % 4; ++i) {
			eles += ".";
		}
		
		loading_word.text = init_loading_text + eles;
	}
	
	void EndAnim() {
		// end_flag stops the dot cycle. The collider is removed after 0.5 s and the object after 2
		// s, while the title slides down and the children fade over 1.5 s.
		end_flag = true;
	
		iTween.MoveBy(loading_word.gameObject, iTween.Hash(
			"y", -0.01f,
			"time", 1.5f,
			"easetype", iTween.EaseType.easeOutQuad
		));
	
		MeshAlpha.FadeInChildren(this, 0, 1.5f);
		
		Destroy(collider, 0.5f);
		Destroy(gameObject, 2f);
	}
}
