/*
 * Turns a texture into a cloud of particle spawn points and emits particles in that shape through
 * the shared Symbols particle system. SetTexture keeps each pixel with alpha of at least 0.5 as a
 * point in a unit square centred on the object. Emit spawns a fraction of those points per call,
 * at the object's current scale, rotation and position. Setting symbols moves registration between
 * Symbols managers; Start joins the singleton and OnDestroy leaves it.
 */
using UnityEngine;

public class Symbol : MonoBehaviour {
	private const float TEX_BIAS = 0.1f;
	public Texture2D texture;

	Symbols _symbols;
	public Symbols symbols {
		get { return _symbols; }
		set {
			if(_symbols) { _symbols.Remove(this); }
			_symbols = value;
			if(_symbols) { _symbols.Add(this); }
		}
	}

	public struct Point {
		public float x, y;
		public Color color;
		public Point(float x, float y, Color color) {
			this.x = x;
			this.y = y;
			this.color = color;
		}
	}
	System.Collections.Generic.List<Point> points = new System.Collections.Generic.List<Point>();
	Vector2 resolution = Vector2.one;
	
	void Start () {
		if(texture) {
			SetTexture(texture);
		}
		
		if(!symbols) { symbols = Symbols.Instance; }
	}
	
	void OnDestroy() {
		if(symbols) { symbols = null; }
	}
	
	public void SetTexture(Texture2D tex) {
		points.Clear();
		Color[] data = tex.GetPixels();
		// Coordinates become x/width - 0.5, so a 4-pixel-wide row maps to -0.5, -0.25, 0 and 0.25;
		// GetPixels rows run bottom to top, so the image stays upright.
		resolution.x = 1.0f / tex.width;
		resolution.y = 1.0f / tex.height;
		for(int y=0;y<tex.height;y++){
			for(int x=0;x<tex.width;x++){
				Color color = data[y*tex.width+x];
				if(0.5f <= color.a) {
					Point point = new Point(x*resolution.x-0.5f, y*resolution.y-0.5f, color);
					points.Add(point);
				}
			}
		}
	}

	/// <summary>
	/// Emits about points.Count * per particles, e.g. 100 for 200 points with per 0.5, each at a
	/// random point jittered by up to a quarter pixel. The shape bobs vertically by up to 0.1 over
	/// time, and particle size grows with the object's scale, multiplied by 10 through the division
	/// by TEX_BIAS.
	/// </summary>
	public void Emit(float per) {
		ParticleSystem ps = symbols.ps;
		Vector3 scale = transform.lossyScale;	
		Vector3 pos = transform.position;
		Quaternion rot = transform.rotation;
		pos += Vector3.up * Mathf.Sin(Time.realtimeSinceStartup) * TEX_BIAS;
		float pmag = scale.magnitude;
		for(int i=0; i<points.Count * per; i++) {
			int index = Random.Range(0, points.Count);
			Point point = points[index];
			Vector3 p = new Vector3(point.x + Random.Range(-0.25f, 0.25f)*resolution.x, point.y + Random.Range(-0.25f, 0.25f)*resolution.y, 0);
			p.x *= scale.x;
			p.y *= scale.y;
			p.z *= scale.z;
			Vector3 position = pos + rot * p;
			
			ps.Emit(position, Vector3.zero, ps.startSize*Random.Range(0.5f,1.0f)*pmag/TEX_BIAS, ps.startLifetime*Random.Range(0.9f, 1f), point.color*ps.startColor);
		}
	}


}
