// Stand-in for the SimpleJSON library: a JSON node tree (objects, arrays, values) and a parser.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
	/// <summary>
	/// A parsed JSON value. Missing keys and indices give null.
	/// </summary>
	public abstract class JSONNode
	{
		public virtual JSONNode this[string key] { get { return null; } set { } }
		public virtual JSONNode this[int index] { get { return null; } set { } }
		public virtual int Count { get { return 0; } }
		/// <summary>The text of a value node (strings unquoted); "" for objects and arrays.</summary>
		public virtual string Value { get { return ""; } set { } }

		public static JSONNode Parse(string json)
		{
			int pos = 0;
			JSONNode node = ParseValue(json, ref pos);
			SkipSpace(json, ref pos);
			if (pos != json.Length)
				throw new FormatException("JSON: unexpected text at " + pos);
			return node;
		}

		static void SkipSpace(string s, ref int pos)
		{
			while (pos < s.Length && char.IsWhiteSpace(s[pos]))
				pos++;
		}

		static JSONNode ParseValue(string s, ref int pos)
		{
			SkipSpace(s, ref pos);
			if (pos >= s.Length)
				throw new FormatException("JSON: unexpected end");
			char c = s[pos];
			if (c == '{')
			{
				var obj = new JSONObject();
				pos++;
				SkipSpace(s, ref pos);
				if (pos < s.Length && s[pos] == '}') { pos++; return obj; }
				while (true)
				{
					SkipSpace(s, ref pos);
					string key = ParseString(s, ref pos);
					SkipSpace(s, ref pos);
					Expect(s, ref pos, ':');
					obj[key] = ParseValue(s, ref pos);
					SkipSpace(s, ref pos);
					if (pos < s.Length && s[pos] == ',') { pos++; continue; }
					Expect(s, ref pos, '}');
					return obj;
				}
			}
			if (c == '[')
			{
				var array = new JSONArray();
				pos++;
				SkipSpace(s, ref pos);
				if (pos < s.Length && s[pos] == ']') { pos++; return array; }
				while (true)
				{
					array.Add(ParseValue(s, ref pos));
					SkipSpace(s, ref pos);
					if (pos < s.Length && s[pos] == ',') { pos++; continue; }
					Expect(s, ref pos, ']');
					return array;
				}
			}
			if (c == '"')
				return new JSONString(ParseString(s, ref pos), true);
			int start = pos;
			while (pos < s.Length && ",]} \t\r\n".IndexOf(s[pos]) < 0)
				pos++;
			return new JSONString(s.Substring(start, pos - start), false);
		}

		static void Expect(string s, ref int pos, char c)
		{
			if (pos >= s.Length || s[pos] != c)
				throw new FormatException("JSON: expected '" + c + "' at " + pos);
			pos++;
		}

		static string ParseString(string s, ref int pos)
		{
			Expect(s, ref pos, '"');
			var sb = new StringBuilder();
			while (pos < s.Length && s[pos] != '"')
			{
				char c = s[pos++];
				if (c == '\\' && pos < s.Length)
				{
					char e = s[pos++];
					switch (e)
					{
						case 'n': sb.Append('\n'); break;
						case 't': sb.Append('\t'); break;
						case 'r': sb.Append('\r'); break;
						case 'b': sb.Append('\b'); break;
						case 'f': sb.Append('\f'); break;
						case 'u': sb.Append((char)int.Parse(s.Substring(pos, 4), NumberStyles.HexNumber)); pos += 4; break;
						default: sb.Append(e); break;
					}
				}
				else
					sb.Append(c);
			}
			Expect(s, ref pos, '"');
			return sb.ToString();
		}

		protected static string Quote(string s)
		{
			var sb = new StringBuilder("\"");
			foreach (char c in s)
			{
				if (c == '"' || c == '\\') sb.Append('\\').Append(c);
				else if (c == '\n') sb.Append("\\n");
				else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
				else sb.Append(c);
			}
			return sb.Append('"').ToString();
		}
	}

	public class JSONObject : JSONNode
	{
		readonly Dictionary<string, JSONNode> mItems = new Dictionary<string, JSONNode>();
		readonly List<string> mOrder = new List<string>();

		public override JSONNode this[string key]
		{
			// A missing key gives a plain null in this stub, where SimpleJSON returns a
			// lazy-creator node that compares equal to null and can be written through, so a
			// chained write such as node["a"]["b"] = x throws a NullReferenceException here.
			get { JSONNode node; return mItems.TryGetValue(key, out node) ? node : null; }
			set { if (!mItems.ContainsKey(key)) mOrder.Add(key); mItems[key] = value; }
		}

		public override int Count { get { return mItems.Count; } }

		public override string ToString()
		{
			var parts = new List<string>();
			foreach (string key in mOrder)
				parts.Add(Quote(key) + ":" + (mItems[key] == null ? "null" : mItems[key].ToString()));
			return "{" + string.Join(",", parts) + "}";
		}
	}

	public class JSONArray : JSONNode
	{
		readonly List<JSONNode> mItems = new List<JSONNode>();

		public override JSONNode this[int index]
		{
			// An index out of range gives a plain null here, where SimpleJSON returns a
			// lazy-creator node that only compares equal to null.
			get { return index >= 0 && index < mItems.Count ? mItems[index] : null; }
			// An index out of range throws here, as List indexing does, where SimpleJSON appends
			// the value instead.
			set { mItems[index] = value; }
		}

		public override int Count { get { return mItems.Count; } }

		public void Add(JSONNode node)
		{
			mItems.Add(node);
		}

		public override string ToString()
		{
			var parts = new List<string>();
			foreach (JSONNode node in mItems)
				parts.Add(node == null ? "null" : node.ToString());
			return "[" + string.Join(",", parts) + "]";
		}
	}

	/// <summary>A string, number, bool or null value.</summary>
	public class JSONString : JSONNode
	{
		string mValue;
		readonly bool mQuoted;

		public JSONString(string value, bool quoted = true)
		{
			mValue = value;
			mQuoted = quoted;
		}

		public override string Value { get { return mValue; } set { mValue = value; } }

		public override string ToString()
		{
			return mQuoted ? Quote(mValue) : mValue;
		}
	}
}
