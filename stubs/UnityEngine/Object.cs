// Stand-in for the Unity engine (UnityEngine): Object — names, Unity's null semantics (a destroyed object equals null),
// Destroy at the end of the frame, Instantiate of a whole hierarchy, FindObjectOfType(s).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int s_NextId;
		[NonSerialized] internal int m_InstanceID = --s_NextId;
		[NonSerialized] internal bool m_Destroyed;
		[NonSerialized] internal string m_Name = "";

		public string name
		{
			get { return this is Component c ? (c.m_GameObject != null ? c.m_GameObject.m_Name : "") : m_Name; }
			set { if (this is Component c) { if (c.m_GameObject != null) c.m_GameObject.m_Name = value; } else m_Name = value; }
		}

		public override int GetHashCode() { return m_InstanceID; }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && m_Destroyed; }
		public override string ToString() { return m_Destroyed ? "null" : name + " (" + GetType().FullName + ")"; }

		static bool IsNull(Object o) { return (object)o == null || o.m_Destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		// ---- Destroy ----
		public static void Destroy(Object obj, float t = 0f)
		{
			if (IsNull(obj)) return;
			if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
			Engine.s_PendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}

		internal virtual void DestroyNow() { m_Destroyed = true; }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.m_GameObject;
			if (go != null) go.transform.root.gameObject.m_DontDestroyOnLoad = true;
		}

		// ---- Find ----
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object FindObjectOfType(Type type) { return Find(type).FirstOrDefault(); }
		public static T[] FindObjectsOfType<T>() where T : Object { return Find(typeof(T)).Cast<T>().ToArray(); }
		public static Object[] FindObjectsOfType(Type type) { return Find(type).ToArray(); }

		static IEnumerable<Object> Find(Type type)
		{
			foreach (GameObject go in Engine.s_GameObjects.ToArray())
			{
				if (go.m_Destroyed || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) yield return go;
				foreach (Component c in go.m_Components.ToArray())
					if (type.IsInstanceOfType(c) && !c.m_Destroyed) yield return c;
			}
		}

		// ---- Instantiate ----
		public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original); }

		static Object Clone(Object original)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.m_GameObject;
			if (srcGo == null)
			{
				// An object that belongs to no GameObject is copied member by member here. The
				// copy shares the source's arrays, lists and other references and keeps its
				// non-serialized fields. Unity's Instantiate copies such an object through
				// serialization instead.
				Object copy = (Object)original.MemberwiseClone();
				copy.m_InstanceID = --s_NextId;
				copy.m_Name = original.m_Name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject root = CloneTree(srcGo, map);
			foreach (var pair in map.ToArray())
				if (pair.Key is Component sc) CopyFields(sc, (Component)pair.Value, map);
			root.m_Name = srcGo.m_Name + "(Clone)";
			Transform rt = root.transform;
			if (srcGo.transform.m_Parent != null) { rt.position = srcGo.transform.position; rt.rotation = srcGo.transform.rotation; }
			foreach (GameObject go in map.Values.OfType<GameObject>()) Engine.s_GameObjects.Add(go);
			foreach (Component c in map.Values.OfType<MonoBehaviour>()) Engine.s_Behaviours.Add((MonoBehaviour)c);
			if (root.activeInHierarchy) GameObject.Activate(root);
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
		{
			var go = new GameObject(src.m_Name, src.transform.GetType(), false);
			go.m_ActiveSelf = src.m_ActiveSelf;
			map[src] = go;
			map[src.transform] = go.transform;
			foreach (Component c in src.m_Components)
			{
				if (c is Transform) continue;
				var nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc.m_GameObject = go;
				go.m_Components.Add(nc);
				map[c] = nc;
			}
			foreach (Transform child in src.transform.m_Children)
			{
				GameObject ng = CloneTree(child.gameObject, map);
				ng.transform.m_Parent = go.transform;
				go.transform.m_Children.Add(ng.transform);
			}
			return go;
		}

		static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

		// Fields Unity would serialize: for the engine's own classes every field; for the project's classes the
		// public or [SerializeField] ones of a serializable type. [NonSerialized] fields keep the new object's value.
		static FieldInfo[] SerializedFields(Type type)
		{
			lock (s_Fields)
			{
				if (s_Fields.TryGetValue(type, out FieldInfo[] list)) return list;
				var all = new List<FieldInfo>();
				for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (NotSerialized(f) || f.IsInitOnly || f.IsLiteral) continue;
						if (IsEngineType(t) || (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializable(f.FieldType)) all.Add(f);
					}
				return s_Fields[type] = all.ToArray();
			}
		}

#pragma warning disable SYSLIB0050
		static bool NotSerialized(FieldInfo f) { return (f.Attributes & FieldAttributes.NotSerialized) != 0; }
		static bool SerializableType(Type t) { return (t.Attributes & TypeAttributes.Serializable) != 0; }
#pragma warning restore SYSLIB0050
		static bool IsEngineType(Type t) { return t.Namespace != null && (t.Namespace == "UnityEngine" || t.Namespace.StartsWith("UnityEngine.")); }

		static bool IsSerializable(Type t)
		{
			// An array of arrays or a List of Lists passes this check and gets copied. Unity's
			// serializer skips fields with such nested container types.
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
			if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && IsSerializable(t.GetGenericArguments()[0]);
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t) || t.IsPointer) return false;
			return SerializableType(t) || IsEngineType(t) && t.IsValueType;
		}

		static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in SerializedFields(src.GetType()))
				f.SetValue(dst, MapValue(f.GetValue(src), map, 0));
		}

		static object MapValue(object v, Dictionary<object, object> map, int depth)
		{
			// Values nested deeper than level 7 keep the original's reference, so the clone shares
			// them with the source. Unity's serializer stops at a nesting depth of ten instead.
			if (v == null || depth > 7 || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
			if (v is Object) return map.TryGetValue(v, out object m) ? m : v;
			Type t = v.GetType();
			// The copy is built only by the event's constructor, so listeners set up in the
			// Inspector are dropped as well. Unity's Instantiate keeps those persistent listeners.
			if (v is Events.UnityEventBase) return Activator.CreateInstance(t, true); // runtime listeners are not cloned
			if (v is Array a)
			{
				Array na = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(MapValue(a.GetValue(i), map, depth + 1), i);
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var nl = (System.Collections.IList)Activator.CreateInstance(t);
				foreach (object e in (System.Collections.IList)v) nl.Add(MapValue(e, map, depth + 1));
				return nl;
			}
			if (t.IsValueType || !SerializableType(t) || t.IsGenericType || typeof(Delegate).IsAssignableFrom(t) || t.Assembly == typeof(int).Assembly) return v;
			object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				if (!NotSerialized(f) && !f.IsInitOnly) f.SetValue(copy, MapValue(f.GetValue(v), map, depth + 1));
			return copy;
		}
	}
}
