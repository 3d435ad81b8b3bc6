// Engine stand-in: GameObject, a named node holding a transform and components, with activation and messages.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		[NonSerialized] internal readonly List<Component> components = new List<Component>();
		[NonSerialized] internal Transform transformComponent;
		[NonSerialized] internal Scene ownerScene;
		bool active = true;

		public int layer;
		/// <summary>
		/// This is a plain field, so any string can be assigned; Unity's tag setter rejects a tag
		/// that is not defined in the project.
		/// </summary>
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, new Type[0]) { }
		public GameObject(string name, params Type[] types) : this(name, false, types) { }
		internal GameObject(string name, bool asClone, Type[] types)
		{
			this.name = name;
			ownerScene = SceneManager.SceneForNewObjects();
			bool rect = types.Any(t => t == typeof(RectTransform) || typeof(RectTransform).IsAssignableFrom(t));
			transformComponent = rect ? new RectTransform() : new Transform();
			transformComponent.Attach(this);
			components.Add(transformComponent);
			EngineLoop.Register(this);
			if (!asClone)
				foreach (var t in types)
					if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
		}

		public Transform transform { get { return transformComponent; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		/// <summary>
		/// Compares the strings only; Unity also logs an error when the tag is not defined.
		/// </summary>
		public bool CompareTag(string t) { return tag == t; }

		internal void SetActiveSilently(bool value) { active = value; }

		public void SetActive(bool value)
		{
			if (active == value) return;
			var before = EngineLoop.ActiveSnapshot(this);
			active = value;
			EngineLoop.ActivationChanged(this, before);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (t != null && GetComponent(t) == null && !t.IsAbstract) AddComponent(t);
			if (typeof(RectTransform).IsAssignableFrom(type))
			{
				if (!(transformComponent is RectTransform)) transformComponent.ReplaceWith(new RectTransform());
				return transformComponent;
			}
			if (typeof(Transform).IsAssignableFrom(type)) return transformComponent;
			var c = (Component)Activator.CreateInstance(type, true);
			Cloner.InitSerializedFields(c);
			c.name = name;
			c.Attach(this);
			components.Add(c);
			EngineLoop.ComponentAdded(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type) { foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c; return null; }
		public T[] GetComponents<T>() { return components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray(); }
		public Component[] GetComponents(Type type) { return components.Where(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray(); }
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			var list = new List<Component>();
			CollectChildren(this, type, includeInactive, list);
			return list.ToArray();
		}
		static void CollectChildren(GameObject go, Type type, bool includeInactive, List<Component> list)
		{
			if (!includeInactive && !go.activeInHierarchy) return;
			list.AddRange(go.GetComponents(type));
			foreach (Transform child in go.transform) CollectChildren(child.gameObject, type, includeInactive, list);
		}
		public T GetComponentInParent<T>() { return GetComponentsInParent<T>(false).FirstOrDefault(); }
		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			for (var t = transform; t != null; t = t.parent)
				if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.GetComponents<T>());
			return list.ToArray();
		}

		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			// Messages also reach components of an inactive object here; Unity sends no messages
			// to inactive objects.
			bool received = false;
			foreach (var c in components.ToArray())
				if (c is MonoBehaviour && !c.destroyed) received |= Messages.Invoke(c, methodName, value, true);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		/// <summary>
		/// Matches the whole name only; Unity also accepts a slash-separated path, such as a
		/// parent's name followed by a child's.
		/// </summary>
		public static GameObject Find(string name) { return EngineLoop.AllGameObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy); }
		public static Object[] FindSceneObjectsOfType(Type type) { return FindObjectsOfType(type); }
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
