/*
 * Keeps a saved index of results, grouped by the UTC year and month of each result, and saves each
 * result under its own id. Set files a result into its month bucket, saves the result and then the
 * whole index. GetList reads the three buckets around a month and keeps the ids whose local date
 * falls in that month. Months are encoded as year * 12 + month, and year_months and results are
 * parallel lists that share one index.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class ResultListP {
	public const string PATH = "resultp";
	static private ResultListP loaded_list = null;
	public static ResultListP Instance
	{
		get
		{
            // Loaded once per run and then cached. When nothing is saved yet, an empty index is
            // created, and it is first written by Set.
            if (loaded_list != null) return loaded_list;
			object output = SavePath.DeSerialize("list",PATH);
			if (output==null)
			{
				loaded_list = new ResultListP();
			}
			else
			{
				loaded_list = (ResultListP)output;
			}
			return loaded_list;
		}
	}
    /// <summary>
    /// Parallel lists: the bucket of ids at index i belongs to the encoded month at index i, which
    /// is why Set appends to both.
    /// </summary>
    List<int> year_months = new List<int>();
    List<List<long>> results = new List<List<long>>();
    
    public void Set(ResultSpreadP result){
    	int year = result.utcDatetime.Year;
    	int month = result.utcDatetime.Month;
    	List<long> list = null;
    	int no = IndexOfYearMonth(year,month);
    	if (0 <= no)
    	{
    		list = results[no];
    	}
    	else
    	{
	    	year_months.Add(year * 12 + month);
	    	list = new List<long>();
	    	results.Add(list);
    	}
    	list.Add(result.id);
    	result.Save();

        SavePath.Serialize("list", this, PATH);
    }

    public int YearMonthRange(out int min_year,out int min_month,out int max_year,out int max_month)
    {
        // The current UTC month seeds both ends, so the range always includes the present month,
        // even when the index is empty.
        System.DateTime date = System.DateTime.UtcNow;
        int max = date.Year * 12 + date.Month;
        int min = date.Year * 12 + date.Month;
        foreach (int year_month in year_months)
        {
            if (max < year_month) max = year_month;
            if (year_month < min) min = year_month;
        }

        // Subtracting 1 before dividing keeps December in its own year: for 1212 = 100 * 12 + 12,
        // 1211 / 12 = 100 and 1211 % 12 + 1 = 12.
        min_year = (min - 1) / 12;
        min_month = (min - 1) % 12 + 1;
        max_year = (max - 1) / 12;
        max_month = (max - 1) % 12 + 1;
        return (max - min) + 1 +2;
    }

    static public System.DateTime Id2DateTime(long id)
    {
        // Ids are read as tick counts, and the result is shifted by the current local-minus-UTC
        // offset so that it is local time.
        return System.DateTime.MinValue + new TimeSpan(id) + (System.DateTime.Now - System.DateTime.UtcNow);
    }

    public List<long> GetList(int year,int month){

        List<long> list = new List<long>();
        // Buckets are keyed by UTC month but filtered by local month, so the neighbouring buckets
        // are searched too. month + i can be 0 or 13. That still works, because year * 12 + 0 is
        // the key of December of the year before and year * 12 + 13 that of January of the next
        // year.
        for (int i=-1;i<2;i++)
        {
            int search_month = month + i;
            int no = IndexOfYearMonth(year,search_month);
            if (0 <= no)
            {
                foreach (long id in results[no])
                {
                    System.DateTime date = Id2DateTime(id);
                    if (date.Year == year && date.Month == month){
                        list.Add(id);
                    }
                }
            }
        }

        // Sorts with the largest id first.
        list.Sort((x,y)=>{
            if (x==y)return 0;
            return (x<y)?1:-1;
        });
        return list;
    }

    public int IndexOfYearMonth(int year,int month)
    {
        int i = 0;
        foreach (int year_month in year_months)
        {
            if (year_month == year * 12 + month) return i;
            i ++;
        }
        return -1;
    }

    public bool ExistResult(ResultSpread result)
    {

        int no = IndexOfYearMonth(result.utcDatetime.Year,result.utcDatetime.Month);
        if (0 <= no && 0 <= results[no].IndexOf(result.id)){
            return true;
        }
        return false;
    }
}

[Serializable]
public class ResultSpreadP : ResultSpread
{
    public string text;
    public static ResultSpreadP Load (long id){
        return (ResultSpreadP) SavePath.DeSerialize(id+"",ResultListP.PATH);
    }

    public bool Save(){

        return SavePath.Serialize(id+"", this , ResultListP.PATH);
    }
}
