// The start (player/): the commands read between frames — call, set, key, wait, show, quit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Commands
{
	const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

	/// <summary>Runs one command line. Returns the seconds to wait for "wait", -1 for "quit", else 0.</summary>
	public static float Run(string line)
	{
		line = line.Trim();
		if (line.Length == 0 || line.StartsWith("#")) return 0f;
		Console.Out.WriteLine("> " + line);
		string[] words = Split(line);
		string[] args = words.Skip(2).ToArray();
		try
		{
			switch (words[0])
			{
				case "call": Call(words[1], args); break;
				case "set": Set(words[1], string.Join(" ", args)); break;
				case "key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true)); break;
				case "wait": return float.Parse(words[1], CultureInfo.InvariantCulture);
				case "show": Show(words.Length > 1 ? words[1] : ""); break;
				case "quit": return -1f;
				default: Console.Out.WriteLine("Player: unknown command " + words[0]); break;
			}
		}
		catch (Exception e)
		{
			// A fault of the code that ran shows with its stack; a fault of the command line by its message.
			Console.Out.WriteLine("Player: " + (e is TargetInvocationException t && t.InnerException != null ? t.InnerException.ToString() : e.Message));
		}
		return 0f;
	}

	// Words split on spaces; "double quotes" keep spaces inside one argument.
	static string[] Split(string line)
	{
		var words = new List<string>();
		var cur = new System.Text.StringBuilder();
		bool quoted = false, any = false;
		foreach (char ch in line)
		{
			if (ch == '"') { quoted = !quoted; any = true; }
			else if (ch == ' ' && !quoted) { if (any) words.Add(cur.ToString()); cur.Clear(); any = false; }
			else { cur.Append(ch); any = true; }
		}
		if (any) words.Add(cur.ToString());
		return words.ToArray();
	}

	// call Type.Method args: the method (public or not) on the scene's object of that type; an IEnumerator it returns runs
	// as a coroutine of that object.
	static void Call(string target, string[] args)
	{
		int dot = target.LastIndexOf('.');
		object owner = Resolve(target.Substring(0, dot), out Type type);
		string name = target.Substring(dot + 1);
		// Of the overloads taking that many arguments, the first whose parameters the arguments convert to.
		MethodInfo m = null;
		object[] values = null;
		foreach (MethodInfo x in type.GetMethods(Members).Where(x => x.Name == name && !x.ContainsGenericParameters)
			.Where(x => args.Length <= x.GetParameters().Length && x.GetParameters().Skip(args.Length).All(p => p.IsOptional))
			.OrderBy(x => x.GetParameters().Length - args.Length))
		{
			try { values = x.GetParameters().Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray(); }
			catch (Exception) { continue; }
			m = x;
			break;
		}
		if (m == null) throw new MissingMethodException(type.Name, name + " taking " + string.Join(" ", args));
		object result = m.Invoke(m.IsStatic ? null : owner, values);
		if (result is IEnumerator routine)
		{
			var mb = owner as MonoBehaviour;
			if (mb == null || !mb.gameObject.activeInHierarchy) mb = Scheduler();
			mb.StartCoroutine(routine);
		}
		else if (m.ReturnType != typeof(void)) Console.Out.WriteLine(Text(result));
	}

	// A static coroutine, or one of an inactive object, runs on a helper object of the player.
	static MonoBehaviour Scheduler()
	{
		GameObject go = GameObject.Find("[Player]") ?? new GameObject("[Player]");
		UnityEngine.Object.DontDestroyOnLoad(go);
		return go.GetComponent<MonoBehaviour>() ?? go.AddComponent<MonoBehaviour>();
	}

	// set Type.field.path value
	static void Set(string path, string value)
	{
		int dot = path.LastIndexOf('.');
		object owner = Resolve(path.Substring(0, dot), out Type type);
		string name = path.Substring(dot + 1);
		FieldInfo f = type.GetField(name, Members);
		if (f != null) { f.SetValue(owner, Convert(value, f.FieldType)); return; }
		PropertyInfo p = type.GetProperty(name, Members) ?? throw new MissingMemberException(type.Name, name);
		p.SetValue(owner, Convert(value, p.PropertyType));
	}

	// show Type[.path]: the value; for an object of the scene the texts shown in its subtree.
	static void Show(string path)
	{
		object v = Resolve(path, out Type type);
		if (v is GameObject || v is Component)
		{
			GameObject go = v as GameObject ?? ((Component)v).gameObject;
			Console.Out.WriteLine(PathOf(go.transform) + (go.activeInHierarchy ? "" : " (inactive)"));
			foreach (string line in Texts(go)) Console.Out.WriteLine("  " + line);
		}
		else if (v is IList list && !(v is string))
		{
			Console.Out.WriteLine(path + ": " + list.Count + " item(s)");
			for (int i = 0; i < list.Count; i++)
			{
				Console.Out.WriteLine("[" + i + "] " + Text(list[i]));
				if (list[i] is Component c && c != null) foreach (string line in Texts(c.gameObject)) Console.Out.WriteLine("  " + line);
			}
		}
		else Console.Out.WriteLine(path + " = " + Text(v));
	}

	/// <summary>The texts of the active Text and InputField components under go, each with its object path.</summary>
	public static IEnumerable<string> Texts(GameObject go)
	{
		if (!go.activeInHierarchy) yield break;
		foreach (Component c in go.GetComponentsInChildren<Component>())
		{
			string t = c is InputField f ? f.text : c is Text x && !(x.transform.parent != null && x.transform.parent.GetComponent<InputField>() != null) ? x.text : null;
			if (!string.IsNullOrEmpty(t)) yield return PathOf(c.transform) + ": " + t.Replace("\n", "\\n");
		}
	}

	static string PathOf(Transform t) { return t.parent == null ? "/" + t.name : PathOf(t.parent) + "/" + t.name; }

	static string Text(object v)
	{
		if (v == null || v is UnityEngine.Object o && o == null) return "null";
		if (v is IList list && !(v is string)) return "[" + string.Join(", ", list.Cast<object>().Select(Text)) + "]";
		return System.Convert.ToString(v, CultureInfo.InvariantCulture);
	}

	/// <summary>Type[#N][.member|index|child...]: the scene's (Nth) object of Type (static members when there is none), then
	/// its members, list indexes or child objects by name.</summary>
	public static object Resolve(string path, out Type type)
	{
		string[] parts = path.Split('.');
		string[] head = parts[0].Split('#'); // Type#N: the Nth object of that type (0 first)
		type = SceneBuilder.FindType(head[0]) ?? throw new TypeLoadException("No type " + head[0]);
		int nth = head.Length > 1 ? int.Parse(head[1]) : 0;
		object cur = typeof(Component).IsAssignableFrom(type) ? SceneBuilder.FindAll(type).Skip(nth).FirstOrDefault() : null;
		if (cur == null && typeof(Component).IsAssignableFrom(type) && parts.Length == 1) throw new Exception("No " + parts[0] + " in the scene");
		for (int i = 1; i < parts.Length; i++)
		{
			Type t = cur?.GetType() ?? type;
			if (cur is IList list && int.TryParse(parts[i], out int index)) cur = list[index];
			else if (t.GetField(parts[i], Members) is FieldInfo f) cur = f.GetValue(f.IsStatic ? null : cur);
			else if (t.GetProperty(parts[i], Members) is PropertyInfo p) cur = p.GetValue(p.GetGetMethod(true).IsStatic ? null : cur);
			else if (cur is Component c && c.transform.Find(parts[i]) is Transform child) cur = child.gameObject;
			else if (cur is GameObject g && g.transform.Find(parts[i]) is Transform child2) cur = child2.gameObject;
			else throw new MissingMemberException(t.Name, parts[i]);
			if (cur == null || cur is UnityEngine.Object o && o == null) { if (i < parts.Length - 1) throw new NullReferenceException(string.Join(".", parts.Take(i + 1)) + " is null"); }
			type = cur?.GetType() ?? type;
		}
		return cur;
	}

	/// <summary>Text to a parameter's type: string, number, bool, enum, or an object of the scene (Type.path or an object name).</summary>
	public static object Convert(string s, Type t)
	{
		if (t == typeof(string)) return s;
		if (t.IsEnum) return Enum.Parse(t, s, true);
		if (t == typeof(bool)) return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
		if (t.IsPrimitive || t == typeof(decimal)) return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
		if (s == "null") return null;
		if (typeof(UnityEngine.Object).IsAssignableFrom(t))
		{
			object v = s.Contains('.') || SceneBuilder.FindType(s.Split('#')[0]) != null ? Resolve(s, out Type _) : GameObject.Find(s);
			if (v is GameObject go && t != typeof(GameObject)) v = typeof(Component).IsAssignableFrom(t) ? go.GetComponent(t) : v;
			if (v is Component c && t == typeof(GameObject)) v = c.gameObject;
			return v;
		}
		return Resolve(s, out Type _);
	}
}
