/*
 * Keeps saved spread results in one list stored under "result_list", newest first. Trimming to MAX
 * entries happens only after ResultListConvert reports that conversion has finished.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ResultList : List<ResultSpread>{
  public const int MAX = 30;

  private static ResultList loaded_list = null;

  public static ResultList Instance{
    get{
      if(loaded_list != null)
        return loaded_list;
      object saved = SavePath.DeSerialize("result_list");
      if(saved == null)
        loaded_list = new ResultList();
      else
        loaded_list = (ResultList)saved;
      return loaded_list;
    }
  }
  
  public ResultList(){
  }
  
  /// <summary>
  /// Before conversion finishes, the list is saved untrimmed; afterwards ClipMax trims it and saves
  /// it.
  /// </summary>
  public void Add(ResultSpread result_spread){
    base.Add(result_spread);
    SortDate(); 
    if(!ClipMax()){
      Save();
    }
  }
  
  public bool ClipMax(){
    if(ResultListConvert.converted){
      SortDate();
      if(MAX < Count)
        RemoveRange(MAX, Count-MAX);
      Save();
      return true;
    }
    return false;
  }
  
  public bool Save(){
    return SavePath.Serialize("result_list", this);
  }
  
  /// <summary>
  /// Sorts newest first by UTC time.
  /// </summary>
  public void SortDate(){
    this.Sort(delegate(ResultSpread x, ResultSpread y) {
			if(x.utcDatetime == y.utcDatetime)return 0;
			return x.utcDatetime < y.utcDatetime ? 1 : -1;
		});
  }
}
