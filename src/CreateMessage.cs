/*
 * Opens a MessageInput in Create mode, prefilled with the current spread result's text. Submitting
 * saves the new text into that result and clears StepDirector's reference to it. EndAnim closes
 * the input, fades this panel and destroys it after 0.5 s.
 */
using UnityEngine;
using System.Collections;

public class CreateMessage : Selector {
    public Transform vmessageinput;

    // Initialization
    void Start () {
        Transform tbg = Instantiate(vmessageinput) as Transform;
        MessageInput.Instance.mode = MessageInput.Mode.Create;
        ResultSpreadP result = StepDirector.Instance.result_spreadp;
        MessageInput.Instance.text = result.text;
        MessageInput.Instance.submitCallback = delegate (string text) {
            result.text = text;
            result.Save();
            StepDirector.Instance.result_spreadp = null;
        };
    }

	public override void EndAnim() {
		MessageInput.Instance.EndAnim();
		MeshAlpha.FadeWithWord(this, 0, 0.5f);
		StartCoroutine("end_wait");
	}
	
	IEnumerator end_wait() {
		yield return new WaitForSeconds(0.5f);

		Destroy(gameObject);
		yield break;
	}

    // Update is called once per frame
    void Update () {
    
    }
}
