// Stand-in for the Unity engine (namespace UnityEngine): only the members that src/ calls, written from
// its callers, plus Engine, the host's part (the frame pump and the app's life cycle). There is no
// renderer, audio, scene loading or native side: objects live in one list, a texture reads blank.
using System;
using System.Buffers.Binary;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	public class Object
	{
		internal static List<Object> live = new List<Object>();
		internal bool destroyed;
		string objectName;

		public Object() { live.Add(this); }

		public virtual string name { get { return objectName; } set { objectName = value; } }

		// As in Unity, a destroyed object equals null and tests false.
		public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			if (ReferenceEquals(b, null)) return !a;
			if (ReferenceEquals(a, null)) return !b;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return base.Equals(o); }
		public override int GetHashCode() { return base.GetHashCode(); }

		/// <summary>
		/// Destroys at once, whereas Unity destroys an object after the current Update loop. Here
		/// the object leaves live and tests false immediately, and a GameObject's components go
		/// with it.
		/// </summary>
		public static void Destroy(Object o)
		{
			if (!o) return;
			o.destroyed = true;
			live.Remove(o);
			var go = o as GameObject;
			if (go != null) foreach (var c in go.components) Destroy(c);
		}

		// Levels are never unloaded here, so every object is kept already.
		public static void DontDestroyOnLoad(Object o) { }

		public static Object FindObjectOfType(Type type)
		{
			foreach (var o in live) if (type.IsInstanceOfType(o)) return o;
			return null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var found = new List<T>();
			foreach (var o in live) if (o is T) found.Add((T)o);
			return found.ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
		}

		public Transform transform { get; private set; }

		/// <summary>Awake runs at once.</summary>
		public Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			Engine.Call(c, "Awake");
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public T GetComponent<T>() where T : class
		{
			foreach (var c in components) if (c && c is T) return c as T;
			return null;
		}

		public T[] GetComponents<T>() where T : class
		{
			var found = new List<T>();
			foreach (var c in components) if (c && c is T) found.Add(c as T);
			return found.ToArray();
		}

		/// <summary>Calls the method of that name on each component, whatever its visibility: with the
		/// value, or without it when the method takes none. No such method: nothing happens.</summary>
		public void SendMessage(string methodName, object value = null)
		{
			// Unity, by default, logs an error when no component has the method; this stub logs
			// nothing.
			foreach (var c in components.ToArray()) if (c) Engine.Call(c, methodName, value);
		}

		public static GameObject Find(string name)
		{
			foreach (var o in live)
			{
				var go = o as GameObject;
				if (go != null && go.name == name) return go;
			}
			return null;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }
	}

	public class Transform : Component
	{
		public Transform parent;
		/// <summary>Degrees about each axis, as Rotate turned them.</summary>
		public Vector3 eulerAngles;

		public void Rotate(Vector3 axis, float angle) { eulerAngles = eulerAngles + axis * angle; }
	}

	public class MonoBehaviour : Component
	{
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.Start(this, routine, null); }

		public Coroutine StartCoroutine(string methodName)
		{
			return Engine.Start(this, Engine.Call(this, methodName) as IEnumerator, methodName);
		}

		public void StopCoroutine(string methodName)
		{
			foreach (var c in Engine.coroutines) if (c.owner == this && c.method == methodName) c.done = true;
		}
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal string method;
		internal IEnumerator routine;
		internal bool done;
		internal int frame;
		internal float resumeAt;

		internal bool Waiting(bool endOfFrame)
		{
			var current = routine.Current;
			if (current is WaitForEndOfFrame) return !endOfFrame;
			if (endOfFrame || frame == Time.frameCount) return true;
			if (current is WaitForSeconds) return Time.time < resumeAt;
			var inner = current as Coroutine;
			return inner != null && !inner.done;
		}

		internal void Step()
		{
			frame = Time.frameCount;
			try { done = !routine.MoveNext(); }
			catch (Exception e) { done = true; Debug.LogException(e); }
			var wait = routine.Current as WaitForSeconds;
			if (!done && wait != null) resumeAt = Time.time + wait.seconds;
		}
	}

	/// <summary>The host's part of the engine.</summary>
	public static class Engine
	{
		internal static List<Coroutine> coroutines = new List<Coroutine>();

		/// <summary>One frame: Time moves on by deltaTime; Start runs on what has not started, then Update;
		/// coroutines resume, those waiting for the end of the frame last. A coroutine ends with its
		/// object.</summary>
		public static void Step(float deltaTime)
		{
			Time.frameCount++;
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			var behaviours = Object.FindObjectsOfType<MonoBehaviour>();
			foreach (var b in behaviours) if (b && !b.started) { b.started = true; Call(b, "Start"); }
			foreach (var b in behaviours) if (b) Call(b, "Update");
			Resume(false);
			Resume(true);
		}

		/// <summary>The app goes to the background (true) or comes back (false).</summary>
		public static void Pause(bool paused) { SendToAll("OnApplicationPause", paused); }

		public static void Quit() { SendToAll("OnApplicationQuit"); }

		static void SendToAll(string method, object value = null)
		{
			foreach (var go in Object.FindObjectsOfType<GameObject>()) go.SendMessage(method, value);
		}

		static void Resume(bool endOfFrame)
		{
			foreach (var c in coroutines.ToArray())
				if (!c.done && c.owner && !c.Waiting(endOfFrame)) c.Step();
			coroutines.RemoveAll(c => c.done || !c.owner);
		}

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string method)
		{
			var c = new Coroutine { owner = owner, routine = routine, method = method, done = routine == null };
			if (c.done) return c;
			c.Step();
			if (!c.done) coroutines.Add(c);
			return c;
		}

		// As Unity does, an exception in the called method is logged and the game goes on.
		internal static object Call(object target, string method, object value = null)
		{
			MethodInfo none = null, one = null;
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (var t = target.GetType(); t != null; t = t.BaseType)
				foreach (var m in t.GetMethods(flags))
				{
					if (m.Name != method) continue;
					var ps = m.GetParameters();
					if (ps.Length == 0 && none == null) none = m;
					else if (ps.Length == 1 && one == null && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) one = m;
				}
			var chosen = one ?? none;
			if (chosen == null) return null;
			try { return chosen.Invoke(target, chosen == one ? new[] { value } : null); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
		}
	}

	public enum SystemLanguage { English, Chinese }

	public static class Application
	{
		/// <summary>Set by the host: each run and test its own folder.</summary>
		public static string persistentDataPath;
		public static SystemLanguage systemLanguage;
		public static int loadedLevel;
		/// <summary>How many times LoadLevel ran.</summary>
		public static int levelLoads;
		public static string openedURL;
		public static bool quitCalled;

		/// <summary>
		/// Gives a StreamingAssets folder next to the running program, whereas Unity gives a
		/// per-platform location inside the built player.
		/// </summary>
		public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

		/// <summary>
		/// Opens nothing, unlike Unity; the URL is only kept in openedURL.
		/// </summary>
		public static void OpenURL(string url) { openedURL = url; }
		/// <summary>
		/// Ends nothing, unlike Unity; it only sets quitCalled.
		/// </summary>
		public static void Quit() { quitCalled = true; }

		/// <summary>
		/// Loads no scene and destroys nothing, unlike Unity; only the index and a count are kept.
		/// </summary>
		public static void LoadLevel(int index)
		{
			loadedLevel = index;
			levelLoads++;
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogError(object message) { Console.Error.WriteLine(message); }
		public static void LogException(Exception e) { Console.Error.WriteLine(e); }
	}

	public static class Time
	{
		public static float time;
		public static float deltaTime;
		public static int frameCount;
	}

	public static class Mathf
	{
		public static float Clamp01(float value) { return Math.Clamp(value, 0f, 1f); }

		public static bool Approximately(float a, float b)
		{
			return Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8);
		}
	}

	public static class Random
	{
		static System.Random random;
		/// <summary>min included, max left out.</summary>
		public static int Range(int min, int max) { return (random ?? (random = new System.Random())).Next(min, max); }
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 up { get { return new Vector3(0, 1, 0); } }
		public static Vector3 operator *(Vector3 v, float f) { return new Vector3(v.x * f, v.y * f, v.z * f); }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
	}

	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed at 480 by 800 here, whereas Unity reports the real screen size.
		/// </summary>
		public static int width { get { return 480; } }
		public static int height { get { return 800; } }
	}

	public enum TextureFormat { RGB24 }

	/// <summary>Plain: with no renderer the screen reads blank (black).</summary>
	public class Texture2D : Object
	{
		int width, height;

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
		}

		/// <summary>
		/// Copies no pixels, unlike Unity, which reads them from the active render target. Apply
		/// likewise does nothing.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void Apply() { }

		public byte[] EncodeToPNG()
		{
			var pixels = new MemoryStream();
			using (var z = new ZLibStream(pixels, CompressionLevel.Optimal, true))
				for (int y = 0; y < height; y++) z.Write(new byte[1 + width * 3], 0, 1 + width * 3);
			var header = new byte[13];
			BinaryPrimitives.WriteInt32BigEndian(header, width);
			BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
			header[8] = 8;
			header[9] = 2;
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			WriteChunk(png, "IHDR", header);
			WriteChunk(png, "IDAT", pixels.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void WriteChunk(Stream png, string type, byte[] data)
		{
			var body = new byte[4 + data.Length];
			Encoding.ASCII.GetBytes(type, 0, 4, body, 0);
			data.CopyTo(body, 4);
			var number = new byte[4];
			BinaryPrimitives.WriteInt32BigEndian(number, data.Length);
			png.Write(number, 0, 4);
			png.Write(body, 0, body.Length);
			uint crc = 0xFFFFFFFF;
			foreach (var b in body)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (0u - (crc & 1)));
			}
			BinaryPrimitives.WriteUInt32BigEndian(number, ~crc);
			png.Write(number, 0, 4);
		}
	}

	public class AudioClip : Object { }

	/// <summary>Plain: nothing is heard; what was played is kept in played.</summary>
	public class AudioSource : Component
	{
		public List<AudioClip> played = new List<AudioClip>();
		public void PlayOneShot(AudioClip clip) { played.Add(clip); }
	}

	public class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { }
	}
}
