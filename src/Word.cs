/*
 * Renders a string as a Unity mesh of glyph quads, with optional rich-text tags for color,
 * outline, size, height, line spacing, bold and italic. The text is parsed into CharacterInfos, a
 * list of style runs whose first entry is the default style. Each property setter calls ReDraw
 * with flags naming the mesh channels to rebuild. RebuildMesh walks the runs and reads each
 * glyph's metrics from the Font. It lays out and wraps lines against maxWidth, shifts them for
 * anchor and alignment, and then appends one shifted copy of each glyph quad per outline direction
 * after all the main quads. Materials, baselines, scratch arrays and line lists are static and
 * shared by every instance, and all of this work happens only while the application is playing.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// Style lives in serialized backing fields behind properties whose setters act only when the value
/// actually changes. CheckMaterial adds a missing MeshRenderer, and RebuildMesh adds a missing
/// MeshFilter.
/// </summary>
public class Word : MonoBehaviour {
	/// <summary>
	/// Picks the shader that MaterialCache loads from Resources: Lighting, UnlitFront and
	/// LightingFront each name their own resource, and Unlit falls to the default case.
	/// </summary>
	public enum RendererType : byte{
		Unlit = 0,
		UnlitFront = 1,
		Lighting = 2,
		LightingFront = 3,
	}

	/// <summary>
	/// Normal breaks only before characters that CheckWrap accepts. BreakWord also breaks inside a
	/// non-wrapping run once that run plus the next glyph is wider than maxWidth. BreakAll breaks
	/// before any glyph that would overflow.
	/// </summary>
	public enum WrapType : byte{
		Normal = 0,
		BreakWord = 1,
		BreakAll = 2,
	}

	/// <summary>
	/// Each bit is one direction, going clockwise from Top at bit 0 to LeftTop at bit 7, and every
	/// set bit adds one copy of the glyph quad shifted that way. All4 (0xAA) sets the four diagonal
	/// bits, All4R (0x55) the four straight ones, and All8 all eight.
	/// </summary>
	[Flags]
	public enum OutlinePosition : byte{
		None = 0,	// 0b000_0_000_00,

		Top = 1,	// 0b000_0_000_01,
		RightTop = 1 << 1,	// 0b000_0_000_10,
		Right = 1 << 2,	// 0b000_0_001_00,
		RightBottom = 1 << 3,	// 0b000_0_010_00,
		Bottom = 1 << 4,	// 0b000_0_100_00,
		LeftBottom = 1 << 5,	// 0b000_1_000_00,
		Left = 1 << 6,	// 0b001_0_000_00,
		LeftTop = 1 << 7,	// 0b010_0_000_00,

		All4 = 0xAA,
		All4R = 0x55,
		All8 = 0xFF,
	}

	/// <summary>
	/// Counts the set bits, which is the number of outline quads each glyph gets; for example All4
	/// gives 4 and Top | Right gives 2.
	/// </summary>
	public static byte OutlineSize(OutlinePosition opos){
		var s = (byte)0;
		for(var i=0;i<=7;i++){
			if((((byte)opos >> i) & 1) == 1){
				s += 1;
			}
		}
		return s;
	}

	/// <summary>
	/// Vector rebuilds positions, Uv1 texture coordinates, Color vertex colors, and Triangle the
	/// index buffer. All leaves the index buffer alone, which only holds while the quad count stays
	/// the same. VectorNumChange rebuilds every channel, as needed when that count changes.
	/// </summary>
	[Flags]
	public enum RedrawFlag : byte{
		None = 0,
		Vector	 = 1,
		Uv1		 = 1<<1,
		Color	 = 1<<2,
		Triangle = 1<<3,
		All = Vector | Uv1 | Color,
		VectorNumChange = Vector | Triangle | Uv1 | Color,
	}
	/// <summary>
	/// Reuses arrays keyed by element type and exact length, held through weak references so the
	/// garbage collector may still reclaim them between uses.
	/// </summary>
	private class MeshBufferCache{
		Dictionary<int,WeakReference> wrs = new Dictionary<int, WeakReference>();
		public MeshBufferCache(){
		}
		public Array GetBuffer(ArrayType type, int size){
			// Type numbers run 0..7, so multiplying the size by 8 keeps keys distinct; for example
			// a Color buffer of 10 gets key 2 + 80 = 82.
			var key = (int)type + size*8;
			Array buffer = null;
			WeakReference wbuffer = null;
			// A new array is made when none is stored or the old one was collected. Otherwise a
			// request with the same type and size gets the same array back, still holding what its
			// last user wrote.
			if(!wrs.TryGetValue(key, out wbuffer) || !wbuffer.IsAlive){
				switch(type){
				case ArrayType.Vector:
					buffer = new Vector3[size];
					break;
				case ArrayType.Uv1:
					buffer = new Vector2[size];
					break;
				case ArrayType.Color:
					buffer = new Color32[size];
					break;
				// OutlineColor has its own type number although its array type matches Color, so
				// the colors and outline_colors buffers of equal length in RebuildMesh are two
				// separate arrays.
				case ArrayType.OutlineColor:
					buffer = new Color32[size];
					break;
				case ArrayType.Triangle:
					buffer = new int[size];
					break;
				case ArrayType.OutlinePosition:
					buffer = new OutlinePosition[size];
					break;
				case ArrayType.OutlineWidth:
					buffer = new float[size];
					break;
				case ArrayType.OutlineSize:
					buffer = new byte[size];
					break;
				}
				wrs[key] = new WeakReference(buffer);
			}else{
				buffer = (Array)wbuffer.Target;
			}
			return buffer;
		}
		public enum ArrayType : int{
			Vector = 0,
			Uv1 = 1,
			Color = 2,
			OutlineColor = 3,
			Triangle = 4,
			OutlinePosition = 5,
			OutlineWidth = 6,
			OutlineSize = 7,
		}
	}
	/// <summary>
	/// Caches, per font and per size and style, the top of the space glyph, which RebuildMesh
	/// subtracts so that runs of different sizes line up.
	/// </summary>
	private class BaseLineCache{
		Dictionary<int, Dictionary<int, float>> baselines = new Dictionary<int, Dictionary<int, float>>();
		public BaseLineCache(){
		}
		public float GetBaseLine(Font font, int fontSize, FontStyle fontStyle){
			var key = font.GetHashCode();
			Dictionary<int, float> _baselines = null;
			if(!baselines.TryGetValue(key, out _baselines)){
				_baselines = new Dictionary<int, float>();
				baselines.Add(key, _baselines);
			}
			var val = 0.0f;
			// FontStyle values run 0..3, so size*4 + style is unique; for example size 32 with
			// Bold (1) gives key 129.
			if(!_baselines.TryGetValue(fontSize*4 + (int)fontStyle, out val)){
				// The glyph must be in the font texture before GetCharacterInfo can report its
				// metrics.
				font.RequestCharactersInTexture(" ", fontSize, fontStyle);
				CharacterInfo ci;
				font.GetCharacterInfo(
					' ', out ci,
					fontSize,
					fontStyle
				);
				val = ci.vert.y;
				_baselines.Add(fontSize * 4 + (int)fontStyle, val);
			}
			return val;
		}
	}
	/// <summary>
	/// Shaders are cached per renderer type, and materials per font and shader, both through weak
	/// references, so one material is shared by all words with the same font and type.
	/// </summary>
	private class MaterialCache{
		Dictionary<int, Dictionary<int, WeakReference> > shadermaterials = new Dictionary<int, Dictionary<int, WeakReference> >();
		Dictionary<RendererType, WeakReference> shaders = new Dictionary<RendererType, WeakReference>();
		public MaterialCache(){
		}
		public Material GetMaterial(Font font, RendererType renderer_type){
			Shader shader = null;
			WeakReference wshader = null;
			// The shader is loaded again when it was never loaded or its weak reference has been
			// collected.
			if(!shaders.TryGetValue (renderer_type, out wshader) || !wshader.IsAlive){
				switch(renderer_type){
				case RendererType.Lighting:
					shader = Resources.Load("Word-Lighting", typeof(Shader)) as Shader;
					break;
				case RendererType.UnlitFront:
					shader = Resources.Load("Word-Front", typeof(Shader)) as Shader;
					break;
				case RendererType.LightingFront:
					shader = Resources.Load("Word-Lighting-Front", typeof(Shader)) as Shader;
					break;
				default:
					shader = Resources.Load("Word", typeof(Shader)) as Shader;
					break;
				}
				shaders[renderer_type] = new WeakReference(shader);
			}else{
				shader = (Shader)wshader.Target;
			}
			return GetMaterial (font, shader);
		}
		public Material GetMaterial(Font font, Shader shader){
			Dictionary<int, WeakReference > _shadermaterials = null;
			if(!shadermaterials.TryGetValue(font.GetHashCode(), out _shadermaterials)){
				_shadermaterials = new Dictionary<int, WeakReference>();
				shadermaterials.Add(font.GetHashCode(), _shadermaterials);
			}

			Material material = null;
			WeakReference wmaterial = null;
			if(_shadermaterials.TryGetValue(shader.GetHashCode(), out wmaterial) && wmaterial.IsAlive){
				material = (Material)wmaterial.Target;
			}

			// Unity's bool test is false for null and for a destroyed material, so both cases
			// build a new material, marked DontSave so it is not saved with the scene.
			if(!material){
				material = new Material(shader);
				material.hideFlags = HideFlags.DontSave;
				_shadermaterials[shader.GetHashCode()] = new WeakReference(material);
			}
			// The material draws from the font's own atlas texture, so glyph UVs from
			// CharacterInfo index into it.
			if(!material.mainTexture){
				material.mainTexture = font.material.mainTexture;
			}
			return material;
		}
	}
	/// <summary>
	/// Style runs in text order: a new entry is added each time a tag opens or closes, and text is
	/// appended to the newest entry. The bit arrays classify each visible character for line
	/// breaking.
	/// </summary>
	private class CharacterInfos : List<CharacterInfos.CharInfo>{
		/// <summary>
		/// One bucket of text to request from the font at a single rounded size and style.
		/// </summary>
		public class TextSize{
			public int size;
			public FontStyle style;
			public string text = string.Empty;
		}
		/// <summary>
		/// A null style value means the component's own property applies; outlinePosition uses -1
		/// for the same purpose.
		/// </summary>
		public class CharInfo{
			public bool hasChild;
			public WebColor color;
			public WebColor outlineColor;
			public XmlLayout.StyleValuePer height;
			public XmlLayout.StyleValuePer size;
			public bool bold;
			public bool italic;
			public XmlLayout.StyleValuePer outlineWidth;
			public XmlLayout.StyleValuePer lineSpace;
			public StringBuilder sb = new StringBuilder();
			public short outlinePosition = -1;

			/// <summary>
			/// Copies the style but not the text in sb, so the new run starts empty; hasChild is
			/// not copied.
			/// </summary>
			public CharInfo CopyProperty(){
				var copy = new CharInfo ();
				copy.color = this.color;
				copy.outlineColor = this.outlineColor;
				if(this.height){
					copy.height = this.height.Copy();
				}
				if(this.size){
					copy.size = this.size.Copy();
				}
				copy.bold = this.bold;
				copy.italic = this.italic;
				if(this.outlineWidth){
					copy.outlineWidth = this.outlineWidth.Copy();
				}
				copy.outlinePosition = this.outlinePosition;
				copy.lineSpace = this.lineSpace;
				return copy;
			}
		}

		/// <summary>
		/// Result of GetTextSizes and the default size and style it was built for; it is rebuilt
		/// only when those change.
		/// </summary>
		TextSize[] lastTextSizes = null;
		int lastFontSize = 0;
		FontStyle lastFontStyle = 0;
		/// <summary>
		/// One bit per character index as counted by RebuildMesh: tags are skipped and a newline
		/// counts as one.
		/// </summary>
		BitArray wraps;
		BitArray punctuations;
		BitArray spaces;

		/// <summary>
		/// Shared by all instances: the tag regex and four weakly held scratch dictionaries, one
		/// per FontStyle value.
		/// </summary>
		static Regex richRegex;
		static WeakReference[] textsizeRefs;
		static Dictionary<string, int> fg;
		static Dictionary<string, int> fh;
		static CharacterInfos(){
			var p_tag = @"<\s*(?<tag>[bi])\s*>";
			var p_open = @"<\s*(?<open>(?>color|outlinecolor|outlinewidth|size|height|linespace|outline))\s*=\s*(?<val>[\w#\.\-]+)(?<unit>[%]?)\s*>";
			var p_close = @"<\s*/\s*(?<close>(?>color|outlinecolor|outlinewidth|size|height|linespace|outline|b|i))\s*>";
			var p_crlf = @"(?<crlf>(?:\r\n|\r|\n))";
			var p_nt = @"(?<nt>[<>])";
			var p_t = @"(?<t>(?>[^<>\r\n]+))";
			// The alternatives are tried in order: value tags, then b and i, closing tags,
			// newlines, a single '<' or '>', and plain text. An unknown tag such as "<foo>"
			// therefore becomes a literal '<', the text "foo" and a literal '>'.
			var p = @"(?:" + p_open + "|" + p_tag + "|" + p_close + "|" + p_crlf + "|" + p_nt + "|" + p_t + ")";
			richRegex = new Regex(p);
			textsizeRefs = new WeakReference[4];
			for(var i=0;i<4;i++){
				textsizeRefs[i] = new WeakReference(new Dictionary<int, StringBuilder>());
			}
		}

		int _drawLength = 0;
		public int drawLength{
			get{ return _drawLength; }
			private set{ _drawLength = value; }
		}


		public CharacterInfos(string str, bool richText){
			if(str == null){
				return;
			}

			// Each counted character comes from at least one source character, so bit arrays of
			// str.Length always cover every index written below.
			this.Capacity = str.Length;
			this.wraps = new BitArray(str.Length, true);
			this.punctuations = new BitArray(str.Length, false);
			this.spaces = new BitArray(str.Length, true);
			// The stack top is the current style. Its bottom is the default CharInfo, which is
			// also the first list entry, and every push also adds the entry to the list.
			var cstack = new Stack<CharInfo>();
			cstack.Clear();
			cstack.Push(new CharInfo());
			this.Add(cstack.Peek());
			var ci = 0;

			if(richText){
				var seek = 0;
				// Every position of the string matches one alternative, so each match starts at
				// seek, and the loop ends when seek reaches the end of the string.
				while(true){
					var m = richRegex.Match(str, seek);
					if(!m.Success){
						break;
					}
					seek += m.Length;

					var cinfo = cstack.Peek();

					// Plain text goes into the current run; each character is classified and
					// counted as drawn.
					if(m.Groups["t"].Success){
						var t = m.Groups["t"].Value;
						cinfo.sb.Append(t);
						for(var i=0;i<t.Length;i++){
							this.wraps[ci] = Word.CheckWrap(t[i]);
							this.punctuations[ci] = Word.CheckPunctuation(t[i]);
							this.spaces[ci] = Word.CheckSpace(t[i]);
							ci ++;
						}
						this.drawLength += t.Length;
					}else if(m.Groups["nt"].Success){
						var nt = m.Groups["nt"].Value;
						cinfo.sb.Append(nt);
						for(var i=0;i<nt.Length;i++){
							this.wraps[ci] = Word.CheckWrap(nt[i]);
							this.punctuations[ci] = Word.CheckPunctuation(nt[i]);
							this.spaces[ci] = Word.CheckSpace(nt[i]);
							ci ++;
						}
						this.drawLength += nt.Length;
					}else if(m.Groups["crlf"].Success){
						cinfo.sb.Append('\n');
						this.wraps[ci] = true;
						this.punctuations[ci] = false;
						this.spaces[ci] = false;
						ci ++;
					}else if(m.Groups["tag"].Success){
						switch(m.Groups["tag"].Value){
						case "b":
							cinfo = cinfo.CopyProperty();
							cstack.Push (cinfo);
							this.Add (cinfo);
							cinfo.bold = true;
							break;
						case "i":
							cinfo = cinfo.CopyProperty();
							cstack.Push (cinfo);
							this.Add (cinfo);
							cinfo.italic = true;
							break;
						}
					}else if(m.Groups["open"].Success){
						var tag = m.Groups["open"].Value;
						switch(tag){
						case "color":
							var c = WebColor.Parse(m.Groups["val"].Value);
							cinfo = cinfo.CopyProperty();
							cstack.Push (cinfo);
							this.Add (cinfo);
							cinfo.color = c;
							break;
						case "outlinecolor":
							var oc = WebColor.Parse(m.Groups["val"].Value);
							cinfo = cinfo.CopyProperty();
							cstack.Push (cinfo);
							this.Add (cinfo);
							cinfo.outlineColor = oc;
							break;
						case "outlinewidth":
							var outline_width = new XmlLayout.StyleValuePer();
							float wval;
							// InvariantCulture keeps '.' as the decimal mark whatever the system
							// locale is.
							if(!float.TryParse(m.Groups["val"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out wval)) goto default;
							outline_width.fval = wval;
							// A percentage scales the enclosing value: an enclosing absolute 20
							// with "50%" gives 10, and an enclosing Per 0.5 with "50%" gives Per
							// 0.25. With nothing enclosing, "50%" is stored as Per 0.5 and
							// resolved later through Get against the component's default.
							if(m.Groups["unit"].Value == "%"){
								var has_enclosing = false;
								var _ow = cinfo.outlineWidth;
								if(_ow != null){
									if(_ow.unit == XmlLayout.StyleValue.Unit.Per){
										outline_width.fval = _ow.fval * outline_width.fval/100.0f;
										outline_width.unit = _ow.unit;
										has_enclosing = true;
									}else{
										outline_width.fval = _ow.fval * outline_width.fval/100.0f;
										has_enclosing = true;
									}
								}
								if(has_enclosing == false){
									outline_width.fval /= 100.0f;
									outline_width.unit = XmlLayout.StyleValue.Unit.Per;
								}
							}
							cinfo = cinfo.CopyProperty();
							cstack.Push (cinfo);
							this.Add (cinfo);
							cinfo.outlineWidth = outline_width;
							break;
						case "outline":
							cinfo = cinfo.CopyProperty();
							cstack.Push (cinfo);
							this.Add (cinfo);
							// Names are matched without case, as in "<outline=All8>". Enum.Parse
							// also accepts a number, and throws for a name that is not a member.
							cinfo.outlinePosition = (short)(OutlinePosition)Enum.Parse(typeof(OutlinePosition), m.Groups["val"].Value, true);
							break;
						// size, height and linespace repeat the outlinewidth steps for their own
						// property.
						case "size":
							var size = new XmlLayout.StyleValuePer();
							float sval;
							if(!float.TryParse(m.Groups["val"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out sval)) goto default;
							size.fval = sval;
							if(m.Groups["unit"].Value == "%"){
								var has_enclosing = false;
								var _size = cinfo.size;
								if(_size != null){
									if(_size.unit == XmlLayout.StyleValue.Unit.Per){
										size.fval = _size.fval * size.fval/100.0f;
										size.unit = _size.unit;
										has_enclosing = true;
									}else{
										size.fval = _size.fval * size.fval/100.0f;
										has_enclosing = true;
									}
								}
								if(has_enclosing == false){
									size.fval /= 100.0f;
									size.unit = XmlLayout.StyleValue.Unit.Per;
								}
							}
							cinfo = cinfo.CopyProperty();
							cstack.Push (cinfo);
							this.Add (cinfo);
							cinfo.size = size;
							break;
						case "height":
							var height = new XmlLayout.StyleValuePer();
							float hval;
							if(!float.TryParse(m.Groups["val"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out hval)) goto default;
							height.fval = hval;
							if(m.Groups["unit"].Value == "%"){
								var has_enclosing = false;
								var _height = cinfo.height;
								if(_height != null){
									if(_height.unit == XmlLayout.StyleValue.Unit.Per){
										height.fval = _height.fval * height.fval/100.0f;
										height.unit = _height.unit;
										has_enclosing = true;
									}else{
										height.fval = _height.fval * height.fval/100.0f;
										has_enclosing = true;
									}
								}
								if(has_enclosing == false){
									height.fval /= 100.0f;
									height.unit = XmlLayout.StyleValue.Unit.Per;
								}
							}
							cinfo = cinfo.CopyProperty();
							cstack.Push (cinfo);
							this.Add (cinfo);
							cinfo.height = height;
							break;
						case "linespace":
							var line_space = new XmlLayout.StyleValuePer();
							float lval;
							if(!float.TryParse(m.Groups["val"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out lval)) goto default;
							line_space.fval = lval;
							if(m.Groups["unit"].Value == "%"){
								var has_enclosing = false;
								var _line_space = cinfo.lineSpace;
								if(_line_space != null){
									if(_line_space.unit == XmlLayout.StyleValue.Unit.Per){
										line_space.fval = _line_space.fval * line_space.fval/100.0f;
										line_space.unit = _line_space.unit;
										has_enclosing = true;
									}else{
										line_space.fval = _line_space.fval * line_space.fval/100.0f;
										has_enclosing = true;
									}
								}
								if(has_enclosing == false){
									line_space.fval /= 100.0f;
									line_space.unit = XmlLayout.StyleValue.Unit.Per;
								}
							}
							cinfo = cinfo.CopyProperty();
							cstack.Push (cinfo);
							this.Add (cinfo);
							cinfo.lineSpace = line_space;
							break;
						default:
							// A value that is no number is dropped: the enclosing style goes on, and the
							// closing tag still pairs with this entry.
							cinfo = cinfo.CopyProperty();
							cstack.Push (cinfo);
							this.Add (cinfo);
							break;
						}
					}else if(m.Groups["close"].Success){
						if(1 < cstack.Count){
							cstack.Pop();
							cinfo = cstack.Pop().CopyProperty();
							cstack.Push (cinfo);
							this.Add (cinfo);
						}
					}
				}
			}else{
				// Without rich text everything goes into the single default run, and "\r\n" or a
				// lone '\r' becomes one '\n'; for example "a\r\nb" gives "a\nb" with drawLength 2.
				var ci_cur = cstack.Peek();
				var is_lastrn = false;
				foreach(var chr in str){
					if(is_lastrn && chr == '\n'){
						continue; // 最後が '\r' ならスキップ
					}
					var dchr = chr;
					if(chr == '\r'){
						dchr  = '\n';
						is_lastrn = true;
					}else{
						is_lastrn = false;	// 最後が '\r' ではない
						if(chr != '\n') this.drawLength ++;
					}
					ci_cur.sb.Append(dchr);
					this.wraps[ci] = Word.CheckWrap(dchr);
					this.punctuations[ci] = Word.CheckPunctuation(dchr);
					this.spaces[ci] = Word.CheckSpace(dchr);
					ci ++;
				}
			}
		}

		/// <summary>
		/// Groups the text of all runs by rounded size and style, so the font receives one request
		/// per distinct combination instead of one per run.
		/// </summary>
		public TextSize[] GetTextSizes(int default_font_size, FontStyle default_font_style){
			if(lastFontSize != default_font_size  || lastFontStyle != default_font_style || this.lastTextSizes == null){
				// The shared dictionaries are cleared here and their contents are copied into new
				// TextSize strings before returning, so reuse between instances is fine as long as
				// calls do not overlap.
				var bufs = new Dictionary<int, StringBuilder>[4];
				for(var x=0;x<4;x++){
					if(!textsizeRefs[x].IsAlive){
						textsizeRefs[x].Target = new Dictionary<int, StringBuilder>();
					}
					var wref = (Dictionary<int, StringBuilder>)textsizeRefs[x].Target;
					bufs[x] = wref;
					wref.Clear ();
				}
				foreach(var cinfo in this){
					var fsize = (float)default_font_size;
					if(cinfo.size){
						fsize = cinfo.size.Get(fsize);
					}
					// Rounds half up for positive sizes, so 20.6 becomes 21; RebuildMesh rounds
					// the same way so requested and drawn sizes match.
					var all_fsize = (int)(fsize + 0.5f);
					var fstyle = default_font_style;
					if(cinfo.bold && cinfo.italic){
						fstyle = FontStyle.BoldAndItalic;
					}else if(cinfo.bold){
						fstyle = FontStyle.Bold;
					}else if(cinfo.italic){
						fstyle = FontStyle.Italic;
					}

					StringBuilder buf = null;
					// FontStyle values 0..3 index the four buckets directly.
					if(!bufs[(int)fstyle].TryGetValue(all_fsize, out buf)){
						buf = new StringBuilder();
						bufs[(int)fstyle].Add(all_fsize, buf);
					}

					buf.Append(cinfo.sb);
				}

				// Flattens the buckets into one array ordered by style and then by dictionary
				// order.
				var sz = 0;
				for(var x=0;x<4;x++){
					sz += bufs[x].Count;
				}
				this.lastTextSizes = new TextSize[sz];
				var j = 0;
				for(var x=0;x<4;x++){
					foreach(var o in bufs[x]){
						var text_size = new TextSize();
						text_size.size = o.Key;
						text_size.style = (FontStyle)x;
						text_size.text = o.Value.ToString();
						lastTextSizes[j] = text_size;
						j++;
					}
				}
				lastFontSize = default_font_size;
				lastFontStyle = default_font_style;
			}
			return lastTextSizes;
		}

		/// <summary>
		/// Concatenates the run texts, which gives the text without tags and with normalized
		/// newlines.
		/// </summary>
		public override string ToString ()
		{
			var t = new StringBuilder();
			foreach(var cinfo in this){
				t.Append (cinfo.sb);
			}
			return t.ToString();
		}

		// char_idx は字数（xmlの<>含まない、 \n は1文字）
		public bool IsWrap(int char_idx){
			// Past the end, an index counts as a wrap point and as a space but not as punctuation;
			// RebuildMesh's look-ahead at char_count+1 reaches here on the last character.
			if (this.wraps.Length <= char_idx) {
				return true;
			}
			return this.wraps[char_idx];
		}
		public bool IsPunctuation(int char_idx){
			if (this.punctuations.Length <= char_idx) {
				return false;
			}
			return this.punctuations[char_idx];
		}
		public bool IsSpace(int char_idx){
			if (this.spaces.Length <= char_idx) {
				return true;
			}
			return this.spaces[char_idx];
		}
	}
	/// <summary>
	/// Shared by every Word, so equal fonts and renderer types share materials.
	/// </summary>
	static MaterialCache materialCache = new MaterialCache();
	static BaseLineCache baselineCache = new BaseLineCache();
	static MeshBufferCache meshbufferCache = new MeshBufferCache();

	/// <summary>
	/// Scratch lists for one layout pass, cleared at its start and shared by all instances.
	/// </summary>
	static List<float> line_heights = new List<float>();
	static List<int> line_vert_idx = new List<int>();
	static List<float> line_widths = new List<float>();

	/// <summary>
	/// Signature for the closures inside RebuildMesh, which change its local variables directly.
	/// </summary>
	private delegate void LocalFunc();

	[HideInInspector][SerializeField]
	Font _font;
	[ExposeProperty]
	public Font font{
		get{
			// Without an assigned font the built-in Arial resource is used, so callers never see
			// null here.
			if(!_font){
				return (Font)Resources.GetBuiltinResource (typeof(Font), "Arial.ttf");
			}
			return _font;
		}
		set{
			// The material is switched first so it uses the new atlas, then glyphs are requested
			// in the new font, then positions and UVs are rebuilt.
			if(_font != value){
				_font = value;
				CheckMaterial();
				RequestCharactersInTexture();
				ReDraw (RedrawFlag.Vector | RedrawFlag.Uv1);
			}
		}
	}

	[HideInInspector][SerializeField]
	OutlinePosition _outlinePosition = OutlinePosition.None;
	[ExposeProperty]
	public OutlinePosition outlinePosition{
		get{
			return _outlinePosition;
		}
		set{
			if(_outlinePosition != value){
				_outlinePosition = value;
				// Changing outline directions changes the quad count, so every channel and the
				// index buffer are rebuilt.
				ReDraw(RedrawFlag.VectorNumChange);
			}
		}
	}

	[HideInInspector][SerializeField]
	float _height = 1.0f;
	[ExposeProperty]
	public float height{
		get{
			return _height;
		}
		set{
			if(_height != value){
				_height = value;
				ReDraw(RedrawFlag.Vector | RedrawFlag.Uv1);
			}
		}
	}

	[SerializeField][HideInInspector]
	float _lineSpace = 0f;
	[ExposeProperty]
	public float lineSpace{
		get{
			return _lineSpace;
		}
		set{
			if(_lineSpace != value){
				_lineSpace = value;
				ReDraw(RedrawFlag.Vector);
			}
		}
	}

	[HideInInspector][SerializeField]
	int _fontSize = 0;
	[ExposeProperty]
	public int fontSize{
		get{
			return _fontSize;
		}
		set{
			if(_fontSize != value){
				_fontSize = value;
				RequestCharactersInTexture();
				ReDraw (RedrawFlag.Vector | RedrawFlag.Uv1);
			}
		}
	}

	[SerializeField][HideInInspector]
	float _maxWidth;
	[ExposeProperty]
	public float maxWidth{
		get{
			return _maxWidth;
		}
		set{
			if(_maxWidth != value){
				_maxWidth = value;
				ReDraw(RedrawFlag.Vector);
			}
		}
	}

	[HideInInspector][SerializeField]
	TextAlignment _alignment;
	[ExposeProperty]
	public TextAlignment alignment{
		get{
			return _alignment;
		}
		set{
			if(_alignment != value){
				_alignment = value;
				ReDraw(RedrawFlag.Vector);
			}
		}
	}

	[SerializeField][HideInInspector]
	TextAnchor _anchor = TextAnchor.UpperLeft;
	[ExposeProperty]
	public TextAnchor anchor{
		get{
			return _anchor;
		}
		set{
			if(_anchor != value){
				_anchor = value;
				ReDraw(RedrawFlag.Vector);
			}
		}
	}


	[HideInInspector][SerializeField]
	FontStyle _fontStyle;
	[ExposeProperty]
	public FontStyle fontStyle{
		get{
			return _fontStyle;
		}
		set{
			if(_fontStyle != value){
				_fontStyle = value;
				RequestCharactersInTexture();
				ReDraw (RedrawFlag.Vector | RedrawFlag.Uv1);
			}
		}
	}

	[HideInInspector][SerializeField]
	float _opacity = 1.0f;
	[ExposeProperty]
	public float opacity{
		get{
			return _opacity;
		}
		set{
			// Opacity is clamped to 0..1 and multiplied into the alpha of both the glyph and
			// outline colors.
			if(value < 0.0f){
				value = 0.0f;
			}else if(1.0f < value){
				value = 1.0f;
			}
			if(_opacity != value){
				_opacity = value;
				ReDraw(RedrawFlag.Color);
			}
		}
	}

	[HideInInspector][SerializeField]
	Color _color = Color.white;
	[ExposeProperty]
	public Color color{
		get{
			return _color;
		}
		set{
			if(_color != value){
				_color = value;
				ReDraw(RedrawFlag.Color);
			}
		}
	}

	[SerializeField][HideInInspector]
	float _outlineWidth = 0.0f;
	[ExposeProperty]
	public float outlineWidth{
		get{
			return _outlineWidth;
		}
		set{
			if(_outlineWidth != value){
				_outlineWidth = value;
				ReDraw(RedrawFlag.Vector);
			}
		}
	}


	[SerializeField][HideInInspector]
	Color _outlineColor = Color.white;
	[ExposeProperty]
	public Color outlineColor{
		get{
			return _outlineColor;
		}
		set{
			if(_outlineColor != value){
				_outlineColor = value;
				ReDraw(RedrawFlag.Color);
			}
		}
	}

	[SerializeField][HideInInspector]
	bool _richText = true;
	[ExposeProperty]
	public bool richText{
		get{
			return _richText;
		}
		set{
			if(_richText != value){
				_richText = value;
				// Tags are read only at parse time, so the text must be parsed again.
				cinfos = new CharacterInfos(text, richText);
				RequestCharactersInTexture();
				ReDraw(RedrawFlag.VectorNumChange);
			}
		}
	}

	[SerializeField][HideInInspector]
	RendererType _rendererType = RendererType.Unlit;
	[ExposeProperty]
	public RendererType rendererType{
		get{
			return _rendererType;
		}
		set{
			if(_rendererType != value){
				_rendererType = value;
				// Only the material changes; the mesh stays as it is.
				CheckMaterial();
			}
		}
	}

	[SerializeField][HideInInspector]
	WrapType _wrapType = WrapType.Normal;
	[ExposeProperty]
	public WrapType wrapType{
		get{
			return _wrapType;
		}
		set{
			if(_wrapType != value){
				_wrapType = value;
				ReDraw (RedrawFlag.Vector);
			}
		}
	}

	CharacterInfos cinfos = null;
	public int drawLength{
		get{
			// Before any parse there is nothing to draw.
			if(cinfos == null){
				return 0;
			}
			return cinfos.drawLength;
		}
	}

	[SerializeField][HideInInspector]
	string _text = null;
	[ExposeProperty]
	public string text{
		get{
			return _text;
		}
		set{
			if(_text != value){
				_text = value;
				// A new text is parsed, its glyphs are requested, and the mesh is rebuilt in full
				// because the glyph count may differ.
				cinfos = new CharacterInfos(text, richText);
				RequestCharactersInTexture();
				ReDraw (RedrawFlag.VectorNumChange);
			}
		}
	}

	// 白16色（各ズレなしでつくる必要がある（できたかな？））なら 1バイト.. 16 × 16 = 256
	public static byte Color17(byte color, byte outline_color){
		// Quantizes each byte to 16 levels by dividing by 17 and rounding, then packs the glyph
		// level into the high nibble; for example 255 and 34 give 15*16 + 2 = 242.
		return (byte)((int)(color / 17.0f + 0.5f) * 16 + (int)(outline_color / 17.0f + 0.5f));
	}
	/// <summary>
	/// Gives the MeshRenderer the cached material for the current font and renderer type, adding
	/// the renderer when it is missing.
	/// </summary>
	void CheckMaterial(){
		if(!Application.isPlaying){
			return;
		}
		var renderer = GetComponent<MeshRenderer>();
		if(!renderer){
			renderer = gameObject.AddComponent<MeshRenderer>();
		}
		renderer.sharedMaterial = materialCache.GetMaterial (font, rendererType);
	}

	/// <summary>
	/// Makes sure every glyph used in any run is in the font atlas at the size and style it will be
	/// drawn with.
	/// </summary>
	void RequestCharactersInTexture(){
		if(cinfos == null || !font){
			return;
		}
		if(!Application.isPlaying){
			return;
		}
		var base_font_size = fontSize;
		if(base_font_size == 0){
			base_font_size = font.fontSize;
		}
		foreach(var t in cinfos.GetTextSizes(base_font_size, fontStyle)){
			font.RequestCharactersInTexture(t.text, t.size, t.style);
		}
	}

	/// <summary>
	/// When the atlas of this font is rebuilt, glyph UVs move, so glyphs are requested again and
	/// only the UVs are rebuilt.
	/// </summary>
	void OnFontTextureRebuilt(Font changedFont) {
		if(changedFont != font){
			return;
		}
		if(!Application.isPlaying){
			return;
		}
		RequestCharactersInTexture ();
		ReDraw (RedrawFlag.Uv1);
	}


	public void ReDraw(RedrawFlag flag){
		RebuildMesh(flag);
	}
	/// <summary>
	/// Parses the text again, sets the material, requests glyphs and then redraws, the order that
	/// RebuildMesh's GetCharacterInfo lookups depend on.
	/// </summary>
	public void AllReDraw(){
		cinfos = new CharacterInfos(text, richText);
		CheckMaterial ();
		RequestCharactersInTexture ();
		ReDraw (RedrawFlag.All);
	}

	/// <summary>
	/// Raised after the mesh is assigned, with the flag actually used, which may have been widened
	/// to VectorNumChange.
	/// </summary>
	public event MeshChangeFunc meshChange;
	public delegate void MeshChangeFunc(Word word, RedrawFlag redraw);

	/// <summary>
	/// Builds one quad per visible character in the first drawLength*4 vertices, then one extra
	/// quad per outline direction. Only the channels named by the flag are written.
	/// </summary>
	void RebuildMesh(RedrawFlag flag){
		if(cinfos == null){
			return;
		}
		if(!Application.isPlaying){
			return;
		}
		var renderer = GetComponent<MeshRenderer>();
		if(!renderer){
			return;	// MeshRendererが無いと出来ない
		}

		Vector3[] vertices = null;
		Vector2[] uv1s = null;
		Color32[] colors = null, outline_colors = null;
		OutlinePosition[] outline_positions = null;
		float[] outline_widths = null;
		byte[] outline_sizes = null;
		var vseek = 0;
		var useek = 0;
		var filter = GetComponent<MeshFilter>();
		if(!filter){
			filter = gameObject.AddComponent<MeshFilter>();
		}
		var mesh = (Application.isPlaying ? filter.mesh : null);
		if(mesh == null){
			mesh = new Mesh();
			mesh.name = "WordMesh";
			mesh.hideFlags = HideFlags.HideAndDontSave;
			flag = RedrawFlag.VectorNumChange;	//Meshが新しく作られるならこのフラグにしないといけない
		}

		var re_vertice = false;
		var re_uv1 = false;
		var re_color = false;
		var re_triangle = false;
		// Turns the flag into the four rebuild switches; it is called again whenever the flag is
		// widened.
		LocalFunc refl = () => {
			re_vertice = (((byte)flag & (byte)RedrawFlag.Vector  ) != 0);
			re_uv1  = (((byte)flag & (byte)RedrawFlag.Uv1    ) != 0);
			re_color = (((byte)flag & (byte)RedrawFlag.Color  ) != 0);
			re_triangle = (((byte)flag & (byte)RedrawFlag.Triangle) != 0);
		};
		refl ();

		var lcinfo = cinfos.drawLength;
		// The mesh holds outline quads too, so whenever any glyph has an outline its vertex count
		// exceeds drawLength*4 and this branch runs. Clear drops the old triangles, so arrays of a
		// new length can be assigned.
		if(mesh.vertexCount != lcinfo*4){
			flag = RedrawFlag.VectorNumChange;
			refl ();
			mesh.Clear ();
		}

		// Main-quad arrays hold four entries per glyph; per-glyph style arrays hold one entry per
		// glyph.
		if(re_vertice){
			vertices = (Vector3[])meshbufferCache.GetBuffer(MeshBufferCache.ArrayType.Vector, lcinfo*4);
		}
		if(re_uv1){
			uv1s = (Vector2[])meshbufferCache.GetBuffer(MeshBufferCache.ArrayType.Uv1, lcinfo*4);
		}
		if(re_color){	// 多分通常色かアウトラインの色が変わる時が必要
			colors = (Color32[])meshbufferCache.GetBuffer(MeshBufferCache.ArrayType.Color, lcinfo);
		}
		if(re_color){	// 多分通常色かアウトラインの色が変わる時が必要
			outline_colors = (Color32[])meshbufferCache.GetBuffer(MeshBufferCache.ArrayType.OutlineColor, lcinfo);
		}
		if(re_vertice){	// とりあえずここ
			outline_positions = (OutlinePosition[])meshbufferCache.GetBuffer(MeshBufferCache.ArrayType.OutlinePosition, lcinfo);
			outline_widths = (float[])meshbufferCache.GetBuffer(MeshBufferCache.ArrayType.OutlineWidth, lcinfo);
		}
		if(re_vertice || re_uv1 || re_color){	// とりあえずここ
			outline_sizes = (byte[])meshbufferCache.GetBuffer(MeshBufferCache.ArrayType.OutlineSize, lcinfo);
		}

		var vec = Vector3.zero;
		var cur = Vector3.zero;
		var texel = ((Application.isPlaying)?renderer.sharedMaterial.mainTexture.texelSize:new Vector2(1.0f, 1.0f) );
		// fontSize 0 falls back to the font's own size, as in RequestCharactersInTexture.
		var base_font_size = fontSize;
		if(base_font_size == 0){
			base_font_size = font.fontSize;
		}
		#region LineControll
		// line_heights holds one height per quad placed on the current line, starting at vertex
		// line_start_vert_idx. max_height and max_line_space cover settled glyphs, and the
		// non_wrap pair covers the current unbreakable run.
		var max_height = height;
		var max_line_space = lineSpace;
		var non_wrap_max_height = 0.0f;
		var non_wrap_max_line_space = 0.0f;
		line_heights.Clear();
		var line_start_vert_idx = 0;
		var line_height = 0.0f;
		var lspacing = 0.0f;
		line_vert_idx.Clear();
		line_widths.Clear();
		var max_width = 0.0f;
		var crlf_next = false;
		// Otherwise it holds the index in line_heights where the current non-wrapping run starts;
		// 0 means the run began at the start of the line.
		var non_wrap_word_count = -1;	// -1 は無効
		// 開始を検出、終わりは「Wrapする文字」か「行末」。
		var non_wrap_word_x = 0.0f;
		// Closes the current line. It lowers short glyphs onto a shared baseline, advances cur.y,
		// records the line width and first vertex, and carries an open non-wrapping run over to
		// the next line.
		LocalFunc line_new = () => {
			var end_idx = line_heights.Count;
			if(non_wrap_word_count == 0){
				// 行頭からラップしない単語が続いている
				max_height = non_wrap_max_height;
				max_line_space = non_wrap_max_line_space;
			}
			if(0 < non_wrap_word_count){
				end_idx = non_wrap_word_count;
			}
			// A glyph with height hk is moved down by max_height - hk; for example heights 1 and 2
			// on one line move the first glyph down by 1.
			for(var k=0;k<end_idx;k++){
				var hk = line_heights[k];
				if(max_height != hk){
					for(var i=0;i<4;i++){
						var idx = line_start_vert_idx + k*4 + i;
						vertices[idx].y -= (max_height - hk) ;
					}
				}
			}
			// cur.y grows downward; vertices use -cur.y.
			cur.y += max_height + max_line_space;
			// 行数の書き換え、及び必要な単語のY座標の書き換え
			var lastx = cur.x;
			// The carried run keeps its own heights: its quads move left by its start x and down
			// by one line advance, and the entries before it are removed from line_heights.
			if(0 < non_wrap_word_count){
				for(var j=end_idx;j<line_heights.Count;j++){
					for(var i=0;i<4;i++){
						var idx = line_start_vert_idx + j*4 + i;
						var v = vertices[idx];
						v.x -= non_wrap_word_x;
						v.y -= max_height + max_line_space;
						vertices[idx] = v;
					}
				}
				lastx = non_wrap_word_x;
				line_heights.RemoveRange(0, non_wrap_word_count);
			}else{
				line_heights.Clear();
				max_height = line_height;
				max_line_space = lspacing;
				non_wrap_max_height = 0.0f;
				non_wrap_max_line_space = 0.0f;
			}
			// With a carried run, the closed line ends where that run started.
			line_widths.Add (lastx);
			if(max_width < lastx){
				max_width = lastx;
			}
			line_vert_idx.Add(line_start_vert_idx);

			if(0 < non_wrap_word_count){
				cur.x -= non_wrap_word_x;
				line_start_vert_idx = line_start_vert_idx + non_wrap_word_count * 4;
				non_wrap_word_count = 0;	// 処理したので0に戻す
			}else{
				cur.x = 0.0f;
				line_start_vert_idx = vseek;
				non_wrap_word_count = -1;
			}
			// Tells the glyph loop that it is at the start of a line, where leading spaces take no
			// width.
			crlf_next = true;
		};
		#endregion
		// The last outline value seen, so OutlineSize runs only when it changes.
		var outline_position = OutlinePosition.None;
		var outline_size = (byte)0;
		// v_count counts glyph quads, u_count outline quads, and char_count character indices,
		// newlines included, matching the CharacterInfos bit arrays.
		var v_count = 0;
		var u_count = 0;
		var char_count = 0;
		foreach(var cinfo in cinfos){
			var fsize = (float)base_font_size;
			if(cinfo.size){
				fsize = cinfo.size.Get(fsize);
			}
			var all_fsize = (int)(fsize + 0.5f);
			var color = (Color32)this.color;
			if(cinfo.color){
				color = (Color32)cinfo.color;
			}
			// Opacity scales the alpha: an alpha of 200 at opacity 0.5 becomes 100.
			color.a = (byte)(color.a*opacity);
			var outline_color = (Color32)this.outlineColor;
			if(cinfo.outlineColor){
				outline_color = (Color32)cinfo.outlineColor;
			}
			outline_color.a = (byte)(outline_color.a*opacity);
			var outline_width = this.outlineWidth;
			if(cinfo.outlineWidth){
				outline_width = cinfo.outlineWidth.Get(outline_width);
			}
			var fstyle = fontStyle;
			if(cinfo.bold && cinfo.italic){
				fstyle = FontStyle.BoldAndItalic;
			}else if(cinfo.bold){
				fstyle = FontStyle.Bold;
			}else if(cinfo.italic){
				fstyle = FontStyle.Italic;
			}
			line_height = this.height;
			if(cinfo.height){
				line_height = cinfo.height.Get(line_height);
			}
			// Converts font pixels to world units: height 1 at size 32 gives 1/32, so a glyph 20
			// pixels wide takes 0.625.
			var line_height_per = line_height/all_fsize;
			lspacing = this.lineSpace;
			if(cinfo.lineSpace){
				lspacing = cinfo.lineSpace.Get(lspacing);
			}
			// Subtracting the top of the space glyph at the same size and style puts runs of
			// different sizes on one baseline before the line height is applied.
			var baseline = baselineCache.GetBaseLine(font, all_fsize, fstyle);
			var strs = cinfo.sb.ToString();
			for(var i=0;i<strs.Length;i++){
				var chr = strs[i];
				// A newline folds the run maxima into the line, closes the line, and takes a
				// character index without producing a quad.
				if(chr == '\n'){
					if(re_vertice){
						// この後の情報が改行するので、前情報で最後をする
						if(max_height < non_wrap_max_height){
							max_height = non_wrap_max_height;
						}
						if(max_line_space < non_wrap_max_line_space){
							max_line_space = non_wrap_max_line_space;
						}
						non_wrap_word_count = -1;
						line_new();
					}
					char_count ++;
					continue;
				}

				CharacterInfo ci;
				font.GetCharacterInfo(
					chr, out ci,
					all_fsize,
					fstyle
				);
				var left = ci.vert.x*line_height_per;
				var top = ci.vert.y*line_height_per - baseline * line_height_per - line_height;
				var right = ci.vert.width*line_height_per + left;
				var bottom = ci.vert.height*line_height_per + top;
				var width_s = 1.0f;
				var width_t = 1.0f;

				if(re_vertice){
					var wordwrap = cinfos.IsWrap(char_count);
					// A wrap point followed by punctuation is not used, so a comma or closing
					// bracket stays with the glyph before it; for example a CJK letter followed by
					// '、' cannot be split from it.
					var is_pun = cinfos.IsPunctuation(char_count+1);
					if(is_pun){
						wordwrap = false;
					}
					var x = ci.width*line_height_per;
					// Spaces at the start of a line take no width; the first other glyph ends that
					// state.
					if(crlf_next && cinfos.IsSpace(char_count)){
						x = 0.0f;
					}else{
						crlf_next = false;
					}
					// Up to ten line breaks are tried for one glyph, since carrying a run may
					// leave the glyph still overflowing.
					for(var ti=0;ti<10;ti++){	// WhieReplacement
					// A line is never broken before its first quad, so a glyph wider than maxWidth
					// still gets a line of its own.
					if((0.0f < maxWidth && maxWidth < cur.x + x) && line_heights.Count != 0){
						// 自分より前の単語で最大線数に合わせて全部下げる
						if(wordwrap){
							line_new();
						}else if(wrapType == WrapType.BreakWord && maxWidth < cur.x - non_wrap_word_x + x){
							// Wordを超えていても行替えする
							line_new();
						}else if(wrapType == WrapType.BreakAll){
							if(max_height < non_wrap_max_height){
								max_height = non_wrap_max_height;
							}
							if(max_line_space < non_wrap_max_line_space){
								max_line_space = non_wrap_max_line_space;
							}
							non_wrap_word_count = -1;
							line_new();
						}else{
							break;
						}
					}else{
						break;
					}
					}
					// The first non-wrapping glyph records where its run starts in line_heights
					// and in x.
					if(!wordwrap && non_wrap_word_count == -1){
						// 最初のNonWrap
						non_wrap_word_count = line_heights.Count;
						non_wrap_word_x = cur.x;
					}
					// A wrap point ends the run and folds the run's maxima into the line.
					if(wordwrap){
						non_wrap_word_count = -1;
						if(max_height < non_wrap_max_height){
							max_height = non_wrap_max_height;
						}
						if(max_line_space < non_wrap_max_line_space){
							max_line_space = non_wrap_max_line_space;
						}
					}
					// Heights inside a run are kept apart, so a run carried to the next line
					// brings its own height rather than inflating this one.
					if(non_wrap_word_count == -1){
						if(max_height < line_height){
							max_height = line_height;
						}
						if(max_line_space < lspacing){
							max_line_space = lspacing;
						}
					}else{
						if(non_wrap_max_height < line_height){
							non_wrap_max_height = line_height;
						}
						if(non_wrap_max_line_space < lspacing){
							non_wrap_max_line_space = lspacing;
						}
					}
					line_heights.Add(line_height);	// 戻すかもしれないので最後に追加
					// Corners are written top-left, top-right, bottom-right, bottom-left. They are
					// scaled about the centre by width_s and width_t, which are 1, so the corners
					// stay where they are.
					var cw = (right-left)/2.0f + left;
					var ch = (bottom-top)/2.0f + top;
					vec.x = cur.x + (left - cw)*width_s + cw;
					vec.y = -cur.y + (top - ch)*width_t + ch;
					vec.z = cur.z;
					vertices[vseek++] = vec;
					vec.x = cur.x + (right - cw)*width_s + cw;
					vec.y = -cur.y + (top - ch)*width_t + ch;
					vec.z = cur.z;
					vertices[vseek++] = vec;
					vec.x = cur.x + (right - cw)*width_s + cw;
					vec.y = -cur.y + (bottom - ch)*width_t + ch;
					vec.z = cur.z;
					vertices[vseek++] = vec;
					vec.x = cur.x + (left - cw)*width_s + cw;
					vec.y = -cur.y + (bottom - ch)*width_t + ch;
					vec.z = cur.z;
					vertices[vseek++] = vec;
					cur.x += x;
				}
				// A run's own outline setting wins; -1 falls back to the component's setting.
				var out_pos = cinfo.outlinePosition < 0 ? outlinePosition : (OutlinePosition)cinfo.outlinePosition;
				var xMin = ci.uv.xMin;	// 左
				var yMin = ci.uv.yMin;	// 下
				var xMax = ci.uv.xMax;	// 右
				var yMax = ci.uv.yMax;	// 上
				var cux = (xMax-xMin)/2.0f + xMin;
				var cuy = (yMax-yMin)/2.0f + yMin;
				// A flipped glyph is stored rotated in the atlas, so its UV corners are taken in
				// rotated order to land on the same quad corners.
				if(ci.flipped){
					if(re_uv1){
						vec.x = (xMax - cux)*width_t + cux;
						vec.y = (yMin - cuy)*width_s + cuy;
						uv1s[useek++] = vec;
						vec.x = (xMax - cux)*width_t + cux;
						vec.y = (yMax - cuy)*width_s + cuy;
						uv1s[useek++] = vec;
						vec.x = (xMin - cux)*width_t + cux;
						vec.y = (yMax - cuy)*width_s + cuy;
						uv1s[useek++] = vec;
						vec.x = (xMin - cux)*width_t + cux;
						vec.y = (yMin - cuy)*width_s + cuy;
						uv1s[useek++] = vec;
					}
				}else{
					// Matches the vertex order: (xMin, yMax) top-left, then top-right,
					// bottom-right, bottom-left.
					if(re_uv1){
						vec.x = (xMin - cux)*width_s + cux;
						vec.y = (yMax - cuy)*width_t + cuy;
						uv1s[useek++] = vec;
						vec.x = (xMax - cux)*width_s + cux;
						vec.y = (yMax - cuy)*width_t + cuy;
						uv1s[useek++] = vec;
						vec.x = (xMax - cux)*width_s + cux;
						vec.y = (yMin - cuy)*width_t + cuy;
						uv1s[useek++] = vec;
						vec.x = (xMin - cux)*width_s + cux;
						vec.y = (yMin - cuy)*width_t + cuy;
						uv1s[useek++] = vec;
					}
				}
				if(outline_position != out_pos){
					outline_position = out_pos;
					outline_size = OutlineSize(out_pos);
				}
				// Outline counts are needed whenever any channel is expanded with outline copies.
				if(re_vertice || re_uv1 || re_color){
					outline_sizes[v_count] = outline_size;
				}
				u_count += outline_size;
				if(re_vertice){
					outline_positions[v_count] = out_pos;
					outline_widths[v_count] = outline_width;
				}
				if(re_color){
					colors[v_count] = color;
					outline_colors[v_count] = outline_color;
				}
				v_count ++;
				char_count ++;
			}
		}

		// The last line is closed like a newline, which also gives the final max_width and total
		// height cur.y.
		if(re_vertice){
			if(max_height < non_wrap_max_height){
				max_height = non_wrap_max_height;
			}
			if(max_line_space < non_wrap_max_line_space){
				max_line_space = non_wrap_max_line_space;
			}
			non_wrap_word_count = -1;
			line_new();
			var shift = Vector3.zero;
			#region anchor
			// Horizontal anchoring moves the whole block by none, half or all of the widest line.
			switch(anchor){
			case TextAnchor.UpperLeft:
			case TextAnchor.MiddleLeft:
			case TextAnchor.LowerLeft:
				break;
			case TextAnchor.UpperCenter:
			case TextAnchor.MiddleCenter:
			case TextAnchor.LowerCenter:
				shift.x = -max_width/2.0f;
				break;
			case TextAnchor.UpperRight:
			case TextAnchor.MiddleRight:
			case TextAnchor.LowerRight:
				shift.x = -max_width;
				break;
			}
			// Text hangs below y = 0, so Lower moves it up by the full height and Middle by half;
			// two lines of height 1 with no spacing move up by 2 or 1.
			switch(anchor){
			case TextAnchor.LowerLeft:
			case TextAnchor.LowerCenter:
			case TextAnchor.LowerRight:
				shift.y = cur.y;
				break;
			case TextAnchor.MiddleLeft:
			case TextAnchor.MiddleCenter:
			case TextAnchor.MiddleRight:
				shift.y = cur.y/2.0f;
				break;
			case TextAnchor.UpperLeft:
			case TextAnchor.UpperCenter:
			case TextAnchor.UpperRight:
				break;
			}
			if(shift != Vector3.zero){
				for(var i=0;i<vertices.Length;i++){
					vertices[i] += shift;
				}
			}
			#endregion
			#region alignment
			// 各線を再度撫でないといけない(最後に0番が入るので余分に追加している（再処理しないように）)
			// ALL(Width:100)　Prev(Width:60)…Left[0,60] Center[20,80] Right[40,100]
			var ashift = 0.0f;
			switch(alignment){
			case TextAlignment.Left:
				break;
			case TextAlignment.Center:
				ashift = 0.5f;
				break;
			case TextAlignment.Right:
				ashift = 1.0f;
				break;
			}
			// The extra entry gives the last line an end vertex. Each line then moves by its spare
			// width times 0, 0.5 or 1.
			if(ashift != 0.0f){
				line_vert_idx.Add (vseek);
				for(var i=0;i<line_widths.Count;i++){
					var remain = max_width - line_widths[i];
					if(remain == 0.0f){
						continue;
					}
					var sft = new Vector3((max_width - line_widths[i])*ashift, 0.0f, 0.0f);
					for(var j=line_vert_idx[i];j<line_vert_idx[i+1];j++){
						vertices[j] += sft;
					}
				}
			}
			#endregion
		}

		// Copies the main quads, then appends one copy of each glyph's quad per set direction,
		// grouped by glyph in bit order. Diagonals use the full width on both axes, so Right with
		// width 0.05 gives (+0.05, 0) and RightTop gives (+0.05, +0.05).
		int all_v_count = 0;
		if(re_vertice){
			var tmp = (Vector3[])meshbufferCache.GetBuffer(MeshBufferCache.ArrayType.Vector, (v_count+u_count)*4);
			Array.Copy(vertices, tmp, v_count*4);
			all_v_count = v_count*4;
			for(var i=0;i<v_count;i++){
				var vp = Vector3.zero;
				for(var j=0;j<8;j++){
					if((((byte)outline_positions[i] >> j) & 1) == 1){
						switch((OutlinePosition)(byte)(1 << j)){	// Enum.TryParseは.netじゃないとダメ
						case OutlinePosition.Top:
							vp.x = 0.0f;
							vp.y = outline_widths[i];
							break;
						case OutlinePosition.RightTop:
							vp.x = outline_widths[i];
							vp.y = outline_widths[i];
							break;
						case OutlinePosition.Right:
							vp.x = outline_widths[i];
							vp.y = 0.0f;
							break;
						case OutlinePosition.RightBottom:
							vp.x = outline_widths[i];
							vp.y = -outline_widths[i];
							break;
						case OutlinePosition.Bottom:
							vp.x = 0.0f;
							vp.y = -outline_widths[i];
							break;
						case OutlinePosition.LeftBottom:
							vp.x = -outline_widths[i];
							vp.y = -outline_widths[i];
							break;
						case OutlinePosition.Left:
							vp.x = -outline_widths[i];
							vp.y = 0.0f;
							break;
						case OutlinePosition.LeftTop:
							vp.x = -outline_widths[i];
							vp.y = outline_widths[i];
							break;
						}
						for(var k=0;k<4;k++){
							// 太さ分だけ座標をずらす
							tmp[all_v_count++] = vertices[i*4+k] + vp;
						}
					}
				}
			}
			mesh.vertices = tmp;
		}
		// Each outline quad reuses its glyph's four UVs in the same glyph order as the vertices;
		// this relies on outline_sizes matching the set bits of outline_positions, as both come
		// from out_pos.
		if(re_uv1){
			var tmp = (Vector2[])meshbufferCache.GetBuffer(MeshBufferCache.ArrayType.Uv1, (v_count+u_count)*4);
			Array.Copy(uv1s, tmp, v_count*4);
			var uti = v_count*4;
			for(var i=0;i<v_count;i++){
				var si = outline_sizes[i];
				for(var j=0;j<si;j++){
					Array.Copy (uv1s, i*4, tmp, uti, 4);
					uti += 4;
				}
			}
			mesh.uv = tmp;
		}
		// Two triangles per quad, (0,1,3) and (1,2,3), which is top-left, top-right, bottom-left
		// and top-right, bottom-right, bottom-left.
		if(re_triangle){
			var tidx = 0;
			var tris = (int[])meshbufferCache.GetBuffer(MeshBufferCache.ArrayType.Triangle, (v_count+u_count)*6);
			for(var i=0;i<(v_count+u_count);i++){
				tris[tidx++] = 4*i;
				tris[tidx++] = 4*i+1;
				tris[tidx++] = 4*i+3;
				tris[tidx++] = 4*i+1;
				tris[tidx++] = 4*i+2;
				tris[tidx++] = 4*i+3;
			}
			mesh.triangles = tris;
		}
		// Main quads take the run color and outline quads the outline color, in the same order as
		// the vertices.
		if(re_color){
			var tmp = (Color32[])meshbufferCache.GetBuffer(MeshBufferCache.ArrayType.Color, (v_count+u_count)*4);
			var tmc = 0;
			for(var i=0;i<v_count;i++){
				for(var j=0;j<4;j++){
					tmp[tmc++] = colors[i];
				}
			}
			for(var i=0;i<v_count;i++){
				var sz = outline_sizes[i];
				for(var j=0;j<sz*4;j++){
					tmp[tmc++] = outline_colors[i];
				}
			}
			mesh.colors32 = tmp;
		}
		if(re_vertice){
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();
		}
		filter.mesh = mesh;

		if(meshChange != null){
			meshChange(this, flag);
		}
	}

	/// <summary>
	/// The static font event is subscribed here and removed in OnDestroy, after which the first
	/// full build runs.
	/// </summary>
	void Awake () {
		Font.textureRebuilt += OnFontTextureRebuilt;
		AllReDraw();
	}

	/// <summary>
	/// Splits v into three base-256 digits, each corrected by the next digit's fraction. For
	/// example 70000 gives the bytes 2, 17 and 112, and DecodeFloat turns them back into 1*65536 +
	/// 17*256 + 112 = 70000.
	/// </summary>
	byte[] EncodeFloat(float v){
		var enc = new float[3];
		enc[0] = v      / 256.0f / 256.0f % 256.0f;
		enc[1] = v      / 256.0f         % 256.0f;
		enc[2] = v                       % 256.0f;
		enc[0] -= enc[1] / 256.0f;
		enc[1] -= enc[2] / 256.0f;
		return new byte[]{(byte)(enc[0] * 255.0f/127.0f), (byte)enc[1], (byte)enc[2] };
	}
	/// <summary>
	/// The first byte is halved with integer division to undo the 255/127 scaling done in
	/// EncodeFloat.
	/// </summary>
	float DecodeFloat(byte enc1, byte enc2, byte enc3){
		return enc1/2 * 256.0f * 256.0f  + enc2 * 256.0f + enc3;
	}
	/// <summary>
	/// Reads three channel values in 0..1 as bytes by multiplying by 256 and rounding.
	/// </summary>
	float DecodeFloat(float enc1, float enc2, float enc3){
		return DecodeFloat((byte)Mathf.RoundToInt(enc1 * 256.0f), (byte)Mathf.RoundToInt(enc2 * 256.0f), (byte)Mathf.RoundToInt(enc3 * 256.0f));
	}
	float DecodeFloat(float enc1, float enc2){
		return DecodeFloatUV(enc1, enc2);
	}

	/// <summary>
	/// Splits v into two base-2048 digits and maps each from 0..2047 onto -1..1.
	/// </summary>
	float[] EncodeFloatRG(float v){
		var enc = new float[2];
		enc[0] = v      / 2048.0f % 2048.0f;
		enc[1] = v                % 2048.0f;
		enc[0] -= enc[1] / 2048.0f;
		enc[0] =        enc[0]/2047.0f*2.0f-1.0f;
		enc[1] =        enc[1]/2047.0f*2.0f-1.0f;
		return enc;
	}
	/// <summary>
	/// Undoes EncodeFloatUV. Values above 1 are folded back by 2 - u, the sign of x gives the sign
	/// of the result, and a negative y adds 2048*2048.
	/// </summary>
	float DecodeFloatUV(float uvx, float uvy){
		if(1.0f < uvx){
			uvx = 2-uvx;
		}
		if(1.0f < uvy){
			uvy = 2-uvy;
		}
		var minus = 1;
		if(uvx < 0.0f){
			uvx = -uvx;
			minus = -1;
		}
		var uy_minus = 0;
		if(uvy < 0.0f){
			uvy = -uvy;
			uy_minus = -1;
		}
		return minus * (- uy_minus * 2048 * 2048 + (int)(uvx * 2048.0f + 0.5f) * 2048 + (int)(uvy * 2048.0f + 0.5f));
	}
	/// <summary>
	/// Stores two base-2048 digits as fractions of 2048; for example 4100 gives (2/2048, 4/2048),
	/// which DecodeFloatUV reads as 2*2048 + 4. A negative y marks values of at least 2048*2048.
	/// </summary>
	float[] EncodeFloatUV(float v){
		var x_minus = 1.0f;
		if(v < 0.0f){
			v = -v;
			x_minus = -1.0f;
		}
		var y_minus = 1.0f;
		if(v >= 2048.0f * 2048.0f){
			y_minus = -1.0f;
		}
		var enc = new float[2];
		enc[0] = v      / 2048.0f % 2048.0f;
		enc[1] = v                % 2048.0f;
		enc[0] -= enc[1] / 2048.0f;
		enc[0] =        enc[0]/2048.0f;
		enc[1] =        enc[1]/2048.0f;
		enc[0] *= x_minus;
		enc[1] *= y_minus;
		return enc;
	}

	/// <summary>
	/// Folds and signs as DecodeFloatUV does, then adds the high nibble of outline_pos to x and the
	/// low nibble to y in steps of 16384. For example 0x21 with (0.5, 0.25) gives x 40960 and y
	/// 20480.
	/// </summary>
	void DecodeFloatUVP(ref Vector2 uv, byte outline_pos){
		if(1.0f < uv.x){
			uv.x = 2-uv.x;
		}
		if(1.0f < uv.y){
			uv.y = 2-uv.y;
		}
		var x_minus = 1;
		if(uv.x < 0.0f){
			uv.x = -uv.x;
			x_minus = -1;
		}
		var y_minus = 1;
		if(uv.y < 0.0f){
			uv.y = -uv.y;
			y_minus = -1;
		}
		var upos = ((outline_pos & 0xF0) >> 4);
		var vpos = ((outline_pos & 0x0F));
		uv.x = x_minus * (upos * 16384 + (int)(uv.x * 16384.0f + 0.5f));
		uv.y = y_minus * (vpos * 16384 + (int)(uv.y * 16384.0f + 0.5f));
	}

	void Update () {
		// フォント時によっては毎フレーム要求が必要かも
		RequestCharactersInTexture ();
	}

	/// <summary>
	/// Without this, the static event would keep calling a destroyed component.
	/// </summary>
	void OnDestroy(){
		Font.textureRebuilt -= OnFontTextureRebuilt;
	}

	/// <summary>
	/// Letters outside the OtherLetter category, such as Latin letters, return false, so Latin
	/// words stay together; spaces, CJK and kana letters and OtherPunctuation are wrap points.
	/// </summary>
	public static bool CheckWrap(Char chr)
    {
        UnicodeCategory uc = Char.GetUnicodeCategory(chr);
        switch (uc)
        {
			// きっとこれらの文字以外で折り返したらヤバイ
            case UnicodeCategory.OtherLetter:
            case UnicodeCategory.SpaceSeparator:
            case UnicodeCategory.OtherPunctuation:
                return true;
            default:
                return false;
        }
    }

	/// <summary>
	/// Used on the character after a wrap point to forbid a break before it; ModifierLetter covers
	/// marks such as the katakana long vowel sign.
	/// </summary>
	public static bool CheckPunctuation(Char chr)
    {
        UnicodeCategory uc = Char.GetUnicodeCategory(chr);
        switch (uc)
        {
		// 】（Right Black Lenticular Bracket (unicode=0x3011)
		case UnicodeCategory.ClosePunctuation:
		// 、（Ideographic Comma (unicode=0x3001)
		case UnicodeCategory.OtherPunctuation:
		case UnicodeCategory.ModifierLetter:
                return true;
            default:
                return false;
        }
    }

	/// <summary>
	/// Only the SpaceSeparator category counts, which includes U+0020 and U+3000 but not tab.
	/// </summary>
	public static bool CheckSpace(char chr){
		var uc = Char.GetUnicodeCategory(chr);
        switch (uc)
        {
		case UnicodeCategory.SpaceSeparator:
	            return true;
        }
		return false;
	}

	/// <summary>
	/// The coroutine is started by name, which StopCoroutine with the same name needs in order to
	/// stop it.
	/// </summary>
	public void Fade(float end_alpha, float max_time){
		StartCoroutine("fade_anim", new float[]{end_alpha, max_time});
	}
	public void FadeStop(){
		StopCoroutine("fade_anim");
	}

	/// <summary>
	/// GetComponentsInChildren includes the component's own GameObject.
	/// </summary>
	public static void FadeStopInChildren(Component component){
		foreach(var word in component.GetComponentsInChildren<Word>()){
			word.FadeStop();
		}
	}

	/// <summary>
	/// Moves opacity toward the target at (target - current) / remaining time * deltaTime each
	/// frame; each change of opacity rebuilds the vertex colors. It ends at once when there is no
	/// MeshFilter or mesh.
	/// </summary>
	System.Collections.IEnumerator fade_anim(float[] vals){
		var timer = 0.0f;
		float end_val = vals[0];
		var max_time = vals[1];
		var filter = this.GetComponent<MeshFilter>();
		if(!filter){
			yield break;
		}
		var mesh = filter.mesh;
		if(!mesh){
			yield break;
		}
		var start_opacity = opacity;
		// A negative end value first dims opacity by that fraction and then fades back to the
		// starting value; for example -0.5 from 1.0 jumps to 0.5 and rises to 1.0.
		if(end_val < 0.0f){
			// 透明に近づける
			opacity = opacity * (1 + end_val);
		}
		while(true){
			var dt = Time.deltaTime;
			var remaining_time = max_time - timer;	// >= 0.0f
			var vend = end_val;
			if(end_val < 0.0f){
				// 透明に近づける
				vend = start_opacity;
			}
			var next_opacity = opacity;
			// With no time left the target is set directly, so max_time 0 sets the target on the
			// first pass and ends.
			if(remaining_time == 0.0f){
				next_opacity = vend;
			}else{
				next_opacity = next_opacity + (vend-opacity)/remaining_time * dt;
			}
			opacity = next_opacity;
			if(max_time <= timer){
				break;
			}
			yield return 0;
			// The timer is clamped to max_time, so the last pass sees no remaining time and lands
			// exactly on the target.
			timer = timer + Time.deltaTime;
			if(max_time < timer){
				timer = max_time;
			}
		}
	}
}
