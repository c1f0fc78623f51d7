/*
 * Writes four frame rates to this object's TextMesh each frame. These are the rate implied by the
 * fixed timestep, the measured rate of FixedUpdate calls in real time, the current Update rate and
 * a smoothed average of it.
 */
using UnityEngine;

public class FrameRate : MonoBehaviour
{
	private float frameRate;
	private float fixedFrameRate;
	private float realFixedFrameRate;
	private int fixedcnt;
	private float avgFrameRate;
	private float fixedstarttime;

	void Start()
	{
	}

	void FixedUpdate()
	{
		if (Time.fixedDeltaTime != 0f) {
			fixedFrameRate = 1.0f / Time.fixedDeltaTime;

			if (fixedcnt == 0) {
				fixedstarttime = Time.realtimeSinceStartup;
			}
			float now = Time.realtimeSinceStartup;
			if (now - fixedstarttime > 0) {
				// Counts the calls since the window began, and the window restarts every 60 calls.
				// For example, 30 calls over 0.6 s gives 50.
				realFixedFrameRate = (fixedcnt * 1) / (now - fixedstarttime);
			}
			fixedcnt++;
			if (fixedcnt >= 60) {
				fixedcnt = 0;
			}
		}
	}

	void Update()
	{
		if (Time.deltaTime != 0) {
			frameRate = 1 / Time.deltaTime;
			if (avgFrameRate == 0) {
				avgFrameRate = frameRate;
			}
			// A running average that weights each new sample by 1/30, seeded by the first sample.
			avgFrameRate = (avgFrameRate * 29 + frameRate) / (30);
		}

		TextMesh tm = GetComponent<TextMesh>();
		tm.text = "rf:" + Mathf.RoundToInt(realFixedFrameRate) + "\tf:" + Mathf.RoundToInt(fixedFrameRate) + "\tau:" + Mathf.RoundToInt(avgFrameRate) + "\tu:" + Mathf.RoundToInt(frameRate);
		renderer.sortingOrder = short.MaxValue;	// 最大空プライオリティで表示
	}
}
