/*
 * Lists the subcategories of the category chosen in StepDirector, clearing any earlier subcategory
 * choice. On touch it stores the chosen subcategory and advances StepDirector to the next step.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;	//Linq
using System.Text.RegularExpressions;	//正規表現 IGNORE CASE

public class SubCategoryHSelector : HSelector {
	protected override List<ResourceHash> GetResourceHashes() {
		StepDirector.Instance.subcategory = null;
		
		// Needs StepDirector.Instance.category to be set, since its id is read here.
		List<SubCategory> subcategories = SubCategory.List(StepDirector.Instance.category.id);
		
		int index = 0;
		List<ResourceHash> resstr = new List<ResourceHash>();
		foreach(SubCategory subcategory in subcategories) {
			resstr.Add((ResourceHash)subcategory);
			index ++;
		}
		return resstr;
	}
	
	public override void OnTouch(HMenu menu) {
		if(ended) { return; }
		StepDirector.Instance.subcategory = (SubCategory)menu.hash;
		StepDirector.Instance.step = StepDirector.Instance.step+1;
	}
}
