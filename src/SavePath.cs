/*
 * Saves objects with BinaryFormatter through an encrypting stream under persistentDataPath,
 * optionally in a subdirectory, and loads them back. Each save writes a new file named name.{hex
 * UTC ticks}.bin rather than overwriting, and Files lists a name's saves newest first by parsing
 * that suffix. DeSerialize tries them in that order, keeps the first that loads and deletes the
 * rest, so older or unreadable saves are removed only after a good load. The salt and password
 * handed to Crypter are built once by the nested generator XS from fixed seeds.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;

/// <summary>
/// persistentDataPath/{dirname}/{filename}.{時刻の16進}.binに暗号化して書き出し
/// </summary>
/// 
/// <remarks>
/// ゲームのデータセーブ用 シリアライズ
/// App.persistentDataPath/(dirname)/(filename)の形式でセーブするようにします
/// </remarks>
public class SavePath {
    static int sseed = 1000;
    static int pseed = 1200;

    static string _salt = null;
    static string _passwd = null;


    /// <summary>
    /// 32 characters drawn from the lowercase-and-digit alphabet by XS; the seed is a constant, so
    /// the same string comes out on every run, which lets files written in one session be read in
    /// another.
    /// </summary>
    public static string SALT {
        get {
            if(_salt == null) {
                const string ascis = "abcdefghijklmnopqrstuvwxyz0123456789";

                StringBuilder salt = new StringBuilder();
                XS rnd = new XS(sseed);
                for(int i=0 ; i<32 ; i++) {
                    salt.Append(ascis[rnd.Next(0, ascis.Length)]);
                }
                _salt = salt.ToString();
            }
            return _salt;
        }
    }
    /// <summary>
    /// Built the same way as SALT, from a different seed.
    /// </summary>
    public static string PASSWD {
        get {
            if(_passwd == null) {
                const string ascis = "abcdefghijklmnopqrstuvwxyz0123456789";

                StringBuilder passwd = new StringBuilder();
                XS rnd = new XS(pseed);
                for(int i=0 ; i<32 ; i++) {
                    passwd.Append(ascis[rnd.Next(0, ascis.Length)]);
                }
                _passwd = passwd.ToString();
            }
            return _passwd;
        }
    }

    static string _dataPath = null;
    /// <summary>
    /// Captures the last dot-free segment before a final .bin, the hex tick stamp; for example,
    /// save.8d1a.bin gives time 8d1a.
    /// </summary>
    static Regex reg = new Regex("\\.(?<time>[^\\.]+)\\.bin$");

    public static string dataPath {
        get {
            if(_dataPath == null) {
                _dataPath = Application.persistentDataPath;
            }
            return _dataPath;
        }
    }

    /// <summary>
    /// Builds the path for a new save; the tick stamp usually gives each save its own name, so
    /// saves accumulate until DeSerialize or Delete removes them. A failure to create the directory
    /// is ignored here and surfaces when the file is opened.
    /// </summary>
    public static string FileName(string filename, string dirname) {
        // 書き込み時はWEBもアプリも同じ
        string fn = filename + "." + Now + ".bin";
        string dp = dataPath;
        if(dirname != null) {
            dp = Path.Combine(dp, dirname);
            try {
                // 初回はディレクトリがないので作る
                if(! Directory.Exists(dp)) {
                    Directory.CreateDirectory(dp);
                }
            }
            catch{}
        }
        return Path.Combine(dp, fn);
    }


    public static bool Serialize(string filename, object obj) {
        return Serialize(filename, obj, null);
    }

    /// <summary>
    /// シリアライズしたデータを暗号化して保存する
    /// </summary>
    /// <param name="filename">ファイル名</param>
    /// <param name="obj">object</param>
    /// <returns>保存できたらtrue</returns>
    public static bool Serialize(string filename, object obj, string dirname) {
        try {
            string fn = FileName(filename, dirname);
            using(Stream stream = new FileStream(fn, FileMode.Create, FileAccess.Write)) {
                BinaryFormatter serializer = new BinaryFormatter();

                // The inner using disposes the encrypting wrapper before the outer one closes the
                // file.
                Crypter cr = new Crypter(SALT, PASSWD);
                using(Stream encstream = cr.WrapEncrypt(stream)) {
                    serializer.Serialize(encstream, obj);
                }
            }
            var fi = new FileInfo(fn);
            return true;
        }
        catch(Exception e) {
            Debug.LogError(e);
        }
        return false;
    }

    public static object DeSerialize (string filename) {
        return DeSerialize(filename, null);
    }

    /// シリアライズ前のオブジェクトに戻す
    public static object DeSerialize (string filename, string dirname){
        string savefile = null;
        object obj = null;
        // Files returns newest first, so the most recent readable save wins.
        List<string> nn = Files(filename, dirname);
        foreach(string n in nn) {
            Stream stream = null;
            try {
                stream = new FileStream(n, FileMode.Open, FileAccess.Read);
                stream.Seek(0, SeekOrigin.Begin);

                BinaryFormatter deserializer = new BinaryFormatter();

                Crypter cr = new Crypter(SALT, PASSWD);
                using(Stream decstream = cr.WrapDecrypt(stream)) {
                    obj = deserializer.Deserialize(decstream);
                }
            }
            catch (Exception e) {
                Debug.Log(filename+", "+dirname);
                Debug.LogError(e);
            }
            // The file stream is not in a using block, so it is closed here whether or not the
            // read succeeded.
            if(stream != null) {
                try {
                    stream.Close();
                }
                catch {
                }
            }
            if(obj != null) {
                savefile = n;
                break;
            }
        }
        // 正常にロードされていれば古いものは削除
        // 壊れたものも削除する
        if(savefile != null) {
            // Only after a successful load are the other saves deleted, both older ones and newer
            // ones that failed to load; if none loads, every file is left in place and null is
            // returned.
            foreach(string n in nn) {
                if(n != savefile) {
                    File.Delete(n);
                }
            }
        }
        return obj;
    }

    public static void Delete(string filename) {
        Delete(filename, null);
    }

    /// <summary>
    /// Removes every save file of this name, whatever its stamp.
    /// </summary>
    public static void Delete(string filename, string dirname) {
        List<string> nn = Files(filename, dirname);
        foreach(string n in nn) {
            File.Delete(n);
        }
    }

    private static string Now {
        get {
            return Convert.ToString(DateTime.UtcNow.Ticks, 16);
        }
    }

    /// <summary>
    /// Lists the saves of filename, newest first. The name check drops files with an extra dotted
    /// segment: for filename save, save.x.1a.bin matches both save.* and the regex, but save plus
    /// .1a.bin differs from its name, so it is skipped. A missing directory or an unparsable stamp
    /// is swallowed, and the files gathered so far are returned.
    /// </summary>
    public static List<string> Files(string filename, string dirname) {
        string dp = dataPath;
        if(dirname != null) {
            dp = Path.Combine(dp, dirname);
        }

        SortedList<long, string> rets = new SortedList<long, string>();

        try {
            string [] fns = Directory.GetFiles(dp, filename+".*");
            foreach(string fn in fns) {
                Match m = reg.Match(fn);
                if(m.Success && Path.GetFileName(fn) == filename + m.Value) {
                    rets.Add (Convert.ToInt64(m.Groups["time"].Value, 16), fn);
                }
            }
        }
        catch{}

        List<string> ll = new List<string>();
        foreach(string s in rets.Values) {
            ll.Add (s);
        }
        // SortedList orders stamps ascending; reversing puts the newest first.
        ll.Reverse();
        return ll;
    }

    /// <summary>
    /// 存在する場合セーブデータ用フォルダ以下を全て削除する
    /// </summary>
    public static void AllClear() {
        Clear(null);
    }

    /// <summary>
    /// With a directory name, deletes that subdirectory recursively; with null, deletes every
    /// subdirectory and file directly under persistentDataPath. Individual delete failures are
    /// ignored.
    /// </summary>
    public static void Clear(string dir) {
        string dp = dataPath;
        if(dir != null) {
            dp = Path.Combine(dp, dir);
            if(Directory.Exists(dp)) {
                try {
                    Directory.Delete(dp, true);
                }
                catch {
                }
            }
        }
        else {
            // ディレクトリ
            string [] ds = Directory.GetDirectories(dp);
            foreach(string d in ds) {
                try {
                    Directory.Delete(d, true);
                }
                catch{
                }
            }

            // ファイル
            string [] fs = Directory.GetFiles(dp);
            foreach(string f in fs) {
                try {
                    File.Delete(f);
                }
                catch{
                }
            }
        }
    }

    // 一覧取得
    public static List<string> List(string dir) {
        // Returns each distinct save name in dir, taken as the part before the .stamp.bin suffix,
        // so save.1a.bin and save.2b.bin both give save.
        string dp = dataPath;
        dp = Path.Combine(dp, dir);
        List<string> ret = new List<string>();

        try {
            string [] fns = Directory.GetFiles(dp);
            foreach(string fn in fns) {
                string base_fn = Path.GetFileName(fn);
                Match m = reg.Match(base_fn);
                if(m.Success) {
                    string code = base_fn.Substring(0, m.Index);
                    if(ret.Contains(code) == false) {
                        ret.Add (code);
                    }
                }
            }
        }
        catch{}

        return ret;
    }

    /// <summary>
    /// Small xorshift-style generator over four ints; the same seed always yields the same
    /// sequence.
    /// </summary>
    class XS {
        int w, x, y, z;
        public XS(int seed) {
            w = seed;
            // C# uses only the low five bits of an int shift count, so 16 + seed acts modulo 32.
            x = (seed << (16 + seed)) >> 16;
            y = w + x;
            z = x ^ y;
        }
        public int Next() {
            int t = x ^ (x << 11);
            x = y;
            y = z;
            z = w;
            return w = w ^ (w >> 19) ^ (t ^ (t >> 8));
        }
        public int Next(int minValue, int maxValue) {
            return (Next() >> 1) % (maxValue-minValue) + minValue;
        }
        public int Next(int maxValue) {
            return Next(0, maxValue);
        }
    }
}
