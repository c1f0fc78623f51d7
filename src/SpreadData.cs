/*
 * Wraps one row of the spreads resource, a ResourceHash of named fields. It exposes the row's id,
 * title, note and two stamina values, taking the last three from a SubCategory when subcategory_id
 * is set. The rows load once on first use and are shared by every instance. Card positions are
 * parsed lazily from the results and points fields and then cached. Implicit conversions let a
 * ResourceHash and a SpreadData stand in for each other.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class SpreadData
{
	const string RESOURCE_PATH = "spreads";

	/// <summary>
	/// Neither the row nor the parsed positions are serialized, so a deserialized instance has no
	/// hash.
	/// </summary>
	[NonSerialized] ResourceHash hash;


	[Serializable]
	public class CardPosition
	{
		public string title;
		float position_x, position_y;
		public float degree;

		public CardPosition()
		{
		}

		public Vector2 position {
			get { return new Vector2(position_x, position_y); }
			set { position_x = value.x; position_y = value.y; }
		}
	}

	public string subcategory_id;
	[NonSerialized] List<CardPosition> _positions;

	/* コンストラクタ */
	public SpreadData(string spread_id)
	{
		// If no row has this id, hash stays null, and any getter that reads it throws.
		foreach (ResourceHash _h in resource_data) {
			if (_h["id"] == spread_id) {
				hash = _h;
				break;
			}
		}
	}

	private SpreadData()
	{
	}

	static ResourceStrings _resource_data = null;
	static ResourceStrings resource_data {
		get {
			if (_resource_data == null) {
				// The rows are loaded once and stay cached for every later lookup.
				_resource_data = StepDirector.LoadResourceStrings(RESOURCE_PATH);
			}
			return _resource_data;
		}
	}

	public string id {			get { return hash["id"];			}		}
	public string title {		get { return hash["title"];			}		}
	public string note {
		get {
			if (!string.IsNullOrEmpty(subcategory_id)) {
				var sub = SubCategory.Get(subcategory_id);
				return sub.note;
			}
			return hash["note"];	
		}
	}
	public int majer_stamina {
		get {
			if (!string.IsNullOrEmpty(subcategory_id)) {
				var sub = SubCategory.Get(subcategory_id);
				return sub.majer_stamina;
			}
			return hash.Int("majer_stamina");	
		}
	}
	public int miner_stamina {  
		get {
			if (!string.IsNullOrEmpty(subcategory_id)) {
				var sub = SubCategory.Get(subcategory_id);
				return sub.miner_stamina;
			}
			return hash.Int("miner_stamina");	
		}
	}		
	public List<CardPosition> positions {
		get {
			if (_positions == null) {
				_positions = new List<CardPosition>();
				var results = hash.Array("results");
				var points = hash.FloatArray("points");			// vector

				// points holds three floats per result: x, y and degree. For example, 4 results
				// need 12 floats. A mismatch here is only logged, and a result without its three
				// floats gets no position.
				if (results.Length * 3 != points.Length) {
					Debug.Log("Notice: UnMatch CardPosition Length\tNo="+this.id+"\t"+results.Length+" * 3 != "+points.Length);
				}

				// The loop stops at whichever list runs out first. For example, 4 results with 10
				// floats give 3 positions, because index 11 is missing for the fourth.
				for (int i = 0; i < results.Length && i*3+2 < points.Length; ++i) {
					CardPosition pos = new CardPosition();
					pos.title = results[i];
					pos.position = new Vector2(points[i*3], points[i*3+1]);
					pos.degree = points[i*3+2];
					_positions.Add(pos);
				}
			}
			return _positions;
		}
	}

	public Vector2 placeSize {
		get {
			Vector2 size = Vector2.zero;
			foreach (var pos in positions)
			{
				// placeSize is the largest absolute x and y over all positions, measured from the
				// origin, and it stays zero when there are no positions.
				if (size.x < Mathf.Abs(pos.position.x)) {
					size.x = Mathf.Abs(pos.position.x);
				}
				if (size.y < Mathf.Abs(pos.position.y)) {
					size.y = Mathf.Abs(pos.position.y);
				}
			}

			return size;
		}
	}

	public static List<SpreadData> ListNonCategory()
	{
		var list = new List<SpreadData>();
		foreach (ResourceHash _h in resource_data) {
			// Each converted row has no subcategory_id, so its stamina comes from the row itself,
			// and a row is kept if either value is positive.
			if (0 < ((SpreadData)_h).majer_stamina || 0 < ((SpreadData)_h).miner_stamina) {
				list.Add((SpreadData)_h);
			}
		}
		
		return list;
	}

	/* 暗黒キャストオペレータひゃっほう */
	public static implicit operator SpreadData(ResourceHash hash)
	{
		// Wraps the row directly, without searching by id.
		return new SpreadData()
		{
			hash = hash
		};
	}

	public static implicit operator ResourceHash(SpreadData spread)
	{
		return spread.hash;
	}
}
