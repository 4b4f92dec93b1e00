// Stand-in for Unity's serialization (not a Unity type): which fields Unity keeps, how Instantiate copies them, how a blank placeholder prefab fills them, and how an asset's JSON fills them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	internal static class Serializer
	{
		private const int MAX_DEPTH = 8;
		private static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

		/// <summary>The fields Unity serializes: public or [SerializeField], not static, readonly or [NonSerialized], through the class chain.</summary>
		internal static FieldInfo[] serialized_fields(Type type)
		{
			if (s_fields.TryGetValue(type, out FieldInfo[] cached))
				return cached;
			List<FieldInfo> fields = new List<FieldInfo>();
			for (Type current = type; current != null && current != typeof(object); current = current.BaseType)
			{
				foreach (FieldInfo field in current.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (field.IsInitOnly || (field.Attributes & FieldAttributes.NotSerialized) != 0 || typeof(Delegate).IsAssignableFrom(field.FieldType))
						continue;
					if (field.IsPublic || field.IsDefined(typeof(SerializeField), true))
						fields.Add(field);
				}
			}
			s_fields[type] = fields.ToArray();
			return s_fields[type];
		}

		private static bool is_serializable_class(Type type)
		{
			return type.IsClass && !type.IsAbstract && type != typeof(string) && !typeof(Object).IsAssignableFrom(type)
				&& type.IsDefined(typeof(SerializableAttribute), false) && !typeof(IDictionary).IsAssignableFrom(type);
		}

		/// <summary>A new instance as Unity's deserializer makes one: by the parameterless constructor where there is one, else without a constructor.</summary>
		private static object create(Type type)
		{
			return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(type, true)
				: System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
		}

		private static Type element_type(Type type)
		{
			if (type.IsArray)
				return type.GetElementType();
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
				return type.GetGenericArguments()[0];
			return null;
		}

		#region Instantiate
		internal static void copy_serialized_fields(object source, object target, Dictionary<Object, Object> map)
		{
			if (source is Behaviour behaviour)
				((Behaviour)target).copy_enabled_from(behaviour);
			foreach (FieldInfo field in serialized_fields(source.GetType()))
				field.SetValue(target, copy_value(field.GetValue(source), map, 0));
		}

		private static object copy_value(object value, Dictionary<Object, Object> map, int depth)
		{
			if (value == null)
				return null;
			if (value is Object obj)
				return map.TryGetValue(obj, out Object copy) ? copy : obj;
			Type type = value.GetType();
			if (type.IsValueType || value is string || depth > MAX_DEPTH)
				return value;
			if (value is Array array)
			{
				Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
					copy.SetValue(copy_value(array.GetValue(i), map, depth + 1), i);
				return copy;
			}
			if (element_type(type) != null)
			{
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value)
					copy.Add(copy_value(item, map, depth + 1));
				return copy;
			}
			if (is_serializable_class(type))
			{
				object copy = create(type);
				foreach (FieldInfo field in serialized_fields(type))
					field.SetValue(copy, copy_value(field.GetValue(value), map, depth + 1));
				return copy;
			}
			return value;
		}
		#endregion

		#region Blank placeholders
		/// <summary>Fills the serialized fields of a placeholder's component: each Unity object gets a blank child holding its type, strings are empty, lists empty, serializable classes new.</summary>
		internal static void fill_blank(object target, GameObject owner, List<Type> path)
		{
			foreach (FieldInfo field in serialized_fields(target.GetType()))
			{
				if (field.GetValue(target) != null)
					continue;
				object value = blank_value(field.FieldType, field.Name, owner, path);
				if (value != null)
					field.SetValue(target, value);
			}
		}

		private static object blank_value(Type type, string name, GameObject owner, List<Type> path)
		{
			if (type == typeof(string))
				return "";
			if (type.IsArray)
				return Array.CreateInstance(type.GetElementType(), 0);
			if (element_type(type) != null)
				return Activator.CreateInstance(type);
			if (is_serializable_class(type))
			{
				if (path.Contains(type) || path.Count > MAX_DEPTH)
					return null;
				object value = create(type);
				path.Add(type);
				fill_blank(value, owner, path);
				path.RemoveAt(path.Count - 1);
				return value;
			}
			if (!typeof(Object).IsAssignableFrom(type) || type.IsAbstract || path.Contains(type) || path.Count > MAX_DEPTH)
				return null;
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				GameObject child = new GameObject(name, false);
				child.transform.SetParent(owner.transform, false);
				if (type == typeof(GameObject))
					return child;
				if (type == typeof(Transform))
					return child.transform;
				Component component = child.AddComponent(type);
				path.Add(type);
				fill_blank(component, child, path);
				path.RemoveAt(path.Count - 1);
				return component;
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type))
				return ScriptableObject.create(type);
			if (type.GetConstructor(Type.EmptyTypes) == null)
				return null;
			Object asset = (Object)Activator.CreateInstance(type);
			asset.name = name;
			return asset;
		}
		#endregion

		#region JSON
		/// <summary>Sets an asset's serialized fields from JSON whose keys are the field names.</summary>
		internal static void fill_from_json(object target, string json)
		{
			JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldResolver(), ObjectCreationHandling = ObjectCreationHandling.Replace };
			JsonConvert.PopulateObject(json, target, settings);
		}

		private class FieldResolver : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				return new List<MemberInfo>(serialized_fields(objectType));
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				property.Readable = true;
				property.Writable = true;
				return property;
			}

			protected override JsonObjectContract CreateObjectContract(Type objectType)
			{
				JsonObjectContract contract = base.CreateObjectContract(objectType);
				contract.DefaultCreator = () => create(objectType);
				return contract;
			}
		}
		#endregion
	}
}
