// The start (player/): does Unity's scene loading. A scene is a table (Scenes.cs) of objects at paths with their
// components; every serialized field of a GameObject/Component type that the table leaves empty gets a new object
// named after the field (child of its owner), as the scene file would hold one; fields whose type is an object of
// the scene (a root of the table, or a hub made once) point at that object; prefab fields get templates. All is
// built inactive, filled, then activated root by root, so Awake/OnEnable/Start see filled fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class SceneBuilder
{
	/// <summary>The server address every scene is pointed at (from --server or the settings file).</summary>
	public static string Server = "http://127.0.0.1:5080";
	/// <summary>The program whose scenes LoadScene(n) builds ("reader", "editor" or a --scene list).</summary>
	public static string Program = "reader";
	/// <summary>Every root object the builder made (for commands that look for inactive objects).</summary>
	public static readonly List<GameObject> Roots = new List<GameObject>();

	/// <summary>Data folder, PlayerPrefs file, settings file and server address, as the player's settings set them.</summary>
	public static void Setup(string dataDir, string server = null, string settingsFile = null)
	{
		dataDir = Path.GetFullPath(dataDir);
		Application.dataPath = dataDir;
		Application.persistentDataPath = Path.Combine(dataDir, "persistent");
		Application.streamingAssetsPath = Path.Combine(dataDir, "StreamingAssets");
		Resources.Folder = Path.Combine(dataDir, "Resources");
		foreach (string d in new[] { dataDir, Application.persistentDataPath, Application.streamingAssetsPath, Path.Combine(dataDir, "ACProject") })
			Directory.CreateDirectory(d);
		PlayerPrefs.FilePath = Path.Combine(dataDir, "PlayerPrefs.json");
		ComicServer.SettingsFile = settingsFile != null ? Path.GetFullPath(settingsFile) : Path.Combine(dataDir, "settings.json");
		ComicServer.ReadSettings();
		if (!string.IsNullOrEmpty(server))
			ComicServer.ServerAddress = server;
		if (!string.IsNullOrEmpty(ComicServer.ServerAddress))
			Server = ComicServer.ServerAddress.TrimEnd('/');
	}

	/// <summary>Builds scene 0 of the program and hands SceneManager.LoadScene(n) the program's scene n.</summary>
	public static void Build(string program)
	{
		Program = program;
		SceneManager.SceneNames = Scenes.Names(program);
		SceneManager.Loader = LoadScene;
		LoadScene(0);
	}

	/// <summary>A scene of the given root components only (the small test scenes).</summary>
	public static Scene Build(params Type[] roots)
	{
		SceneManager.SceneNames = new string[0];
		SceneManager.Loader = index => Debug.Log("Player: scene " + index + " has no known content");
		var s = new Scene();
		foreach (Type t in roots) Scenes.Small(s, t);
		s.Finish();
		return s;
	}

	static void LoadScene(int index)
	{
		Action<Scene> table = Scenes.Get(Program, index);
		if (table == null)
		{
			Debug.Log("Player: scene " + index + " of " + Program + " has no known content");
			return;
		}
		var s = new Scene();
		table(s);
		s.Finish();
	}

	// ---- one scene being built ----
	public sealed class Scene
	{
		readonly List<GameObject> m_Tops = new List<GameObject>();
		readonly List<Component> m_Made = new List<Component>();
		readonly Dictionary<Type, Component> m_Hubs = new Dictionary<Type, Component>();
		readonly Dictionary<string, Type[]> m_Prefabs = new Dictionary<string, Type[]>();
		readonly Dictionary<string, string> m_Places = new Dictionary<string, string>();
		readonly HashSet<string> m_Inactive = new HashSet<string>();
		readonly HashSet<string> m_Plain = new HashSet<string>();
		readonly HashSet<string> m_Same = new HashSet<string>();
		readonly HashSet<string> m_None = new HashSet<string>();
		readonly List<Action> m_Sets = new List<Action>();
		readonly HashSet<object> m_Filled = new HashSet<object>(ReferenceEqualityComparer.Instance);
		const int MaxDepth = 6;

		public Scene() { Roots.RemoveAll(r => r == null); }

		public string Server { get { return SceneBuilder.Server; } }

		/// <summary>The object at path ("/A/B/C" or "A/B/C", from the scene's top), made when missing, with the
		/// components added that it lacks. Components added here are objects of the scene: fields of their type
		/// point at them.</summary>
		public GameObject Obj(string path, params Type[] components)
		{
			string[] parts = path.Trim('/').Split('/');
			GameObject go = m_Tops.FirstOrDefault(t => t.name == parts[0]);
			if (go == null)
			{
				go = NewObject(parts[0], null);
				go.SetActive(false);
				m_Tops.Add(go);
				Roots.Add(go);
			}
			for (int i = 1; i < parts.Length; i++) go = Child(go, parts[i]);
			foreach (Type t in components)
			{
				Component c = go.GetComponent(t);
				if (c == null || c.GetType() != t) c = go.AddComponent(t);
				if (!m_Hubs.ContainsKey(t)) m_Hubs[t] = c;
				m_Made.Add(c);
			}
			return go;
		}

		/// <summary>The scene's object of type T (made by the table or by filling).</summary>
		public T Get<T>() where T : Component
		{
			return m_Hubs.TryGetValue(typeof(T), out Component c) ? (T)c : m_Made.OfType<T>().FirstOrDefault();
		}

		/// <summary>"Type.field" holds a prefab: a template (not in the scene) with the field's type and these parts.</summary>
		public void Prefab(string field, params Type[] parts) { m_Prefabs[field] = parts; }
		/// <summary>"Type.field"'s object is made under this path below its owner instead of directly under it.</summary>
		public void Place(string field, string parentPath) { m_Places[field] = parentPath; }
		/// <summary>"Type.field"'s object (or a table path) starts inactive.</summary>
		public void Inactive(string fieldOrPath) { m_Inactive.Add(fieldOrPath); }
		/// <summary>"Type.field" gets its own object even though its type is an object of the scene.</summary>
		public void Own(string field) { m_Plain.Add(field); }
		/// <summary>"Type.field" stays empty (a field the code checks for null, left unset in the scene).</summary>
		public void None(string field) { m_None.Add(field); }
		/// <summary>"Type.field"'s component sits on its owner's own object (as MatBase's tk2d sprite does).</summary>
		public void Same(string field) { m_Same.Add(field); }
		/// <summary>Values set on the scene's T after filling, before activation (as the inspector holds them).</summary>
		public void Set<T>(Action<T> set) where T : Component { m_Sets.Add(() => { T c = Get<T>(); if (c != null) set(c); }); }
		public void Set(Action set) { m_Sets.Add(set); }

		internal void Finish()
		{
			foreach (Component c in m_Made.ToArray()) Fill(c, c.gameObject, 0, new HashSet<Type>());
			foreach (Action a in m_Sets) a();
			foreach (Component c in m_Made.ToArray()) Fill(c, c.gameObject, 0, new HashSet<Type>());
			foreach (string p in m_Inactive.Where(p => p.Contains('/')))
				Find(p)?.SetActive(false);
			foreach (GameObject top in m_Tops)
				if (!m_Inactive.Contains(top.name) && !m_Inactive.Contains("/" + top.name)) top.SetActive(true);
			if (ComicServer.instance != null)
			{
				ComicServer.ServerAddress = SceneBuilder.Server;
				ComicServer.instance.SetServerURLs(SceneBuilder.Server);
			}
		}

		/// <summary>The object at a table path, or null.</summary>
		public GameObject Find(string path)
		{
			string[] parts = path.Trim('/').Split('/');
			GameObject go = m_Tops.FirstOrDefault(t => t.name == parts[0]);
			for (int i = 1; i < parts.Length && go != null; i++)
			{
				Transform t = go.transform.Find(parts[i]);
				go = t == null ? null : t.gameObject;
			}
			return go;
		}

		static GameObject NewObject(string name, Transform parent)
		{
			var go = new GameObject(name, typeof(RectTransform));
			if (parent != null) go.transform.SetParent(parent, false);
			return go;
		}

		static GameObject Child(GameObject parent, string name)
		{
			Transform t = parent.transform.Find(name);
			return t != null ? t.gameObject : NewObject(name, parent.transform);
		}

		// ---- filling ----
		// go: the object that owns the fields (a component's own; for a serializable class, that of its component).
		void Fill(object owner, GameObject go, int depth, HashSet<Type> chain)
		{
			if (!m_Filled.Add(owner)) return;
			Type type = owner.GetType();
			foreach (FieldInfo f in SerializedFields(type))
			{
				object v = f.GetValue(owner);
				if (v != null && !(v is UnityEngine.Object o && o == null)) { FillInside(v, go, f, depth, chain); continue; }
				string key = f.DeclaringType.Name + "." + f.Name;
				if (m_None.Contains(key)) continue;
				v = MakeValue(go, key, f.Name, f.FieldType, depth, chain);
				if (v != null) f.SetValue(owner, v);
			}
		}

		// Serializable project objects already there (e.g. made by an initializer) get their fields filled too.
		void FillInside(object v, GameObject go, FieldInfo f, int depth, HashSet<Type> chain)
		{
			if (go != null && IsProject(v.GetType()) && !(v is UnityEngine.Object) && IsSerializableClass(v.GetType()) && depth < MaxDepth)
				Fill(v, go, depth + 1, chain);
		}

		object MakeValue(GameObject owner, string key, string name, Type ft, int depth, HashSet<Type> chain)
		{
			if (ft == typeof(string)) return "";
			if (ft.IsArray) return ft.GetArrayRank() == 1 ? Array.CreateInstance(ft.GetElementType(), 0) : null;
			if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
			if (owner == null) return null;
			m_Prefabs.TryGetValue(key, out Type[] parts);
			// A field named ...Prefab holds a prefab, unless it names an object of the scene (Comic.ViewerPrefab).
			bool prefab = parts != null || name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0 && !m_Hubs.ContainsKey(ft);
			if (ft == typeof(GameObject))
				return prefab ? MakePrefab(name, null, parts ?? Type.EmptyTypes, depth, chain) : MakeChild(owner, key, name).gameObject;
			if (typeof(Component).IsAssignableFrom(ft))
			{
				if (ft.IsAbstract || ft.ContainsGenericParameters) return null;
				if (prefab) return MakePrefab(name, ft, parts ?? Type.EmptyTypes, depth, chain);
				if (!m_Plain.Contains(key) && m_Hubs.TryGetValue(ft, out Component hub)) return hub;
				// A RectTransform field named after itself (rectTransform, RectTrans, ThisRect) is the owner's own.
				if (ft == typeof(RectTransform) && System.Text.RegularExpressions.Regex.IsMatch(name, "^(rectTrans(form)?|RectTrans?|ThisRect)$")) return owner.transform;
				if (typeof(Transform).IsAssignableFrom(ft)) return MakeChild(owner, key, name).transform;
				if (depth >= MaxDepth || chain.Contains(ft)) return null;
				if (m_Same.Contains(key)) return owner.GetComponent(ft) ?? owner.AddComponent(ft);
				GameObject go = MakeChild(owner, key, name);
				Component c = go.AddComponent(ft);
				if (IsHubType(ft) && !m_Hubs.ContainsKey(ft)) m_Hubs[ft] = c;
				if (IsProject(ft)) FillNew(c, depth, chain);
				return c;
			}
			if (IsProject(ft) && IsSerializableClass(ft) && depth < MaxDepth && !chain.Contains(ft))
			{
				// As Unity's serializer: the parameterless constructor when there is one, else no constructor.
				object v = ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(ft, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(ft);
				var inner = new HashSet<Type>(chain) { ft };
				Fill(v, owner, depth + 1, inner);
				return v;
			}
			return null;
		}

		void FillNew(Component c, int depth, HashSet<Type> chain)
		{
			var inner = new HashSet<Type>(chain) { c.GetType() };
			Fill(c, c.gameObject, depth + 1, inner);
		}

		GameObject MakeChild(GameObject owner, string key, string name)
		{
			Transform parent = owner.transform;
			if (m_Places.TryGetValue(key, out string place))
				foreach (string part in place.Split('/').Where(p => p.Length > 0)) parent = Child(parent.gameObject, part).transform;
			GameObject go = NewObject(name, parent);
			if (m_Inactive.Contains(key)) go.SetActive(false);
			return go;
		}

		object MakePrefab(string name, Type main, Type[] parts, int depth, HashSet<Type> chain)
		{
			GameObject go = Engine.MakePrefab(NewObject(name, null));
			Component result = null;
			// A part of the field's type (a cell view's own class) stands for the field's type.
			foreach (Type t in (main == null ? parts : new[] { parts.FirstOrDefault(main.IsAssignableFrom) ?? main }.Concat(parts)))
			{
				Component c = go.GetComponent(t) ?? go.AddComponent(t);
				if (result == null) result = c;
			}
			foreach (Component c in go.GetComponents<Component>())
				if (IsProject(c.GetType())) FillNew(c, depth, chain);
			return main == null ? (object)go : result;
		}

		// ---- what Unity serializes ----
		static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

		static FieldInfo[] SerializedFields(Type type)
		{
			if (s_Fields.TryGetValue(type, out FieldInfo[] list)) return list;
			var all = new List<FieldInfo>();
			for (Type t = type; t != null && IsProject(t); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsDefined(typeof(HideInInspector), false)) continue;
					if (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) all.Add(f);
				}
			return s_Fields[type] = all.ToArray();
		}

		static bool IsSerializableClass(Type t)
		{
			return t.IsClass && !t.IsAbstract && !t.IsGenericType && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t);
		}

		/// <summary>The project's own classes (src/), whose fields the scene fills.</summary>
		public static bool IsProject(Type t) { return t.Assembly == typeof(ComicServer).Assembly; }

		// A class reached through a static Instance of its own type: one object of the scene.
		static bool IsHubType(Type t)
		{
			for (Type b = t.BaseType; b != null; b = b.BaseType)
				if (b.IsGenericType && b.GetGenericTypeDefinition() == typeof(SingletonMonoBehaviour<>)) return true;
			const BindingFlags All = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			return t.GetFields(All).Any(f => f.FieldType == t) || t.GetProperties(All).Any(p => p.PropertyType == t);
		}
	}

	// ---- finding objects (commands and tests) ----
	/// <summary>Components of the type in the scene, active ones first, then inactive ones under the built roots.</summary>
	public static IEnumerable<Component> FindAll(Type type)
	{
		var seen = new HashSet<Component>();
		foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(type))
			if (o is Component c && seen.Add(c)) yield return c;
		foreach (GameObject root in Roots.ToArray())
		{
			if (root == null) continue;
			foreach (Component c in root.GetComponentsInChildren<Component>(true))
				if (type.IsInstanceOfType(c) && seen.Add(c)) yield return c;
		}
	}

	public static Component FindOne(Type type) { return FindAll(type).FirstOrDefault(); }

	/// <summary>A type of the project, the stand-ins or the plug-ins by its name.</summary>
	public static Type FindType(string name)
	{
		foreach (Assembly a in new[] { typeof(ComicServer).Assembly, typeof(GameObject).Assembly, typeof(DG.Tweening.DOTween).Assembly })
		{
			Type t = a.GetType(name, false) ?? a.GetTypes().FirstOrDefault(x => x.Name == name && !x.IsNested)
				?? a.GetTypes().FirstOrDefault(x => x.Name == name);
			if (t != null) return t;
		}
		return null;
	}
}
