/*
 * Records one spread result: its cards, category, subcategory and spread ids, and its UTC creation
 * time. The creation time also serves as its id. Make64 packs the result into a Base64 string, and
 * ConvertP copies the fields into a ResultSpreadP.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
public class ResultSpread{
  public int event_type;
  public string category_id;
  public string subcategory_id;
  public string spread_id;
  public bool bookmark;
  protected DateTime utc = DateTime.UtcNow;
  public List<CardState> cards = new List<CardState>();
  public ResultSpread(){
  }
  
  /// <summary>
  /// Equals the creation time in ticks.
  /// </summary>
  public long id{
    get{return utc.Ticks;}
  }
  public DateTime utcDatetime{
    get{return utc;}
  }
  public DateTime localDatetime{
    get{
      return utc + (DateTime.Now - DateTime.UtcNow);
    }
  }
  public Category category{
    get{return Category.Get(category_id);}
  }
  public SubCategory subcategory{
    get{return SubCategory.Get(subcategory_id);}
  }
  public SpreadData spread_data{
    get{return new SpreadData(spread_id);}
  }
  
  /// <summary>
  /// Layout: one byte holding the spread's position count, then each card's state as a 2-byte
  /// ushort in machine byte order. After that comes UTF-8 text with five comma-separated fields per
  /// card: x, y and degree in invariant culture, the position title, and the card name, with commas
  /// in both names replaced by spaces. cards needs at least as many entries as positions. Two
  /// positions give 5 bytes followed by 10 fields.
  /// </summary>
  public string Make64(){
    List<byte> bs = new List<byte>();
    int max_card = spread_data.positions.Count;
    bs.Add((byte)max_card);
    System.Text.StringBuilder sb = new System.Text.StringBuilder();
    for(int i=0;i<max_card;++i){
      CardState state = cards[i];
      ushort i16 = (ushort)state;
      bs.AddRange(System.BitConverter.GetBytes(i16));
      SpreadData.CardPosition pos = spread_data.positions[i];
      sb.Append(
        pos.position.x.ToString(System.Globalization.CultureInfo.InvariantCulture)+","+
        pos.position.y.ToString(System.Globalization.CultureInfo.InvariantCulture)+","+
        pos.degree.ToString(System.Globalization.CultureInfo.InvariantCulture)+","+
        pos.title.Replace(',',' ')+","+
        state.result.name.Replace(',',' ')+",");
    }
    // Drops the comma after the last field.
    sb.Remove(sb.Length-1,1);
    bs.AddRange(
      System.Text.Encoding.UTF8.GetBytes(
      sb.ToString()
    ));
    return System.Convert.ToBase64String(bs.ToArray());
  }
  
  /// <summary>
  /// The new object shares this cards list rather than a copy.
  /// </summary>
  public ResultSpreadP ConvertP(){
    return new ResultSpreadP(){
      utc = utc,
      cards = cards,
      event_type = event_type,
      category_id = category_id,
      subcategory_id = subcategory_id,
      spread_id = spread_id
    };
  }
  
  public ResultSpread CloneTest(){
    return new ResultSpread(){
			utc = new System.DateTime(UnityEngine.Random.Range(2014,2016), UnityEngine.Random.Range(1,12), UnityEngine.Random.Range(1,28), UnityEngine.Random.Range(0,23), UnityEngine.Random.Range(0,59), UnityEngine.Random.Range(0,59)),
			cards = cards,
      event_type = event_type,
      category_id = category_id,
      subcategory_id = subcategory_id,
      spread_id = spread_id
		};
  }
}
