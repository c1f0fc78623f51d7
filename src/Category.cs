/*
 * Wraps one row of the "category" resource table, with look-ups that filter rows by event type or
 * find one by id. The implicit cast from ResourceHash lets the loops return rows directly as
 * Category objects.
 */
using System.Collections.Generic;
using UnityEngine;

public class Category {
	private ResourceHash hash;

	public string id {
		get { return hash["id"]; }
	}
	public string title {
		get { return hash["title"];	}
	}
	public string note {
		get { return hash["note"]; }
	}

	private Texture2D _image;

	public Texture2D image {
		get {
			// The image is looked up once and cached. Server-downloaded bytes are tried first, and
			// the bundled "Symbols" texture is used if none are found.
			if (!_image) {
				object texture_bytes = SavePath.DeSerialize("symbol" + id + ".png", ServerData.SERVER_TERMS_PATH);
				if (texture_bytes != null) {
					_image = ServerData.Bytes2Texture((byte[])texture_bytes);
				}
				if (!_image) {
					_image = ResourceTexture.Load("Symbols", "Symbol" + id);
				}
			}
			return _image;
		}
	}

    public static List<Category> List(int event_type) {
		List<Category> categorys = new List<Category>();

		ResourceStrings categorys_strings = StepDirector.LoadResourceStrings("category");

		foreach (ResourceHash rh in categorys_strings) {
			if (rh.Int("event") != event_type) {
				continue;
			}

			// Rows with a "calc" entry are listed only if ServerData.CheckTerm accepts that
			// expression; rows without one always pass.
			if (rh["calc"] != null) {
				if (!ServerData.CheckTerm(rh["calc"])) {
					continue;
				}
			}

			categorys.Add(rh);
		}

		return categorys;
	}

	public static Category Get(string category_id) {
		ResourceStrings categorys_strings = StepDirector.LoadResourceStrings("category");

		foreach (ResourceHash rh in categorys_strings) {
			if (rh["id"] == category_id) {
				return rh;
			}
		}
		return null;
	}

	public static implicit operator Category(ResourceHash hash) {
		return new Category(){hash = hash};
	}

	public static implicit operator ResourceHash(Category category) {
		return category.hash;
	}
}
