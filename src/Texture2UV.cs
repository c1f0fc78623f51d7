/*
 * Bakes a tiling and offset into the UVs of the object's own mesh instead of changing the shared
 * material. Values start from the material's scale and offset on first access. Each change
 * recomputes every UV from the original UVs saved then, so changes never compound.
 */
using UnityEngine;

public class Texture2UV : MonoBehaviour {
    private Vector2 [] uvs;
    private Mesh mesh;

    private Vector2 _offset = Vector2.zero;
    private Vector2 _tiling = Vector2.one;
    public Vector2 tiling {
        get {
            init();
            return _tiling;
        }
        set {
            init();
            Vector2 old = _tiling;
            _tiling = value;
            if(_tiling != old) {
                ChangeUV(_tiling, _offset);
            }
        }
    }
    public Vector2 offset {
        get {
            init();
            return _offset;
        }
        set {
            init();
            Vector2 old = _offset;
            _offset = value;
            if(_offset != old) {
                ChangeUV(_tiling, _offset);
            }
        }
    }

    void Start() {
        enabled = false;
    }
    void init() {
        if(mesh == null) {
            MeshFilter mf = GetComponent<MeshFilter>();
            if(mf) {
                mesh = mf.mesh;
                if(mesh) {
                    uvs = mesh.uv;
                }
            }
            _tiling = renderer.sharedMaterial.mainTextureScale;
            _offset = renderer.sharedMaterial.mainTextureOffset;
        }
    }

    /// <summary>
    /// Divides out the material's own scale and offset, so its usual uv*scale+offset mapping lands
    /// on uv*tiling+offset. Example: with material scale 1, offset 0, tiling.x 2 and offset.x 0.5,
    /// uv.x 0.25 becomes 1.
    /// </summary>
    void ChangeUV(Vector2 tiling, Vector2 offset) {
        int count = uvs.Length;
        Vector2 [] new_uvs = new Vector2 [ count ];
        for(int i=0 ; i<count ; i++) {
            new_uvs[i].x = (uvs[i].x * tiling.x + (offset.x - renderer.sharedMaterial.mainTextureOffset.x)) / renderer.sharedMaterial.mainTextureScale.x;
            new_uvs[i].y = (uvs[i].y * tiling.y + (offset.y - renderer.sharedMaterial.mainTextureOffset.y)) / renderer.sharedMaterial.mainTextureScale.y;
        }
        mesh.uv = new_uvs;
    }
}
