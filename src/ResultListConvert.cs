using UnityEngine;
using System.Collections;

public class ResultListConvert : MonoBehaviour
{
  private static bool _converted = false;
  public static bool converted{
    get{return _converted;}
  }
  
	void Start ()
	{
	  StartCoroutine("convert_loop");
	}
  
  /// <summary>
  /// Copies each saved result into ResultListP unless it already exists there, one per frame on a
  /// worker thread. A result added during the loop sorts to index 0, already passed; OpenSpread
  /// sets it in ResultListP itself.
  /// </summary>
  IEnumerator convert_loop(){
    for(int i=0;i<ResultList.Instance.Count;++i){
      ResultSpread result = ResultList.Instance[i];
		  RunThread rt = new RunThread (
		    delegate() {
          if(!ResultListP.Instance.ExistResult(result))
            ResultListP.Instance.Set(result.ConvertP());
        }
      );
      while(rt.alive){
    		yield return 0;
      }
      if(i%100==99){
        Debug.Log("Converting LisultP:"+i);
      }
  		yield return 0;
    }
    Debug.Log("Converted LisultP:"+ResultList.Instance.Count);
    // From here on, ResultList.Add trims the list to MAX.
    _converted = true;
    ResultList.Instance.ClipMax();
    enabled = false;
  }
}
