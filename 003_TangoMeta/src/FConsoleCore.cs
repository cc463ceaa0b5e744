using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

/// <summary>
/// Marks a public static method as a console command; the method's name is the command's name.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class ConsoleCommandAttribute : Attribute
{
	public ConsoleCommandAttribute(string description)
	{
		Description = description;
	}

	public string Description { get; private set; }
}

public enum FConsoleHistoryType
{
	Output,
	Warning,
	Error,
	UserCommand,
	UserCommandPreviouslyUsed
}

public class FConsoleHistoryEntry
{
	public FConsoleHistoryEntry(string text, FConsoleHistoryType textType)
	{
		Text = text;
		TextType = textType;
	}

	public string Text { get; private set; }
	public FConsoleHistoryType TextType { get; private set; }
}

/// <summary>
/// The debug console: keeps the output history, holds the commands of the classes added to it and
/// executes command lines. A derived console sets mDerivedType and mHistory before calling Init.
/// </summary>
public class FConsoleCore
{
	protected static Type mDerivedType = typeof(FConsoleCore);
	protected static CircularBuffer<FConsoleHistoryEntry> mHistory = new CircularBuffer<FConsoleHistoryEntry>(256, true);
	protected static Dictionary<string, MethodInfo> mCommands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);

	public static event Action<string> OutputEvent;
	public static event Action<string> WarningEvent;
	public static event Action<string> ErrorEvent;
	public static event Action<string> CommandExecutedEvent;

	public static IEnumerable<FConsoleHistoryEntry> History { get { return mHistory; } }

	public static void Init()
	{
		mCommands.Clear();
		Add(mDerivedType);
	}

	/// <summary>
	/// Adds every public static method of the type that carries ConsoleCommandAttribute; a later
	/// command of the same name replaces an earlier one.
	/// </summary>
	public static void Add(Type type)
	{
		foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static)) {
			if (method.GetCustomAttributes(typeof(ConsoleCommandAttribute), false).Length > 0) {
				mCommands[method.Name] = method;
			}
		}
	}

	/// <summary>
	/// Executes each line of the text as a command: its name, then its arguments separated by
	/// spaces (double quotes keep spaces inside one argument).
	/// </summary>
	public static void Execute(string text)
	{
		if (string.IsNullOrEmpty(text)) {
			return;
		}
		foreach (string rawLine in text.Split('\n')) {
			string line = rawLine.Trim();
			if (line.Length == 0 || line.StartsWith("//")) {
				continue;
			}
			ExecuteLine(line);
		}
	}

	protected static void ExecuteLine(string line)
	{
		mHistory.Add(new FConsoleHistoryEntry(line, FConsoleHistoryType.UserCommand));

		List<string> words = SplitArguments(line);
		MethodInfo method;
		if (!mCommands.TryGetValue(words[0], out method)) {
			Error("Unknown command: " + words[0]);
			return;
		}

		ParameterInfo[] parameters = method.GetParameters();
		object[] values = new object[parameters.Length];
		for (int i = 0; i < parameters.Length; i++) {
			if (i + 1 < words.Count) {
				try {
					Type type = parameters[i].ParameterType;
					values[i] = type.IsEnum ? Enum.Parse(type, words[i + 1], true) : Convert.ChangeType(words[i + 1], type, CultureInfo.InvariantCulture);
				} catch (Exception) {
					Error(string.Format("{0}: bad value '{1}' for {2}", method.Name, words[i + 1], parameters[i].Name));
					return;
				}
			} else if (parameters[i].HasDefaultValue) {
				values[i] = parameters[i].DefaultValue;
			} else {
				Error(string.Format("{0}: missing {1}", method.Name, parameters[i].Name));
				return;
			}
		}

		try {
			method.Invoke(null, values);
		} catch (TargetInvocationException e) {
			Error(method.Name + " failed: " + e.InnerException.Message);
		}

		if (CommandExecutedEvent != null) {
			CommandExecutedEvent(line);
		}
	}

	protected static List<string> SplitArguments(string line)
	{
		List<string> words = new List<string>();
		StringBuilder word = new StringBuilder();
		bool quoted = false;
		foreach (char c in line) {
			if (c == '"') {
				quoted = !quoted;
			} else if (c == ' ' && !quoted) {
				if (word.Length > 0) {
					words.Add(word.ToString());
					word.Length = 0;
				}
			} else {
				word.Append(c);
			}
		}
		if (word.Length > 0) {
			words.Add(word.ToString());
		}
		return words;
	}

	public static void Output(string text)
	{
		mHistory.Add(new FConsoleHistoryEntry(text, FConsoleHistoryType.Output));
		if (OutputEvent != null) {
			OutputEvent(text);
		}
	}

	public static void Warning(string text)
	{
		mHistory.Add(new FConsoleHistoryEntry(text, FConsoleHistoryType.Warning));
		if (WarningEvent != null) {
			WarningEvent(text);
		}
	}

	public static void Error(string text)
	{
		mHistory.Add(new FConsoleHistoryEntry(text, FConsoleHistoryType.Error));
		if (ErrorEvent != null) {
			ErrorEvent(text);
		}
	}
}
