/*
 * Gives this object's renderer the chosen shader once at Start, then removes the component. With
 * shared_material_same_name on, it keeps the copied material in a weak-reference map keyed by
 * material and shader name and reuses a live entry as the shared material. Otherwise the renderer
 * gets its own material copy.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChangeShader : MonoBehaviour
{
	public Shader shader;
	public bool shared_material_same_name = true;

	private Dictionary<string, System.WeakReference> smaterials = new Dictionary<string, System.WeakReference>();

	void Start()
	{
		if (renderer && shader) {
			if (shared_material_same_name) {
				var key = renderer.sharedMaterial.name + ":" + shader.name;

				bool isSetted = false;
				System.WeakReference mref = null;
				if (smaterials.TryGetValue(key, out mref)){
					// A collected target is not reused, and a fresh copy replaces the entry.
					if (mref.IsAlive) {
						renderer.sharedMaterial = (Material)mref.Target;
						isSetted = true;
					}
				}

				if (!isSetted) {
					var material = renderer.material;
					material.shader = shader;
					renderer.sharedMaterial = material;
					smaterials[key] = new System.WeakReference(material);
				}
			} else {
				renderer.material.shader = shader;
			}
		}
		// A last check reassigns the shader on the shared material if it still differs.
		if (renderer && renderer.sharedMaterial.shader != shader) {
			renderer.sharedMaterial.shader = shader;	// なぜかうまくシェーダーが変更されない
		}
		Destroy(this);
	}
}
