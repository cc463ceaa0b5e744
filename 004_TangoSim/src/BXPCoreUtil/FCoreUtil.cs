using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

/// <summary>
/// Core helpers: log routing (the host sets the handlers), reflection, hashing, bytes, files and
/// XML documents.
/// </summary>
public static class FCoreUtil
{
	// -------- logging --------
	public static Action<string> LogHandler;
	public static Action<string> LogWarningHandler;
	public static Action<string> LogErrorHandler;
	public static Action<string> LogFileHandler;
	public static Action<string> LogFileWarningHandler;
	public static Action<string> LogFileErrorHandler;

	static string Format(string format, object[] args)
	{
		return (args == null || args.Length == 0) ? format : string.Format(format, args);
	}

	public static void Log(string format, params object[] args)
	{
		if (LogHandler != null)
			LogHandler(Format(format, args));
	}

	public static void Warning(string format, params object[] args)
	{
		if (LogWarningHandler != null)
			LogWarningHandler(Format(format, args));
	}

	public static void Error(string format, params object[] args)
	{
		if (LogErrorHandler != null)
			LogErrorHandler(Format(format, args));
	}

	public static void LogFile(string format, params object[] args)
	{
		if (LogFileHandler != null)
			LogFileHandler(Format(format, args));
	}

	// -------- values --------
	/// <summary>Neither null nor empty (also callable as s.Valid()).</summary>
	public static bool Valid(this string s)
	{
		return !string.IsNullOrEmpty(s);
	}

	public static void Swap<T>(ref T a, ref T b)
	{
		T t = a;
		a = b;
		b = t;
	}

	/// <summary>The first item (a dictionary's first pair), or the default when there is none.</summary>
	public static T First<T>(IEnumerable<T> items)
	{
		foreach (T item in items)
			return item;
		return default(T);
	}

	/// <summary>
	/// The dictionary's value for key, or the default when it has none.
	/// </summary>
	public static V Get<K, V>(this Dictionary<K, V> dict, K key)
	{
		V value;
		if (key != null && dict.TryGetValue(key, out value))
			return value;
		return default(V);
	}

	public static string Truncate(string s, int maxLength)
	{
		if (s == null || s.Length <= maxLength)
			return s;
		return s.Substring(0, maxLength);
	}

	public static string SafeToString(object obj)
	{
		return obj == null ? string.Empty : obj.ToString();
	}

	public static T? ConvertToNullable<T>(string s) where T : struct
	{
		if (string.IsNullOrEmpty(s))
			return null;
		try
		{
			return (T)Convert.ChangeType(s, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
		}
		catch (Exception)
		{
			return null;
		}
	}

	public static bool IsAlphanumericOrWhitespace(string s)
	{
		if (s == null)
			return false;
		foreach (char c in s)
		{
			if (!char.IsLetterOrDigit(c) && !char.IsWhiteSpace(c))
				return false;
		}
		return true;
	}

	/// <summary>
	/// Drops emoji and other characters outside the basic multilingual plane, and symbol
	/// characters from the emoji blocks.
	/// </summary>
	public static string StripEmoji(string s)
	{
		if (s == null)
			return null;
		var sb = new StringBuilder(s.Length);
		for (int i = 0; i < s.Length; ++i)
		{
			char c = s[i];
			if (char.IsSurrogate(c) || (c >= '\u2600' && c <= '\u27BF') || c == '\uFE0F')
				continue;
			sb.Append(c);
		}
		return sb.ToString();
	}

	public static Guid GenerateRandomGuid()
	{
		return Guid.NewGuid();
	}

	/// <summary>Appends "key=value" form data, both URL-encoded, with a "&amp;" before all but the first.</summary>
	public static StringBuilder AppendUrlEncoded(this StringBuilder sb, string key, string value)
	{
		if (sb.Length > 0)
			sb.Append('&');
		sb.Append(Uri.EscapeDataString(key ?? "")).Append('=').Append(Uri.EscapeDataString(value ?? ""));
		return sb;
	}

	/// <summary>
	/// Builds a JSON object text: each Add* adds a member, AddObj a nested object to fill.
	/// </summary>
	public class SimpleJsonBuilderObjectNode
	{
		List<KeyValuePair<string, object>> mMembers = new List<KeyValuePair<string, object>>();

		public SimpleJsonBuilderObjectNode AddObj(string name)
		{
			var node = new SimpleJsonBuilderObjectNode();
			mMembers.Add(new KeyValuePair<string, object>(name, node));
			return node;
		}

		/// <summary>The value in quotes (escaped), or as it stands when not quoted.</summary>
		public void AddString(string name, string value, bool quoted)
		{
			mMembers.Add(new KeyValuePair<string, object>(name, quoted ? Quote(value) : value));
		}

		public void AddBool(string name, bool value) { mMembers.Add(new KeyValuePair<string, object>(name, value ? "true" : "false")); }
		public void AddInt(string name, int value) { mMembers.Add(new KeyValuePair<string, object>(name, value.ToString(System.Globalization.CultureInfo.InvariantCulture))); }
		public void AddFloat(string name, float value) { mMembers.Add(new KeyValuePair<string, object>(name, value.ToString("R", System.Globalization.CultureInfo.InvariantCulture))); }

		static string Quote(string s)
		{
			if (s == null)
				return "null";
			var sb = new StringBuilder("\"");
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					default:
						if (c < ' ')
							sb.Append("\\u").Append(((int)c).ToString("x4"));
						else
							sb.Append(c);
						break;
				}
			}
			return sb.Append('"').ToString();
		}

		public override string ToString()
		{
			var sb = new StringBuilder("{");
			for (int i = 0; i < mMembers.Count; ++i)
			{
				if (i > 0)
					sb.Append(',');
				sb.Append(Quote(mMembers[i].Key)).Append(':').Append(mMembers[i].Value.ToString());
			}
			return sb.Append('}').ToString();
		}
	}

	// -------- reflection --------
	/// <summary>
	/// A delegate to the named static method of type; null (with an error unless silent) when the
	/// type has no such method.
	/// </summary>
	public static T GetStaticDelegate<T>(Type type, string name, bool silent = false) where T : class
	{
		MethodInfo method = type.GetMethod(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
		if (method == null)
		{
			if (!silent)
				Error("FCoreUtil.GetStaticDelegate: " + type.Name + " has no static method " + name);
			return null;
		}
		return Delegate.CreateDelegate(typeof(T), method, !silent) as T;
	}

	public static T GetDelegate<T>(object obj, string name, bool silent = false) where T : class
	{
		MethodInfo method = obj.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		if (method == null)
		{
			if (!silent)
				Error("FCoreUtil.GetDelegate: " + obj.GetType().Name + " has no method " + name);
			return null;
		}
		return Delegate.CreateDelegate(typeof(T), obj, method, !silent) as T;
	}

	/// <summary>
	/// Invokes the method; an exception it throws is logged and null returned.
	/// </summary>
	public static object SafeInvoke(MethodInfo method, object target, params object[] args)
	{
		try
		{
			return method.Invoke(target, args);
		}
		catch (TargetInvocationException e)
		{
			Error("FCoreUtil.SafeInvoke: " + method.Name + " threw " + e.InnerException);
			return null;
		}
	}

	/// <summary>
	/// A new instance through the type's parameterless constructor, public or not.
	/// </summary>
	public static object CreateInstance(Type type)
	{
		return Activator.CreateInstance(type, true);
	}

	// -------- bytes and hashes --------
	public static byte[] Concat(byte[] a, byte[] b)
	{
		var result = new byte[a.Length + b.Length];
		Buffer.BlockCopy(a, 0, result, 0, a.Length);
		Buffer.BlockCopy(b, 0, result, a.Length, b.Length);
		return result;
	}

	public static int ToInt32(byte[] bytes, int index)
	{
		return BitConverter.ToInt32(bytes, index);
	}

	public static bool CompareByteArrays(byte[] a, byte[] b)
	{
		if (a == null || b == null)
			return a == b;
		return a.AsSpan().SequenceEqual(b);
	}

	public static byte[] SHA1Hash(Stream stream)
	{
		using (var sha = SHA1.Create())
			return sha.ComputeHash(stream);
	}

	public static byte[] SHA1Hash(byte[] bytes)
	{
		using (var sha = SHA1.Create())
			return sha.ComputeHash(bytes);
	}

	/// <summary>The hash of the text's UTF-8 bytes.</summary>
	public static byte[] SHA1Hash(string text)
	{
		return SHA1Hash(Encoding.UTF8.GetBytes(text));
	}

	public static string SHA1HashToString(byte[] hash)
	{
		return hash == null ? "(none)" : Convert.ToHexString(hash);
	}

	const int cAuthTagLength = 8;

	/// <summary>
	/// XORs the data with a SHA1 key stream of key and appends an 8-byte tag made from authKey and
	/// the result. SimpleDecrypt reverses it.
	/// </summary>
	public static byte[] SimpleEncrypt(byte[] data, byte[] key, byte[] authKey)
	{
		byte[] body = ApplyKeyStream(data, key);
		byte[] tag = SHA1Hash(Concat(authKey, body));
		var result = new byte[body.Length + cAuthTagLength];
		Buffer.BlockCopy(body, 0, result, 0, body.Length);
		Buffer.BlockCopy(tag, 0, result, body.Length, cAuthTagLength);
		return result;
	}

	/// <summary>
	/// The data SimpleEncrypt was given, or null when the tag does not match (wrong keys or
	/// damaged data).
	/// </summary>
	public static byte[] SimpleDecrypt(byte[] data, byte[] key, byte[] authKey)
	{
		if (data == null || data.Length < cAuthTagLength)
			return null;
		var body = new byte[data.Length - cAuthTagLength];
		Buffer.BlockCopy(data, 0, body, 0, body.Length);
		byte[] tag = SHA1Hash(Concat(authKey, body));
		for (int i = 0; i < cAuthTagLength; ++i)
		{
			if (tag[i] != data[body.Length + i])
				return null;
		}
		return ApplyKeyStream(body, key);
	}

	static byte[] ApplyKeyStream(byte[] data, byte[] key)
	{
		var result = new byte[data.Length];
		byte[] block = null;
		for (int i = 0; i < data.Length; ++i)
		{
			if (i % 20 == 0)
				block = SHA1Hash(Concat(key, BitConverter.GetBytes(i / 20)));
			result[i] = (byte)(data[i] ^ block[i % 20]);
		}
		return result;
	}

	// -------- files and streams --------
	public static void CopyTo(Stream source, Stream destination)
	{
		source.CopyTo(destination);
	}

	public static FileInfo[] GetFilesSortedByDateDescending(string path, string pattern, bool includeSubfolders = true)
	{
		if (!Directory.Exists(path))
			return new FileInfo[0];
		var option = includeSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
		return new DirectoryInfo(path).GetFiles(pattern, option).OrderByDescending(f => f.LastWriteTimeUtc).ToArray();
	}

	public static bool IsFileLockedForWrite(string filename)
	{
		if (!File.Exists(filename))
			return false;
		try
		{
			using (new FileStream(filename, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
				return false;
		}
		catch (IOException)
		{
			return true;
		}
	}

	// -------- XML --------
	public static string EscapeXML(string s)
	{
		return s == null ? null : System.Security.SecurityElement.Escape(s);
	}

	public static string UnEscapeXML(string s)
	{
		if (s == null)
			return null;
		return s.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&amp;", "&");
	}

	/// <summary>
	/// A new document with a root element of that name and the attributes given as name, value
	/// pairs; returns the root.
	/// </summary>
	public static XmlElement CreateXmlDoc(string rootName, params object[] attributes)
	{
		var doc = new XmlDocument();
		XmlElement root = doc.CreateElement(rootName);
		doc.AppendChild(root);
		for (int i = 0; i + 1 < attributes.Length; i += 2)
			root.SetAttribute(attributes[i].ToString(), Convert.ToString(attributes[i + 1], System.Globalization.CultureInfo.InvariantCulture));
		return root;
	}

	/// <summary>
	/// The root element of the XML text, or null (with an error) when it does not parse.
	/// </summary>
	public static XmlElement LoadXmlString(string xml)
	{
		if (string.IsNullOrEmpty(xml))
			return null;
		var doc = new XmlDocument();
		try
		{
			doc.LoadXml(xml);
		}
		catch (XmlException e)
		{
			Error("FCoreUtil.LoadXmlString: " + e.Message);
			return null;
		}
		return doc.DocumentElement;
	}
}
