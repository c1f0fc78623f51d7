/*
 * Loads tab-separated text tables from Unity Resources into lists of string dictionaries, one per
 * data row keyed by the header row, and picks localized cell values at read time. ParseText builds
 * the rows. The ResourceHash indexer looks up "key:languageId" before the plain key. The language
 * id comes from the static language_id property, which scans the "languages" table for the
 * PlayerPrefs or system language and caches the result. The typed getters (Float, Int, arrays,
 * pair lists) all read through that indexer, so they see the localized value too. Select and
 * Hash(int) query a loaded table, while the static Hash(filename, idx) re-reads a file for a
 * single row.
 */
using UnityEngine;
using System.Collections.Generic;

/// ResourcesフォルダからResourceStringsを読み込む
public class ResourceStrings : List<ResourceHash> {
    /// フィールド名　フィールドは必須項目
    private string [] headers;
    /// <summary>
    /// Loads the named TextAsset, copies its text, unloads the asset and parses the copy; a missing
    /// resource leaves an empty list.
    /// </summary>
    public ResourceStrings(string filename) {
        TextAsset file = (TextAsset)Resources.Load(filename);
        if(file == null) {
            return;
        }
        string file_text = file.text;
        Resources.UnloadAsset(file);
        file = null;
        ParseText(file_text);
    }

    /// <summary>
    /// Used by Parse, which fills the instance through ParseText.
    /// </summary>
    private ResourceStrings() {
    }


    /// <summary>
    /// Wraps rows that are already parsed, taking the column names from the first row's keys; rows
    /// are added as given, so each keeps the idx it had in its source table.
    /// </summary>
    public ResourceStrings(List<ResourceHash> llines) {
        if(llines.Count == 0) {
            return;
        }
        List<string> ll = new List<string>();
        foreach(string s in llines[0].Keys) {
            ll.Add(s);
        }
        headers = ll.ToArray();

        foreach(ResourceHash rh in llines) {
            Add(rh);
        }
    }

    /// <summary>
    /// Guards language_id against re-entry, because the lookup reads cells through the ResourceHash
    /// indexer, which itself asks for language_id.
    /// </summary>
    private static bool resource_language_loading = false;

    public static ResourceStrings language_resourcestrings { get; private set; }
    public static string defaultLangage {
        get {
            return Application.systemLanguage.ToString();
        }
    }
    /// <summary>
    /// Stored under a PlayerPrefs key and falls back to the system language name; setting it clears
    /// the cached id so the next language_id read scans the table again.
    /// </summary>
    public static string language {
        get {
            return PlayerPrefs.GetString("resourcestrings_language", defaultLangage);
        }
        set {
            PlayerPrefs.SetString("resourcestrings_language", value);
            _language_id = null;
        }
    }

    /// サーバから持ってきたlanguagesで上書き
    public static void SetLanguageResourceStrings(ResourceStrings server_language_resourcestrings) {
        language_resourcestrings = server_language_resourcestrings;
    }

    private static string _language_id;
    /// <summary>
    /// Returns the id column of the languages row that lists the current language and caches it
    /// once found; when nothing matches it stays null and the scan is repeated on every read.
    /// </summary>
    public static string language_id {
        get {
            if( _language_id != null ) {
                return _language_id;
            }
            // A nested read during the scan gets null, so the indexer falls back to the plain key;
            // this is how rh.Array("languages") and dflang["id"] below read their unsuffixed
            // columns.
            if(resource_language_loading) {
                return null;
            }
            resource_language_loading = true;
            // Reads from Resources only when no table was set by SetLanguageResourceStrings; a
            // missing languages resource gives an empty table, so no row matches.
            if(language_resourcestrings == null) {
                ///	Resフォルダ内のlanguages.txtを読む
                language_resourcestrings = new ResourceStrings("languages");
            }
            if(language_resourcestrings != null) {
                resource_language_loading = true;
                string language_value = language; // システムまたはPlayerPrefsのlanguageを取得
                ResourceHash dflang = null;
                // A "*" entry is taken only while no row has been chosen, and an exact
                // case-insensitive match replaces whatever was chosen. An exact match therefore
                // beats a wildcard in any row order, and among several exact matches the last one
                // wins. Example: rows {id=en, languages=English} and {id=def, languages=*} give en
                // for English in either order, and def for Japanese.
                foreach(ResourceHash rh in language_resourcestrings) { // 設定したlanguageが記載されているResourceHashを探す
                    string [] ll = rh.Array("languages");
                    foreach(string l in ll) {
                        if(l == "*") {
                            if(dflang == null) {
                                dflang = rh;
                                break;
                            }
                        }
                        else if(l.ToLower() == language_value.ToLower()) {
                            dflang = rh;
                            break;
                        }
                    }
                }
                if(dflang != null) {
                    _language_id = dflang["id"]; // idカラムの値を返す
                }
            }


            // Cleared before returning so that a later read after a language change can scan
            // again.
            resource_language_loading = false;

            return _language_id;
        }
    }

    /// <summary>
    /// Splits on \n and treats the first line as tab-separated column names. Each following
    /// non-empty line becomes a ResourceHash with one entry per column. Cells missing at the end of
    /// a short line become empty strings, and cells beyond the header count are ignored.
    /// </summary>
    private void ParseText(string text)
    {
        var idx = 0;
        var lines = text.Split ('\n');
        // Trim strips the trailing \r of CRLF files so the last column name is clean.
        headers = lines [0].Trim ().Split ('\t'); // 1行目はcolumn名
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        for(int i=1 ; i<lines.Length ; i++) {
            // Only truly empty lines are skipped, and idx numbering counts only the rows kept.
            if(lines[i] == string.Empty) {
                continue;
            }
            // Only spaces and \r are trimmed, not tabs, so trailing empty cells still keep their
            // column positions.
            var vals = lines[i].Trim (' ', '\r').Split ('\t');
            ResourceHash lhash = new ResourceHash();
            for(int v=0 ; v<headers.Length ; v++) {
                if(vals.Length <= v) {
                    lhash[headers[v]] = string.Empty;
                }
                else {
                    sb.Length = 0;
                    bool escape_sequence = false;
                    // Decodes backslash escapes: \n, \r and \t become control characters, and any
                    // other escaped character keeps its backslash. A backslash right after another
                    // one just keeps the escape open, and a lone backslash at the end of a cell is
                    // dropped. Example: a\nb becomes a, newline, b, while a\qb stays a\qb.
                    foreach(char c in vals[v]) {
                        switch(c) {
                        case '\\':
                            escape_sequence = true;
                            continue;
                        default:
                            break;
                        }
                        if(escape_sequence) {
                            switch(c) {
                            case 'n':
                                sb.Append('\n');
                                break;
                            case 'r':
                                sb.Append('\r');
                                break;
                            case 't':
                                sb.Append('\t');
                                break;
                            default:
                                sb.Append('\\');
                                sb.Append(c);
                                break;
                            }
                            escape_sequence = false;
                        }
                        else {
                            sb.Append(c);
                        }
                    }
                    lhash[headers[v]] = sb.ToString();
                }
            }
            // Matches the row number used by the static Hash(filename, idx), which counts
            // non-empty lines the same way.
            lhash.idx = (idx++);
            Add (lhash);
        }
    }

    /// <summary>
    /// Builds a table from text already in memory, with the same parsing as the file constructor.
    /// </summary>
    public static ResourceStrings Parse(string text) {
        ResourceStrings rs = new ResourceStrings();
        rs.ParseText(text);
        return rs;
    }

    /// <summary>
    /// Keeps rows where every key of where has an equal value, compared through the indexer so
    /// localized variants are used on both sides; an empty where keeps every row. Example: where
    /// {type=weapon, rare=1} keeps only rows with both values. The result keeps each row's original
    /// idx.
    /// </summary>
    public ResourceStrings Select(ResourceHash where) {
        List<ResourceHash> ll = new List<ResourceHash>();
        for (int i = 0; i < Length; i++) {
            ResourceHash rh = this.Hash(i);
            bool br = true;
            foreach (string key in where.Keys) { // where条件分繰り返し　複数指定するとAND条件になる
                if (rh[key] != where[key]) {
                    br = false; // 1個でも不一致がある場合
                    break;
                }
            }
            if(br) { // where条件に合致した場合
                ll.Add(rh);
            }
        }
        // 合致したResourceHashは以前のidxフィールドを保持IndexFromIDXで使用
        return new ResourceStrings(ll);
    }

    /// 指定idxのHashを返す　登場順なので0以外は特に意味ないが
    /// 配列的使い方で使ってるものもある
    public static ResourceHash Hash(string filename, int idx) {
        // Re-reads the whole file and builds only the row at position idx, counting non-empty
        // lines as ParseText does. Unlike ParseText, cells are not unescaped and idx is left at
        // -1. Returns null when the resource is missing or idx is negative or past the last row.
        TextAsset file = (TextAsset)Resources.Load(filename);
        if(file == null) {
            return null;
        }
        string [] lines = file.text.Split ('\n');
        string [] headers = lines [0].Trim ().Split ('\t');
        int n = 0;
        ResourceHash lhash = null;
        for(int i=1 ; i<lines.Length ; i++) {
            if(lines[i] == string.Empty) {
                continue;
            }
            if(n == idx) {
                var vals = lines[i].Trim (' ', '\r').Split ('\t');
                lhash = new ResourceHash();
                for(int ii=0 ; ii<headers.Length ; ii++) {
                    lhash[headers[ii]] = ii < vals.Length ? vals[ii] : string.Empty;
                }
            }
            n++;
        }
        Resources.UnloadAsset(file);
        file = null;
        return lhash;		
    }

    /// 指定idxのHashを返す
    public ResourceHash Hash(int idx) {
        // Out-of-range positions give null instead of throwing.
        if(idx < 0 || Length <= idx) {
            return null;
        }
        return this[idx];
    }

    public int Length {
        get {
            return Count;
        }
    }
}

/// リソースから取得した文字列を保持するクラス
public class ResourceHash : Dictionary<string,string>
{
    /// <summary>
    /// Per-key parse caches, created on first use; a cached value is kept for the life of the
    /// object, even if the cell is later set or the language changes.
    /// </summary>
    private Dictionary<string, float> cache_floats;
    private Dictionary<string, int> cache_ints;
    private Dictionary<string,int[]> cache_int_arrays;
    private Dictionary<string,float[]> cache_float_arrays;

    /// 本クラスの要素取得したResourceStringsでの何行目かを返す
    public int idx = -1;

    public ResourceHash() {
    }

    /// ResourcesStringsから取得したValueをStringで返す
    public new string this[string key] {
        // Looks up key:languageId first, then the plain key, and returns null instead of throwing
        // when neither exists. Example: with language_id ja, reading name returns the name:ja cell
        // if present, else name.
        get {
            string v = null;
            string id = ResourceStrings.language_id;
            if(! string.IsNullOrEmpty(id) && TryGetValue(key+":"+id, out v)) {
                return v; // 本来は指定したもののみ取得すべきだが、defaultがなくなったのであればユーザーの設定言語変更に気付きづらい
            }
            if(TryGetValue(key, out v)) {
                return v; // key+":"+languageがなかった時
            }
            return null;
        }
        set {
            // Stores under the exact key given, with no language suffix added.
            base[key] = value;
        }
    }

    /// ResourcesStringsから取得したValueをFloatに変換して返す
    public float Float(string key) {
        // Returns the cached value if there is one; otherwise it parses with the invariant
        // culture, so a dot is the decimal separator. A missing or unparsable cell returns 0 and
        // is not cached, so it is parsed again next time.
        try {
            float fv = 0;
            if(cache_floats == null) {
                cache_floats = new Dictionary<string, float>();
            }
            if(cache_floats.TryGetValue(key, out fv)) {
                return fv;
            }
            fv = float.Parse (this[key], System.Globalization.CultureInfo.InvariantCulture);
            cache_floats[key] = fv;
            return fv;
        }
        catch {
            return 0;
        }
    }

    /// ResourcesStringsから取得したValueをintに変換して返す
    public int Int(string key) {
        // Same caching as Float: a failed parse returns 0 and leaves nothing in the cache.
        try {
            int iv = 0;
            if(cache_ints == null) {
                cache_ints = new Dictionary<string, int>();
            }
            if(cache_ints.TryGetValue(key, out iv)) {
                return iv;
            }
            iv = int.Parse (this[key]);
            cache_ints[key] = iv;
            return iv;
        }
        catch {
            return 0;
        }
    }

    /// ResourcesStringsから取得したValueをパーセントとして解釈し、src_val分のintvalが指定されたとして結果を返す
    public float Per(string key, float src_val) {
        // A value ending in % is a share of src_val, and anything else is read as an absolute int.
        // Example: 50% with src_val 200 gives 100, and 30 gives 30 whatever src_val is. A missing
        // value, an unparsable one, or a decimal without % such as 30.5 gives 0.
        string v = this[key];
        if(v == null) {
            return 0;
        }
        int lp = v.LastIndexOf('%');
        if(lp == -1) {
            try {
                return int.Parse(v);
            }
            catch {
                return 0;
            }
        }
        float n = 0;
        try {
            n = float.Parse (v.Substring (0, lp), System.Globalization.CultureInfo.InvariantCulture);
            return (n * src_val / 100);
        }
        catch {
        }
        return 0;
    }

    /// ResourcesStringsから取得したValueをByteに変換して返す
    public int Byte(string key) {
        // Unlike Float and Int, a parse failure or missing key throws.
        return byte.Parse (this [key]);
    }

    /// <summary>
    /// Splits on commas and skips empty pieces, so 1,,2, gives [1, 2]. The same array instance is
    /// cached and returned on later calls, so changing its elements changes what later callers see.
    /// A bad number throws, and then nothing is cached.
    /// </summary>
    public int[] IntArray(string key) {
        int [] ret = null;
        if(cache_int_arrays == null) {
            cache_int_arrays = new Dictionary<string, int[]>();
        }
        if(cache_int_arrays.TryGetValue(key, out ret)) {
            return ret;
        }
        List<int> r = new List<int>();
        string [] ar = this[key].Split(',');
        foreach(string v in ar) {
            if(v != string.Empty) {
                r.Add (int.Parse(v));
            }
        }
        ret = r.ToArray();
        cache_int_arrays[key] = ret;
        return ret;
    }

    /// <summary>
    /// Same as IntArray, with floats parsed in the invariant culture.
    /// </summary>
    public float[] FloatArray(string key) {
        float [] ret = null;
        if(cache_float_arrays == null) {
            cache_float_arrays = new Dictionary<string, float[]>();
        }
        if(cache_float_arrays.TryGetValue(key, out ret)) {
            return ret;
        }
        List<float> r = new List<float>();
        string [] ar = this[key].Split(',');
        foreach(string v in ar) {
            if(v != string.Empty) {
                r.Add (float.Parse(v, System.Globalization.CultureInfo.InvariantCulture));
            }
        }
        ret = r.ToArray();
        cache_float_arrays[key] = ret;
        return ret;
    }

    /// ResourcesStringsから取得したValueを指定区切りで切り出し返す
    public string[] Array(string key) {
        // Keeps empty pieces, so a,,b gives three entries; the key must be present, since a null
        // value cannot be split.
        return this[key].Split(',');
    }

    /// ResourceStringsから取得したValueは:と,で区切られたペア配列になる
    public ResourceHash Hash(string key) {
        // Turns comma-separated name:value pairs into a new ResourceHash. Pieces without a colon
        // are skipped and anything after a second colon is ignored, so a:b:c gives a=b. A repeated
        // name throws because Add rejects duplicates.
        ResourceHash lhash = new ResourceHash ();
        // ペアを:で分割するとchar_barrier:2であれば"char_barrier"とSTR="2"というペアになる
        string [] ar = this[key].Split(',');
        foreach(string v in ar) {
            string[] hs = v.Split(':');
            if(2 <= hs.Length) {
                lhash.Add (hs[0], hs[1]);
            }
        }
        return lhash;
    }

    /// <summary>
    /// Yields the same pairs as Hash(key) lazily, without building a dictionary, so repeated names
    /// are all returned.
    /// </summary>
    public IEnumerator<KeyValuePair<string,string>> HashEnumerator(string key) {
        string [] vals = this[key].Split(',');
        foreach(string val in vals) {
            string[] hs = val.Split(':');
            if(2 <= hs.Length) {
                yield return new KeyValuePair<string,string>(hs[0], hs[1]);
            }
        }
    }

    /// <summary>
    /// Writes each raw entry as key:value joined by commas, removing the final comma; an empty hash
    /// gives an empty string.
    /// </summary>
    public override string ToString() {
        var sb = new System.Text.StringBuilder();
        foreach(var item in this) {
            sb.Append(item.Key);
            sb.Append(":");
            sb.Append(item.Value);
            sb.Append(",");
        }
        if(0 < sb.Length) {
            sb.Remove(sb.Length-1, 1);
        }
        return sb.ToString();
    }
}
