/*
 * Moves a transform's local scale into the mesh through MeshHelper.Scale and resets the scale to
 * one. It does this once at Start, either for this object or for every MeshFilter below it, then
 * removes itself.
 */
using UnityEngine;

// rotationでTransform.scaleを変えても、Mesh.boundsは更新されない。
// このスクリプトはmeshを直接編集して強制的にbounds更新する。
// 結果的にフラスタムカリングが正常になる。
public class ScaleFitMesh : MonoBehaviour {
    // childrenがtrueだとChildrenも処理する
    public bool children;
	void Start () {
        if(children) {
            MeshFilter [] mfs = GetComponentsInChildren<MeshFilter>();
            foreach(MeshFilter mf in mfs) {
                MeshHelper mh = MeshHelper.Attach(mf);
                Vector3 pscale = mf.transform.localScale;
                mh.Scale(pscale);
                mf.transform.localScale = Vector3.one;
                // Each direct child's scale and local position are multiplied by the scale just
                // taken off its parent, so it keeps its size and offset relative to that parent.
                foreach(Transform tm in mf.transform) {
                    if(mf.transform != tm) {
                        Vector3 tpscale = tm.localScale;
                        tpscale.x *= pscale.x;
                        tpscale.y *= pscale.y;
                        tpscale.z *= pscale.z;
                        tm.localScale = tpscale;
                        Vector3 tplpos = tm.localPosition;
                        tplpos.x *= pscale.x;
                        tplpos.y *= pscale.y;
                        tplpos.z *= pscale.z;
                        tm.localPosition = tplpos;
                    }
                }
            }
        }
        else {
            MeshHelper mh = MeshHelper.Attach(this);
            Vector3 scale = transform.localScale;
            mh.Scale(scale);
            transform.localScale = Vector3.one;
        }
        Object.Destroy(this);
	}
}
