/*
 * Builds this selector's rows by copying each entry of the "agreement" resource strings into a new
 * list, after setting the menu margin.
 */
using UnityEngine;
using System.Collections.Generic;

public class AgreementHDetail : HSelector {

	protected override List<ResourceHash> GetResourceHashes() {
    HAutoMenu.margin = 0.1f;
		ResourceStrings rows = StepDirector.LoadResourceStrings( "agreement" );
		List<ResourceHash> list = new List<ResourceHash>();
    foreach( ResourceHash addrow in rows) {
			list.Add( addrow );
		}
		return list;
	}
}
