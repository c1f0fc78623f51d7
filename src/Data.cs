/*
 * Keeps the player's save state in static fields. Init loads it from disk or resets it, and either
 * way sends an economy log of coin, crystal and friend points. Save snapshots the fields into
 * SerializableData on a background thread. On load, that class copies its fields back into Data
 * through the deserialization callback. Crystals are saved apart from that snapshot, under their
 * own "Crystal" key.
 */
using System.Collections.Generic;
using UnityEngine;

public class Data {
    public static PlayerStatus player;
    public static List<int> accept_messages;
    public static System.DateTime one_date;
    public static int one_day_cnt;
    public static int total_day_cnt;
    public static string uid = null;
    public static string uname = null;
    public static string ukey = null;
    public static string invitation_id = null;
    public static bool invitationed = false;

    private static int _coin_num = 0;
    public static int coin_num {
        get {
            return _coin_num;
        }
        set {
            _coin_num = value;
        }
    }

    private static bool crystal_loaded = false;
    private static int _crystal_num = 0;
    public static int crystal_num {
        get {
            // Loaded lazily on first read; if nothing was saved the count stays 0.
            if (!crystal_loaded) {
                object saved = SavePath.DeSerialize("Crystal");
                if (saved != null) {
                    _crystal_num = (int)saved;
                }
                crystal_loaded = true;
            }
            return _crystal_num;
        }
        set {
            int old = _crystal_num;
            _crystal_num = value;
            // Written both through SavePath and to PlayerPrefs on every set.
            SavePath.Serialize("Crystal", _crystal_num);
            PlayerPrefs.SetInt("Crystal", _crystal_num);
        }
    }


    private static int _friend_point = 0;
    public static int friend_point {
        get {
            return _friend_point;
        }
        set {
            _friend_point = value;
        }
    }

    private static bool inited = false;
    public static void Init() {
        if (!inited) {
            if (!Load()) {
                Reset();
            } else {
                var logs_array = new List<GLog.Values>();
                GLog.Values val = GLog.Values.Hash(
                    "coin", coin_num,
                    "crystal", crystal_num,
					"friend", friend_point,
                    "reason", "load"
                );
                logs_array.Add(GLog.Values.Hash(
                    "type", "economy",
                    "vals", val,
                    "time", GLog.Values.utc
                ));

                GLog.Values vals = new GLog.Values();
                vals.path = "log.xml";
                vals.Add("logs", logs_array);
                vals.Send();

            }
            inited = true;
        }
    }

    public static void Reset() {
        SavePath.AllClear();
        player = new PlayerStatus();
        accept_messages = new List<int>();
        one_date = System.DateTime.UtcNow;
        one_day_cnt = 0;
        total_day_cnt = 0;
        coin_num = 0;
        friend_point = 0;
        // Writes the backing field directly, so neither SavePath nor PlayerPrefs is written for
        // crystals here.
        _crystal_num = 0;

        // The previous uid is kept so the reset log can record it.
        var old_uid = uid;

        uid = null;
        uname = null;
        ukey = null;
        invitation_id = null;
        invitationed = false;

		ServerData.ResetFlags();

        Save();

        GLog.Instance.Reset();
        ServerData.Reset();

        var logs_array = new List<GLog.Values>();
        GLog.Values val = GLog.Values.Hash(
            "coin", coin_num,
            "crystal", crystal_num,
			"friend", friend_point,
            "reason", "init"
        );
        if (!string.IsNullOrEmpty(old_uid)) {
            val.Add("old_uid", old_uid);
        }
        logs_array.Add(GLog.Values.Hash(
            "type", "economy",
            "vals", val,
            "time", GLog.Values.utc
        ));

        GLog.Values vals = new GLog.Values();
        vals.path = "log.xml";
        vals.Add("logs", logs_array);
        vals.Send();
    }

    private static object save_guard = new object();
    public static void Save() {
        // The snapshot is taken inside the thread, so it holds the field values at the time it
        // runs. The lock makes overlapping saves write one at a time.
        new RunThread(delegate() {
            lock (save_guard) {
                SerializableData data = new SerializableData();
                bool result = SavePath.Serialize("data", data);
                Debug.Log("Save:" + result);
            }
        });
    }

    /// <summary>
    /// The statics are filled by SerializableData.OnDeserialization during DeSerialize, so the
    /// return value only reports whether a save existed.
    /// </summary>
    public static bool Load() {
        SerializableData data = (SerializableData)SavePath.DeSerialize("data");
        if (data != null) {
            return true;
        }
        return false;
    }
};




[System.Serializable]
public class SerializableData : System.Runtime.Serialization.IDeserializationCallback {
    public PlayerStatus player;
    public List<int> accept_messages;
    public System.DateTime one_date;
    public int one_day_cnt;
    public int total_day_cnt;
    public string uid;
    public string uname;
    public string ukey;
    public string invitation_id;
    public bool invitationed;
    /// <summary>
    /// Crystals are not part of this snapshot; they are saved under "Crystal" by Data.crystal_num.
    /// </summary>
    private int coin_num;
    private int friend_point;

    public SerializableData() {
        coin_num = Data.coin_num;
        friend_point = Data.friend_point;
        accept_messages = Data.accept_messages;
        one_date = Data.one_date;
        one_day_cnt = Data.one_day_cnt;
        total_day_cnt = Data.total_day_cnt;
        player = Data.player;
        uid = Data.uid;
        uname = Data.uname;
        ukey = Data.ukey;
        invitation_id = Data.invitation_id;
        invitationed = Data.invitationed;
    }

    void System.Runtime.Serialization.IDeserializationCallback.OnDeserialization(object sender) {
        Init();
    }

    /// <summary>
    /// Undoes the constructor: each captured field is copied back into the matching Data static.
    /// </summary>
    protected void Init() {
        Data.coin_num = coin_num;
        Data.friend_point = friend_point;
        Data.accept_messages = accept_messages;
        Data.one_date = one_date;
        Data.one_day_cnt = one_day_cnt;
        Data.total_day_cnt = total_day_cnt;
        Data.player = player;
        Data.uid = uid;
        Data.uname = uname;
        Data.ukey = ukey;
        Data.invitation_id = invitation_id;
        Data.invitationed = invitationed;
    }
};
