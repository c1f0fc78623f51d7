/*
 * Traces the outline of the opaque pixels (alpha above 0.5) in a rectangle of a texture and
 * returns it as a closed list of points in rectangle-relative units, optionally thinned to at most
 * max_num points. It finds a first opaque pixel, walks the boundary with an eight-neighbour scan
 * until it returns there, then drops points on straight runs. When thinning, it scores the
 * remaining points by edge length and turn angle and keeps the highest.
 */
using UnityEngine;
using System.Collections.Generic;

/// ピクセル位置のリストを作る
/// max_numが0ならマッシブ　ボックスコライダーの生成を想定
/// max_numが0以上ならポリゴンのマージ数の上限値
public class TextureCollider {
	public static Vector2 [] MakeVectors(Texture2D tex, Rect rect, Vector2 center, int max_num) {
        List<Vector2> vv = new List<Vector2>();

        int x = (int)rect.x;
        int y = (int)rect.y;
        int w = (int)rect.width;
        int h = (int)rect.height;
        // rect.y is counted from the top while GetPixels counts rows from the bottom, so the block
        // starts at tex.height - y - h; for example, a 256-high texture with y 10 and h 20 is read
        // from row 226.
        Color [] px = tex.GetPixels(x, tex.height - y - h, w, h);
        bool [,] map = new bool[w,h];
        bool found = false;
        int pbx = 0;
        int pby = 0;
        for(int ty=0 ; ty<h ; ty++) {
            for(int tx=0 ; tx<w ; tx++) {
                map[tx,ty] = true;
                if(0.5 < px[ty*w+tx].a) {
                    pbx = tx;
                    pby = ty;
                    found = true;
                    break;
                }
            }
            if(found) {
                break;
            }
        }
		
        int sx = pbx;
        int sy = pby;
        vv.Add (new Vector2(sx, sy));
        int[][] cnvs = new int [][] {
            new int[]{0, -1},
            new int[]{1, -1},
            new int[]{1, 0},
            new int[]{1, 1},
            new int[]{0, 1},
            new int[]{-1, 1},
            new int[]{-1, 0},
            new int[]{-1, -1}};
        int start = 0;
        for(;;) {
            for(int i=0 ; i<cnvs.Length ; i++) {
                int li = ((i + start) % cnvs.Length);
                int cx = pbx+cnvs[li][0];
                int cy = pby+cnvs[li][1];
                if(cx < 0 || w <= cx || cy < 0 || h <= cy) {
                    continue;
                }
                if(0.5 < px[cy*w+cx].a) {
                    pbx = cx;
                    pby = cy;
                    vv.Add (new Vector2(pbx, pby));
                    // The next scan begins two directions before the one just taken (li + 6 is li
                    // - 2 modulo 8), which keeps the walk on the boundary; for example, after a
                    // step along index 2 the next scan starts at index 0.
                    start = (li + 6);
                    break;
                }
            }
            // The walk stops on reaching the start pixel again. With no opaque neighbour nothing
            // moves and it stops at once, so a fully transparent rectangle ends with an empty
            // result.
            if(pbx == sx && pby == sy) {
                break;
            }
        }
		
        RemoveCollinearPoints(vv);


        // The walk re-adds the start pixel when it closes, and collinear removal never drops the
        // last entry, so this removes that duplicate.
        vv.RemoveAt(vv.Count-1);

        // Each point's score adds its two adjoining squared edge lengths, scaled by the rectangle
        // size, and its turn angle, each divided by its average. The max_num highest scores are
        // kept in original order, with ties taken by ascending index.
        if(0 < max_num && max_num < vv.Count) { // 頂点の数
            float[] length = new float[vv.Count];
            float[] angle = new float[vv.Count];

            float all_length = 0;
            float all_angle = 0;
            for(int i=0 ; i<vv.Count ; i++) {
                Vector2 v1 = vv[(i+1) % vv.Count] - vv[i];
                Vector2 v2 = vv[i] - vv[(i-1+vv.Count) % vv.Count];
                v1 = new Vector2(v1.x / w, v1.y / h);
                v2 = new Vector2(v2.x / w, v2.y / h);
                float ln = v1.sqrMagnitude + v2.sqrMagnitude;
                float an = Vector2.Angle(v1, v2);
                length[i] = ln;
                angle[i] = an;
                all_length += ln;
                all_angle += an;
            }
            float av_length = all_length / vv.Count;
            float av_angle = all_angle / vv.Count;
            float[] evaluation = new float[vv.Count];

            float all_evaluation = 0;
            for(int i=0 ; i<vv.Count ; i++) {
                float ev = length[i] / av_length + angle[i] / av_angle;
                evaluation[i] = ev;
                all_evaluation += ev;
            }

            SortedDictionary<float, List<int>> ll = new SortedDictionary<float, List<int>>();
            for(int i=0 ; i<vv.Count ; i++) {
                float ev = evaluation[i];
                if(ll.ContainsKey(ev) == false) {
                    ll.Add(ev, new List<int>());
                }
                ll[ev].Add(i);
            }

            SortedDictionary<int, bool> evls = new SortedDictionary<int, bool>();
            float[] rer_ev = new float[ll.Keys.Count];
            ll.Keys.CopyTo(rer_ev, 0);
            System.Array.Reverse(rer_ev);
            foreach(float k in rer_ev) {
                foreach(int v in ll[k]) {
                    evls.Add(v, true);

                    if(max_num <= evls.Count) {
                        break;
                    }
                }
                if(max_num <= evls.Count) {
                    break;
                }
            }

            List<Vector2> rvv = new List<Vector2>();
            foreach(int k in evls.Keys) {
                rvv.Add (vv[k]);
            }
            vv = rvv;
            RemoveCollinearPoints(vv);
        }

        Vector2 [] rets = new Vector2[vv.Count];
        int rx = 0;
        foreach(Vector2 v in vv) {
            // Pixel centres map into 0..1 of the rectangle and are then shifted by center; for
            // example, with w 20, pixel 9 gives 0.475 before the shift.
            rets[rx++] = new Vector2((v.x+0.5f) / w, (v.y+0.5f) / h) - center;
        }

		
        return rets;
	}

    /// <summary>
    /// Drops the middle of any three consecutive points whose two steps point the same way, then
    /// rechecks the same position against its new neighbours.
    /// </summary>
    private static void RemoveCollinearPoints(List<Vector2> poses) {
        for(int i=2 ; i<poses.Count ; i++) {
            Vector2 v1 = (poses[i] - poses[i-1]);
            Vector2 v2 = (poses[i-1] - poses[i-2]);
            if(v1.normalized == v2.normalized) {
                poses.RemoveAt(i-1);
                i--;
                continue;
            }
        }
    }
}
