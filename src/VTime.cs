using UnityEngine;

/// <summary>
/// The frame time the camera eases by.
/// </summary>
public class VTime
{
	public static float deltaTime
	{
		get { return Time.deltaTime; }
	}
}
