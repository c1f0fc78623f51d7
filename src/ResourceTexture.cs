/*
 * Loads textures from Resources by directory and file, renaming each one with a fixed prefix, and
 * finds a live object whose material uses a texture of a given name.
 */
using UnityEngine;

/// テクスチャの表記揺れを吸収する
public class ResourceTexture : MonoBehaviour {
    /// テクスチャ名にResourceTextureと付与しているので、これで取得する
	public static Texture2D Load(string dir, string file) {
		string rs = dir + "/" + file;
        string nm = "ResourceTexture" + rs;
		Texture2D t = (Texture2D)Resources.Load (rs);
		if(t == null) {
			return null;
		}
		t.name = nm;
		return t;
	}

    /// <summary>
    /// Returns the first matching material or null; textures loaded through Load carry the prefixed
    /// name, so that is the form to pass.
    /// </summary>
    public static Material SameTexture(string texture_name, System.Type objtype) {
        MonoBehaviour [] oo = (MonoBehaviour [])(Object.FindObjectsOfType(objtype));
        foreach(MonoBehaviour o in oo) {
            if(o.renderer && o.renderer.material &&
               o.renderer.material.mainTexture != null &&
               o.renderer.material.mainTexture.name == texture_name) {
                return o.renderer.material;
            }
        }
        return null;
    }
}
