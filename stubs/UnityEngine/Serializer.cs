// Stand-in for Unity's serialization (not a Unity type): which fields Unity keeps, how Instantiate copies them, how a blank placeholder prefab fills them, and how an asset's JSON fills them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	internal static class Serializer
	{
		private const int MAX_DEPTH = 8;
		private static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();
		private static readonly Dictionary<Type, Type> s_concrete = new Dictionary<Type, Type>();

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
			if (typeof(Object).IsAssignableFrom(type))
				type = concrete(type);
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

		/// <summary>For an abstract class, what a prefab's field of that type holds: the first concrete class derived from it (by full name) in the game's assemblies.</summary>
		private static Type concrete(Type type)
		{
			if (!type.IsAbstract)
				return type;
			if (!s_concrete.TryGetValue(type, out Type found))
			{
				found = AppDomain.CurrentDomain.GetAssemblies()
					.Where(assembly => !assembly.IsDynamic && !assembly.GetName().Name.StartsWith("System") && !assembly.GetName().Name.StartsWith("Microsoft"))
					.SelectMany(assembly => assembly.GetTypes())
					.Where(candidate => !candidate.IsAbstract && !candidate.ContainsGenericParameters && type.IsAssignableFrom(candidate))
					.OrderBy(candidate => candidate.FullName, StringComparer.Ordinal)
					.FirstOrDefault() ?? type;
				s_concrete[type] = found;
			}
			return found;
		}
		#endregion

		#region JSON
		/// <summary>
		/// Sets the serialized fields from JSON whose keys are the field names. JSON text given for a Unity object field is the path of a
		/// resource, or, starting with "/", the path of an object inside the prefab being filled ("/" its root); where the target belongs to a GameObject (a prefab's or the scene's component), a JSON object given for a component
		/// field is a child holding that type, its fields filled from that object the same way.
		/// </summary>
		internal static void fill_from_json(object target, string json, GameObject owner = null)
		{
			JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldResolver(), ObjectCreationHandling = ObjectCreationHandling.Replace };
			settings.Converters.Add(new UnityObjectConverter(owner));
			JObject data = JObject.Parse(json);
			if (owner != null)
				add_components_and_children(owner, data);
			JsonConvert.PopulateObject(json, target, settings);
			if (owner != null && data[ACTIVE_KEY] != null)
				owner.SetActive((bool)data[ACTIVE_KEY]);
		}

		/// <summary>The other components and the children of an object that its data lists, made before its fields (which may name them).</summary>
		private static void add_components_and_children(GameObject owner, JObject data)
		{
			if (data[COMPONENTS_KEY] is JArray components)
			{
				foreach (JObject component_data in components)
					add_component(owner, component_data);
			}
			if (data[CHILDREN_KEY] is JArray children)
			{
				foreach (JObject child_data in children)
				{
					GameObject child = new GameObject((string)child_data[NAME_KEY] ?? (string)child_data[TYPE_KEY], false);
					child.transform.SetParent(owner.transform, false);
					add_component(child, child_data);
				}
			}
		}

		/// <summary>
		/// The keys of a component's JSON that are not fields: "@components" lists the other components of its object, "@children" the
		/// children of its object that no field holds; each entry names its component type ("@type"), a child its name ("@name", else the
		/// type's), and gives that component's fields; "@active": false saves its object inactive.
		/// </summary>
		private const string COMPONENTS_KEY = "@components";
		private const string CHILDREN_KEY = "@children";
		private const string TYPE_KEY = "@type";
		private const string NAME_KEY = "@name";
		private const string ACTIVE_KEY = "@active";

		private static void add_component(GameObject owner, JObject data)
		{
			string type_name = (string)data[TYPE_KEY];
			Type type = type_name == null ? null : Resources.find_type(type_name);
			if (type == null || !typeof(Component).IsAssignableFrom(type))
				throw new ArgumentException("No component type named '" + type_name + "' for " + owner.name);
			Component component = owner.AddComponent(type);
			fill_blank(component, owner, new List<Type> { type });
			fill_from_json(component, data.ToString(), owner);
		}

		private class UnityObjectConverter : JsonConverter
		{
			private readonly GameObject m_owner;

			public UnityObjectConverter(GameObject owner)
			{
				m_owner = owner;
			}

			public override bool CanConvert(Type objectType)
			{
				return typeof(Object).IsAssignableFrom(objectType);
			}

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				// The blank child that fill_blank made for this field, where it has one.
				GameObject blank = existingValue is Component held ? held.gameObject : existingValue as GameObject;
				if (m_owner == null || blank == null || blank.transform.parent != m_owner.transform)
					blank = null;
				if (reader.TokenType == JsonToken.Null)
				{
					// A field given null holds nothing: its blank child goes.
					if (blank != null)
						Object.DestroyImmediate(blank);
					return null;
				}
				if (reader.TokenType == JsonToken.String)
					return ((string)reader.Value).StartsWith("/") && m_owner != null ? find_in_prefab((string)reader.Value, objectType) : Resources.Load((string)reader.Value, objectType);
				string name = reader.Path.Substring(reader.Path.LastIndexOf('.') + 1);
				JObject json = JObject.Load(reader);
				name = (string)json[NAME_KEY] ?? name;
				string data = json.ToString();
				Type type = concrete(objectType);
				// An asset that is no object of the scene (an AnimationClip): its fields from the data, its name the data's "@name" (else the field's).
				if (!type.IsAbstract && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject) && type.GetConstructor(Type.EmptyTypes) != null)
				{
					Object asset = existingValue as Object ?? (Object)Activator.CreateInstance(type);
					asset.name = name;
					fill_from_json(asset, data);
					return asset;
				}
				if (m_owner == null || type.IsAbstract || !(typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject)))
					return existingValue;
				// The field's blank child is filled, rather than a second child made beside it.
				GameObject child = blank ?? new GameObject(name, false);
				child.name = name;
				child.transform.SetParent(m_owner.transform, false);
				if (type == typeof(GameObject))
				{
					fill_from_json(child, data, child);
					return child;
				}
				Component component = type == typeof(Transform) ? child.transform : child.GetComponent(type) ?? child.AddComponent(type);
				fill_blank(component, child, new List<Type> { type });
				fill_from_json(component, data, child);
				return component;
			}

			/// <summary>A reference inside the prefab (or scene object) being filled, as Unity keeps one: "/" its root, "/a/b" the object at that path under the root (made before this field); the object's component of the field's type.</summary>
			private Object find_in_prefab(string path, Type objectType)
			{
				Transform root = m_owner.transform;
				while (root.parent != null)
					root = root.parent;
				Transform found = path == "/" ? root : root.Find(path.Substring(1));
				if (found == null || objectType == typeof(GameObject))
					return found == null ? null : found.gameObject;
				return found.GetComponent(objectType);
			}

			public override bool CanWrite { get { return false; } }

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				throw new NotSupportedException();
			}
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

			/// <summary>A Unity object is filled field by field, even one that can be enumerated (Animation, Transform).</summary>
			protected override JsonContract CreateContract(Type objectType)
			{
				return typeof(Object).IsAssignableFrom(objectType) ? CreateObjectContract(objectType) : base.CreateContract(objectType);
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
