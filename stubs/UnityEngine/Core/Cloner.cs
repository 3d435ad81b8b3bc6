// Engine stand-in: Instantiate. Copies a hierarchy the way Unity's serializer does: serialized fields only, references inside the copy pointing at the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Assembly engine = typeof(Object).Assembly;

		public static Object Clone(Object original, Transform parent, bool worldStays)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null) return CopyAsset(original);

			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var root = CreateStructure(source, map);
			foreach (var pair in new List<KeyValuePair<object, object>>(map))
				if (pair.Key is Component from) CopyFields(from, pair.Value, from.GetType(), map);
			root.name = source.name + "(Clone)";
			var t = root.transform;
			if (parent != null)
			{
				if (worldStays) { t.localPosition = source.transform.position; t.localRotation = source.transform.rotation; t.localScale = source.transform.lossyScale; }
				t.SetParent(parent, worldStays);
			}
			WakeTree(root, source);
			return (Object)map[original];
		}

		static GameObject CreateStructure(GameObject source, Dictionary<object, object> map)
		{
			var types = source.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0];
			var go = new GameObject(source.name, true, types);
			go.SetActiveSilently(false);
			go.layer = source.layer; go.tag = source.tag;
			map[source] = go;
			map[source.transform] = go.transform;
			foreach (var c in source.components)
			{
				if (c is Transform || c.destroyed) continue;
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.name = source.name;
				copy.Attach(go);
				go.components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in source.transform)
			{
				var childCopy = CreateStructure(child.gameObject, map);
				childCopy.transform.parentTransform = go.transform;
				go.transform.children.Add(childCopy.transform);
			}
			return go;
		}

		static void WakeTree(GameObject root, GameObject source)
		{
			RegisterComponents(root);
			RestoreActive(root, source, false);
			var before = EngineLoop.ActiveSnapshot(root);
			root.SetActiveSilently(source.activeSelf);
			EngineLoop.ActivationChanged(root, before);
		}
		static void RegisterComponents(GameObject go)
		{
			foreach (var c in go.components) if (!(c is Transform)) EngineLoop.RegisterSilently(c);
			foreach (Transform child in go.transform) RegisterComponents(child.gameObject);
		}
		static void RestoreActive(GameObject copy, GameObject source, bool self)
		{
			if (self) copy.SetActiveSilently(source.activeSelf);
			for (int i = 0; i < source.transform.childCount; i++)
				RestoreActive(copy.transform.GetChild(i).gameObject, source.transform.GetChild(i).gameObject, true);
		}

		static Object CopyAsset(Object original)
		{
			var copy = original.ShallowCopy();
			for (var t = original.GetType(); t != null && t != typeof(Object); t = t.BaseType)
				foreach (var f in t.GetFields(Fields))
				{
					var v = f.GetValue(original);
					// Only arrays, lists and dictionaries get new containers here, and those hold
					// the same elements; other reference fields stay shared. Unity's Instantiate
					// rebuilds an asset copy from its serialized data, so nested serializable
					// objects are not shared there.
					if (v is Array a) f.SetValue(copy, a.Clone());
					else if (v is IList || v is IDictionary) f.SetValue(copy, Activator.CreateInstance(v.GetType(), v));
				}
			copy.name = original.name + "(Clone)";
			return copy;
		}

		static void CopyFields(object from, object to, Type type, Dictionary<object, object> map)
		{
			for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(Fields))
				{
					if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsLiteral || f.IsInitOnly && t.Assembly != engine) continue;
					bool engineField = t.Assembly == engine;
					if (!engineField && !((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType))) continue;
					f.SetValue(to, CopyValue(f.GetValue(from), engineField, map));
				}
		}

		// What the engine's serializer does to a new script: serialized fields left null get an empty array or list or a new serializable object.
		internal static void InitSerializedFields(object target)
		{
			for (var t = target.GetType(); t != null && t.Assembly != engine; t = t.BaseType)
				foreach (var f in t.GetFields(Fields))
				{
					var ft = f.FieldType;
					if (f.IsInitOnly || f.GetValue(target) != null || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !Serializable(ft) || typeof(Object).IsAssignableFrom(ft) || ft == typeof(string)) continue;
					if (ft.IsArray) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
					else if (!ft.IsValueType && !ft.IsAbstract && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null) f.SetValue(target, Activator.CreateInstance(ft, true));
				}
		}

		static bool Serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			if (t.Assembly == engine) return t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
			return !t.IsAbstract && !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false) && t.Namespace?.StartsWith("System") != true;
		}

		static object CopyValue(object v, bool engineField, Dictionary<object, object> map)
		{
			// A null stays null in the copy; Unity's serializer turns a null serialized array,
			// list or serializable-class field into an empty or new value.
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
			var type = v.GetType();
			if (type.IsPrimitive || type.IsEnum || v is string || type.IsValueType || v is Delegate) return v;
			if (map.TryGetValue(v, out var done)) return done;
			if (v is Array a)
			{
				var copy = Array.CreateInstance(type.GetElementType(), a.Length);
				map[v] = copy;
				for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), engineField, map), i);
				return copy;
			}
			if (v is IList list && type.IsGenericType)
			{
				var copy = (IList)Activator.CreateInstance(type);
				map[v] = copy;
				foreach (var item in list) copy.Add(CopyValue(item, engineField, map));
				return copy;
			}
			if (!engineField && !Serializable(type)) return null;
			if (engineField && type.Assembly != engine && !type.IsDefined(typeof(SerializableAttribute), false)) return v;
			// The copy takes the value's runtime type; Unity's serializer, without
			// SerializeReference, rebuilds it as the field's declared type.
			var obj = Activator.CreateInstance(type, true);
			map[v] = obj;
			CopyFields(v, obj, type, map);
			return obj;
		}
	}
}
