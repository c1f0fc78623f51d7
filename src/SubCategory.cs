/*
 * Wraps one row of the "subcategory" resource table, giving typed access to its fields and
 * look-ups by parent category or by id. An implicit cast turns ResourceHash rows into SubCategory
 * objects, which lets the loops return rows directly.
 */
using System.Collections.Generic;

public class SubCategory {
	private ResourceHash hash;

	public string id {
		get { return hash["id"]; }
	}
	public string category_id {
		get { return hash["category_id"];	}
	}
	public string title {
		get { return hash["title"]; }
	}
	public string note {
		get { return hash["note"]; }
	}
	public int majer_stamina {
		// Read with hash.Int, like miner_stamina below; the other properties are returned as
		// strings.
		get { return hash.Int("majer_stamina"); }
	}
	public int miner_stamina {
		get { return hash.Int("miner_stamina"); }
	}

	public SpreadData spread {
		get {
			// Builds a new SpreadData from the row's "spread" string on each access, tagged with
			// this row's id.
			return new SpreadData(hash["spread"]) {
				subcategory_id = id,
			};
		}
	}

	public static List<SubCategory> List(string category_id) {
		List<SubCategory> categorys = new List<SubCategory>();

		ResourceStrings categorys_strings = StepDirector.LoadResourceStrings("subcategory");

		foreach (ResourceHash rh in categorys_strings) {
			// Rows are kept in table order; an id with no matching rows gives an empty list.
			if (rh["category_id"] != category_id) {
				continue;
			}
			
			categorys.Add(rh);
		}

		return categorys;
	}


	public static SubCategory Get(string subcategory_id) {
		ResourceStrings subcategorys_strings = StepDirector.LoadResourceStrings("subcategory");

		foreach (ResourceHash rh in subcategorys_strings) {
			// Returns the first row whose id matches, or null if none does.
			if (rh["id"] == subcategory_id) {
				return rh;
			}
		}
		return null;
	}

	public static implicit operator SubCategory(ResourceHash hash) {
		return new SubCategory(){hash = hash};
	}

	public static implicit operator ResourceHash(SubCategory subcategory) {
		return subcategory.hash;
	}
}
