// Stand-in for the Unity engine (UnityEngine), which cannot run here: the object model, lifecycle
// messages, Instantiate with reference remapping, frames and coroutines (Host), Resources with views
// built from scripts (Views), and an in-memory PlayerPrefs. Only what the game's code calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute {}

	public class Object
	{
		string _name;
		internal bool destroyed;
		public virtual string name { get { return _name; } set { _name = value; } }

		static bool IsNull(Object o) { return (object)o == null || o.destroyed; }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object a, Object b) { return IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		/// <summary>
		/// Plain reference equality, so a destroyed object is not Equal to null here. Unity's
		/// Equals treats it as null, as its == does.
		/// </summary>
		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

		// Copies the hierarchy: new behaviours (field initializers run) with their serialized fields copied,
		// references into the copied hierarchy pointed at the copies. The copy is live.
		public static T Instantiate<T>(T original, Transform parent = null) where T : Object
		{
			// Only a GameObject original works here. A component passed in leaves src null, and
			// the clone throws. Unity clones that component's GameObject and returns the copied
			// component.
			GameObject src = original as GameObject;
			var map = new Dictionary<Object, Object>();
			GameObject copy = Clone(src, map);
			foreach (var kv in map)
				if (kv.Key is Component && !(kv.Key is Transform))
					Serialized.Copy(kv.Key, kv.Value, map);
			copy.transform.SetParentSilently(parent);
			// Only OnEnable is sent to the copy. Unity calls Awake before OnEnable. This stub
			// never sends Awake or Start to any behaviour.
			if (copy.activeInHierarchy) copy.Broadcast("OnEnable");
			return (T)map[original];
		}

		static GameObject Clone(GameObject src, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name) { layer = src.layer, live = true };
			go.active = src.active;
			Transform t = go.transform, s = src.transform;
			t.localPosition = s.localPosition; t.localRotation = s.localRotation; t.localScale = s.localScale;
			map[src] = go; map[s] = t;
			foreach (Component c in src.components)
				if (!(c is Transform)) map[c] = go.Attach((Component)Activator.CreateInstance(c.GetType(), true));
			foreach (Transform child in s.children)
				Clone(child.gameObject, map).transform.SetParentSilently(t);
			return go;
		}

		/// <summary>
		/// Destruction here is immediate, sends no OnDestroy and only acts on a GameObject; a
		/// component passed in is left as it is. Unity removes the component, delays destruction to
		/// the end of the frame and calls OnDestroy.
		/// </summary>
		public static void Destroy(Object obj)
		{
			var go = obj as GameObject;
			if (!go) return;
			if (go.activeInHierarchy) go.Broadcast("OnDisable");
			go.transform.SetParentSilently(null);
			go.MarkDestroyed();
		}
	}

	public sealed class GameObject : Object
	{
		internal static List<GameObject> all = new List<GameObject>();
		internal List<Component> components = new List<Component>();
		internal bool live = !Resources.loading;  // views built by Resources.Load stay inert until instantiated
		internal bool active = true;
		public int layer;
		public Transform transform { get; private set; }

		public GameObject(string name = "GameObject")
		{
			this.name = name;
			transform = (Transform)Attach(new Transform());
			all.Add(this);
		}

		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		public void SetActive(bool value)
		{
			if (active == value) return;
			bool was = activeInHierarchy;
			active = value;
			if (was != activeInHierarchy) Broadcast(value ? "OnEnable" : "OnDisable");
		}

		internal Component Attach(Component c)
		{
			c.gameObject = this;
			components.Add(c);
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			var c = Attach((Component)Activator.CreateInstance(type, true));
			if (c is Behaviour && activeInHierarchy) ((Behaviour)c).Send("OnEnable");
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components) if (c is T) return (T)(object)c;
			return default(T);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			Collect(list, includeInactive);
			return list.ToArray();
		}

		void Collect<T>(List<T> list, bool includeInactive)
		{
			if (!active && !includeInactive) return;
			foreach (Component c in components) if (c is T) list.Add((T)(object)c);
			foreach (Transform child in transform.children) child.gameObject.Collect(list, includeInactive);
		}

		// Sends a lifecycle message to the enabled behaviours of this object and its active children.
		internal void Broadcast(string message)
		{
			foreach (Component c in components.ToArray())
				if (c is Behaviour && ((Behaviour)c).enabled) ((Behaviour)c).Send(message);
			foreach (Transform child in transform.children.ToArray())
				if (child.gameObject.active) child.gameObject.Broadcast(message);
		}

		internal void MarkDestroyed()
		{
			destroyed = true;
			all.Remove(this);
			foreach (Component c in components) c.destroyed = true;
			foreach (Transform child in transform.children) child.gameObject.MarkDestroyed();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }
	}

	public class Behaviour : Component
	{
		static Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();
		[SerializeField]
		bool _enabled = true;

		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				if (gameObject.activeInHierarchy) Send(value ? "OnEnable" : "OnDisable");
			}
		}

		// Calls a message method (OnEnable, OnDisable, Update) by name, as Unity does; only on live objects.
		internal void Send(string message)
		{
			if (!gameObject.live) return;
			string key = GetType().FullName + "." + message;
			MethodInfo m;
			if (!_methods.TryGetValue(key, out m))
			{
				for (Type t = GetType(); m == null && t != typeof(Behaviour); t = t.BaseType)
					m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				_methods[key] = m;
			}
			if (m != null) m.Invoke(this, null);
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var co = new Coroutine { owner = this, routine = routine };
			Host.coroutines.Add(co);
			Host.Step(co);
			return co;
		}
	}

	public sealed class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal float resumeAt;
	}

	public class WaitForSeconds
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class Transform : Component
	{
		internal List<Transform> children = new List<Transform>();
		Transform _parent;
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		/// <summary>
		/// Parent rotation and scale are ignored, so this is just the sum of local positions up the
		/// chain. Unity applies them.
		/// </summary>
		public Vector3 position { get { return _parent == null ? localPosition : _parent.position + localPosition; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public Transform FindChild(string childName) { return children.Find(c => c.name == childName); }
		public Transform Find(string path) { return path.Split('/').Aggregate(this, (t, part) => t == null ? null : t.FindChild(part)); }

		public Transform parent
		{
			get { return _parent; }
			// Setting the parent keeps localPosition unchanged. Unity's parent setter keeps the
			// world position and changes the local values instead.
			set
			{
				bool was = gameObject.activeInHierarchy;
				SetParentSilently(value);
				if (was != gameObject.activeInHierarchy) gameObject.Broadcast(was ? "OnDisable" : "OnEnable");
			}
		}

		internal void SetParentSilently(Transform value)
		{
			if (_parent != null) _parent.children.Remove(this);
			_parent = value;
			if (value != null) value.children.Add(this);
		}
	}

	// Serialized fields as Unity sees them: public or [SerializeField] instance fields, delegates left out.
	static class Serialized
	{
		internal static IEnumerable<FieldInfo> Fields(Type type)
		{
			for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !typeof(Delegate).IsAssignableFrom(f.FieldType))
						yield return f;
		}

		internal static bool IsOwnClass(Type t)
		{
			return t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly == typeof(Object).Assembly;
		}

		internal static void Copy(object src, object dst, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in Fields(src.GetType()))
			{
				object v = f.GetValue(src);
				Type t = f.FieldType;
				if (v is Object)
				{
					Object mapped;
					f.SetValue(dst, map.TryGetValue((Object)v, out mapped) ? mapped : v);
				}
				else if (v != null && IsOwnClass(v.GetType()))
				{
					object inner = Activator.CreateInstance(v.GetType(), true);
					Copy(v, inner, map);
					f.SetValue(dst, inner);
				}
				else if (t.IsValueType || t == typeof(string))
					f.SetValue(dst, v);
			}
		}
	}

	// Builds a view (prefab) from its script, every slot filled; a slot named in Resources/views.txt gets a view of its own.
	static class Views
	{
		static Dictionary<string, string> _lines;
		static HashSet<string> _building = new HashSet<string>();
		static Dictionary<string, Type> _scripts;

		internal static Type FindScript(string name)
		{
			if (_scripts == null)
			{
				_scripts = new Dictionary<string, Type>();
				foreach (Type t in typeof(Object).Assembly.GetTypes())
					if (typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract) _scripts[t.Name] = t;
			}
			Type type;
			return _scripts.TryGetValue(name, out type) ? type : null;
		}

		// "Owner.slot = Script" lines of Resources/views.txt: that slot gets a child view of its own.
		static Dictionary<string, string> Lines
		{
			get
			{
				if (_lines == null)
				{
					_lines = new Dictionary<string, string>();
					var asset = Resources.Load("views") as TextAsset;
					foreach (string line in asset == null ? new string[0] : asset.text.Split('\n'))
						if (line.Contains("=")) _lines[line.Split('=')[0].Trim()] = line.Split('=')[1].Trim();
				}
				return _lines;
			}
		}

		internal static Component Build(Type script, Transform parent, string name)
		{
			var go = new GameObject(name);
			go.transform.SetParentSilently(parent);
			Component c = go.AddComponent(script);
			Fill(c, go, new Dictionary<string, Object>());
			return c;
		}

		static void Fill(object owner, GameObject host, Dictionary<string, Object> made)
		{
			foreach (FieldInfo f in Serialized.Fields(owner.GetType()))
			{
				Type t = f.FieldType;
				string key = f.Name + ":" + t.FullName, script;
				Object existing;
				string line = f.DeclaringType.Name + "." + f.Name;
				if (Lines.TryGetValue(line, out script))
				{
					if (!_building.Add(line)) continue;  // no view contains itself
					Component view = Build(FindScript(script), host.transform, f.Name);
					_building.Remove(line);
					if (t == typeof(GameObject)) view.gameObject.SetActive(false);  // a row template
					f.SetValue(owner, t == typeof(GameObject) ? (object)view.gameObject : view);
				}
				else if (t == typeof(GameObject))
					f.SetValue(owner, Child(host, f.Name).gameObject);
				else if (typeof(Texture).IsAssignableFrom(t))
					f.SetValue(owner, new Texture { name = f.Name });
				else if (Serialized.IsOwnClass(t))
				{
					object inner = Activator.CreateInstance(t, true);
					Fill(inner, host, made);
					f.SetValue(owner, inner);
				}
				else if (!typeof(Component).IsAssignableFrom(t))
					continue;
				else if (made.TryGetValue(key, out existing))
					f.SetValue(owner, existing);  // two scripts reaching one object
				else if (t != typeof(Transform) && Enclosing(host, t) != null)
					f.SetValue(owner, Enclosing(host.transform.parent == null ? null : host.transform.parent.gameObject, t));
				else
				{
					Transform child = Child(host, f.Name);
					Component c = t == typeof(Transform) ? child : child.gameObject.AddComponent(t);
					made[key] = c;
					if (c != child) Fill(c, child.gameObject, made);
					f.SetValue(owner, c);
				}
			}
		}

		static Transform Child(GameObject host, string name)
		{
			var go = new GameObject(name);
			go.transform.SetParentSilently(host.transform);
			return go.transform;
		}

		static Component Enclosing(GameObject from, Type type)
		{
			for (GameObject g = from; g != null; g = g.transform.parent == null ? null : g.transform.parent.gameObject)
				foreach (Component c in g.components)
					if (type.IsInstanceOfType(c)) return c;
			return null;
		}
	}

	public static class Resources
	{
		internal static bool loading;
		static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		// A file Resources/<path>.* is a TextAsset; else a view of the script named like the last
		// segment; else a blank placeholder for missing art.
		public static Object Load(string path, Type type)
		{
			string file = Path.GetFileName(path), dir = Path.GetDirectoryName(Path.Combine(Root, path));
			string found = Directory.Exists(dir) ? Directory.GetFiles(dir, file + ".*").FirstOrDefault() : null;
			if (found != null) return new TextAsset { name = file, text = File.ReadAllText(found) };
			// Where Unity's Resources.Load returns null for a path with no asset, this gives a
			// blank Texture or an empty GameObject.
			if (typeof(Texture).IsAssignableFrom(type)) return new Texture { name = file };
			loading = true;
			try
			{
				Type script = Views.FindScript(file);
				return script != null ? Views.Build(script, null, file).gameObject : new GameObject(file);
			}
			finally { loading = false; }
		}
	}

	// Stand-in-only calls for the host part, which does the engine's work.
	public static class Host
	{
		internal static List<Coroutine> coroutines = new List<Coroutine>();

		// One frame: advances game time, calls Update on live active behaviours, resumes due coroutines.
		public static void Frame(float seconds)
		{
			Time.time += seconds;
			foreach (GameObject go in GameObject.all.ToArray())
				if (go.live && !go.destroyed && go.activeInHierarchy)
					foreach (Component c in go.components.ToArray())
						if (c is Behaviour && ((Behaviour)c).enabled && !c.destroyed) ((Behaviour)c).Send("Update");
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (!co.owner || !co.owner.gameObject.activeInHierarchy) coroutines.Remove(co);
				else if (co.resumeAt <= Time.time) Step(co);
			}
		}

		internal static void Step(Coroutine co)
		{
			// Only WaitForSeconds delays resumption. Any other yielded value, a nested IEnumerator
			// or Coroutine included, resumes at the next due check, which Unity does not do for a
			// yielded coroutine: it waits for that coroutine to finish. A coroutine started during
			// Update that yields null is stepped again in that same Frame, whereas Unity waits a
			// frame.
			if (!co.routine.MoveNext()) { coroutines.Remove(co); return; }
			var wait = co.routine.Current as WaitForSeconds;
			co.resumeAt = Time.time + (wait != null ? wait.seconds : 0f);
		}

		// A fresh scene: every live object destroyed, game time and PlayerPrefs cleared.
		public static void Reset()
		{
			foreach (GameObject go in GameObject.all.ToArray())
				if (go.transform.parent == null) Object.Destroy(go);
			coroutines.Clear();
			Time.time = 0f;
			PlayerPrefs.DeleteAll();
		}
	}

	public static class Time
	{
		/// <summary>
		/// Unity's Time.time is read-only; here it is a plain field, advanced by Host.Frame and
		/// zeroed by Host.Reset.
		/// </summary>
		public static float time;
	}

	/// <summary>
	/// Ints only, kept in memory for the process. Unity's PlayerPrefs also holds floats and strings
	/// and saves to disk.
	/// </summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, int> _ints = new Dictionary<string, int>();
		public static bool HasKey(string key) { return _ints.ContainsKey(key); }
		public static int GetInt(string key, int defaultValue = 0) { int v; return _ints.TryGetValue(key, out v) ? v : defaultValue; }
		public static void SetInt(string key, int value) { _ints[key] = value; }
		public static void DeleteAll() { _ints.Clear(); }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
	}

	public static class Mathf
	{
		public static int Min(int a, int b) { return Math.Min(a, b); }
		public static int Max(int a, int b) { return Math.Max(a, b); }
	}

	public static class LayerMask
	{
		static readonly string[] _names = { "NGUI" };
		/// <summary>
		/// "NGUI" maps to layer 0 here, which in Unity is the Default layer. Any other name gives
		/// -1, as in Unity.
		/// </summary>
		public static int NameToLayer(string layerName) { return Array.IndexOf(_names, layerName); }
	}

	public class Texture : Object {}
	public class TextAsset : Object { public string text; }
	/// <summary>
	/// Always returns a new shader with the name asked for. Unity returns null when no shader of
	/// that name exists.
	/// </summary>
	public class Shader : Object { public static Shader Find(string shaderName) { return new Shader { name = shaderName }; } }
	public class Material : Object { public Shader shader; public Material(Shader shader) { this.shader = shader; } }
	public class Renderer : Component { public Material material { get; set; } }
	public class SpriteRenderer : Renderer {}

	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
		public static Vector3 operator *(Vector3 v, float f) { return new Vector3(v.x * f, v.y * f, v.z * f); }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
	}

	public struct Quaternion
	{
		public Vector3 eulerAngles;
		public static Quaternion identity { get { return new Quaternion(); } }
		public static Quaternion Euler(Vector3 euler) { return new Quaternion { eulerAngles = euler }; }
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color black { get { return new Color(0f, 0f, 0f); } }
		public static Color white { get { return new Color(1f, 1f, 1f); } }
		/// <summary>
		/// Exact comparison of the four channels. Unity's Color equality tolerates tiny
		/// differences.
		/// </summary>
		public static bool operator ==(Color x, Color y) { return x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a; }
		public static bool operator !=(Color x, Color y) { return !(x == y); }
		public override bool Equals(object o) { return o is Color && this == (Color)o; }
		public override int GetHashCode() { return (r, g, b, a).GetHashCode(); }
	}
}
