/*
 * Builds the message list from the saved "messages.txt" terms file, keeping only messages whose
 * "calc" term passes ServerData.CheckTerm. It also trims Data.accept_messages to the message
 * numbers still present in the file. Message reads its fields from the parsed hash. Present grants
 * a message's rewards once and logs them as an economy event through GLog.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Messages : List<Messages.Message>
{
	public Messages ()
	{
		// With no saved file the list stays empty and the accepted numbers are left untouched.
		string content = (string)SavePath.DeSerialize ("messages.txt", ServerData.SERVER_TERMS_PATH);
		if (content != null) {
			List<int> no_list = new List<int>();
			Clear ();
			ResourceStrings rss = ResourceStrings.Parse (content);
			foreach (ResourceHash rs in rss) {
				Message m = new Message ();
				foreach(KeyValuePair<string,string> kvp in rs){
					m.Add(kvp.Key, kvp.Value);
				}
				// Every number is collected, including messages filtered out by their term, so an
				// accepted message that is currently hidden keeps its acceptance record.
				no_list.Add(m.no);
				if (ServerData.CheckTerm (rs ["calc"]))
					Add (m);
			}
			if(Data.accept_messages == null)Data.accept_messages = new List<int>();
			List<int> accept_list = new List<int>();
			foreach(int n in Data.accept_messages){
				if(no_list.Contains(n))accept_list.Add(n);
			}
			Data.accept_messages = accept_list;
		}
	}
	
	public class Message : ResourceHash
	{
		public Message()
		{
		}
		public int no{
			get{ return Int("no"); }
		}
		public string title{
			get{ return this["title"]; }
		}
		public string note{
			get{ return this["note"]; }
		}
		public int crystal{
			get{ return Int("crystal"); }
		}
		public int coin{
			get{ return Int("coin"); }
		}
		public int friend{
			get{ return Int("friend"); }
		}
		public int rank{
			get{ return Int("event_rank"); }
		}
		public bool is_present{
			get{ 
				return crystal != 0 || coin != 0 || friend != 0;
			}
		}
		public bool is_accepted{
			get{ 
				if(Data.accept_messages != null)
					return Data.accept_messages.Contains(no);
				return false;
			}
		}
		public void Accept(){
			if(Data.accept_messages == null)
				Data.accept_messages = new List<int>();
			if(!Data.accept_messages.Contains(no))
				Data.accept_messages.Add(no);
		}
		/// <summary>
		/// Returns empty text for a message already accepted; otherwise it grants the rewards and
		/// marks the message accepted, so repeated calls grant only once.
		/// </summary>
		public string Present(){
			if(is_accepted)return string.Empty;
			string r = CalcPresent("message", no, crystal, friend, coin);
			Accept();
			return r;
		} 

		/// <summary>
		/// Adds each non-zero amount to Data and logs both the added amount and the new total. The
		/// single economy entry is queued through Send without a callback, so it goes to disk. For
		/// example, 5 crystals and nothing else gives one line of text and log values reason,
		/// plus_crystal 5 and the new crystal total.
		/// </summary>
		public static string CalcPresent(string reason, int reason_no, int add_crystal, int add_friend, int add_coin)
		{
			string utc = GLog.Values.utc;
			List<GLog.Values> logs = new List<GLog.Values>();
			GLog.Values vals = GLog.Values.Hash("reason", reason);
			if(0 != reason_no)
				vals.Add("reason_no", reason_no);
			string text = string.Empty;
			if(0 != add_crystal){
				Data.crystal_num += add_crystal;
				vals.Add("plus_crystal", add_crystal);
				vals.Add("crystal", Data.crystal_num);
				text += "クリスタル "+add_crystal+"獲得!\n";
			}
			if(0 != add_friend){
				Data.friend_point += add_friend;
				vals.Add("plus_friend", add_friend);
				vals.Add("friend", Data.friend_point);
				text += "フレンドポイント "+add_friend+"獲得!\n";
			}
			if(0 != add_coin){
				Data.coin_num += add_coin;
				vals.Add("plus_coin", add_coin);
				vals.Add("coin", Data.coin_num);
				text += "コイン "+add_coin+"獲得!\n";
			}
			logs.Add(GLog.Values.Hash("type", "economy", "vals", vals, "time", utc));
			GLog.Values values = new GLog.Values();
			values.path = "log.xml";
			values.Add("logs", logs);
			values.Send();

			return text;
		}
	}
}
