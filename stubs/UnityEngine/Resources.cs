// Stand-in for Unity's Resources and TextAsset: loads the game's assets by path from the Resources folder copied beside the program.
// A path whose file name is a ScriptableObject type gives that asset, filled from <path>.json where it exists; one whose file name is a
// component type gives a blank placeholder prefab named after it; a text file gives a TextAsset; any other asset type a blank one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public TextAsset(string text)
		{
			this.text = text;
		}

		public string text { get; private set; }
		public override string ToString() { return text; }
	}

	public static class Resources
	{
		private static readonly string[] TEXT_EXTENSIONS = { ".txt", ".json", ".csv", ".xml", ".bytes" };
		private static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();
		private static Dictionary<string, Type> s_types;

		/// <summary>The folder that holds the game's resources (src/Resources, copied beside the program).</summary>
		public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (!s_loaded.TryGetValue(path, out Object asset) || asset == null)
			{
				asset = load_asset(path, systemTypeInstance);
				s_loaded[path] = asset;
			}
			if (asset is GameObject prefab && typeof(Component).IsAssignableFrom(systemTypeInstance))
				return prefab.GetComponent(systemTypeInstance);
			return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
		}

		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (KeyValuePair<string, Object> pair in new List<KeyValuePair<string, Object>>(s_loaded))
			{
				if (ReferenceEquals(pair.Value, assetToUnload))
					s_loaded.Remove(pair.Key);
			}
		}

		/// <summary>Memory here is the .NET runtime's, which frees what nothing references, and an asset loaded again is the same as before: there is nothing to unload.</summary>
		public static void UnloadUnusedAssets()
		{
		}

		internal static void clear_cache()
		{
			s_loaded.Clear();
		}

		private static Object load_asset(string path, Type requested)
		{
			string file_name = path.Substring(path.LastIndexOf('/') + 1);
			Type type = find_type(file_name);
			if (type == null || !requested.IsAssignableFrom(type) && !(typeof(Component).IsAssignableFrom(type) && requested == typeof(GameObject)))
				type = requested;
			if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
			{
				ScriptableObject asset = ScriptableObject.create(type);
				asset.name = file_name;
				string json = read_text(path, ".json");
				if (json != null)
					Serializer.fill_from_json(asset, json);
				asset.awaken();
				return asset;
			}
			if ((typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject)) && !type.IsAbstract && type != typeof(Component))
			{
				return create_placeholder(type, type == typeof(GameObject) ? file_name : type.Name, path);
			}
			foreach (string extension in TEXT_EXTENSIONS)
			{
				string text = read_text(path, extension);
				if (text != null)
					return new TextAsset(text) { name = file_name };
			}
			if (type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null)
				return null;
			Object blank = (Object)Activator.CreateInstance(type);
			blank.name = file_name;
			return blank;
		}

		/// <summary>
		/// A blank placeholder prefab, outside the scene: a GameObject holding that component, its serialized fields filled with blanks,
		/// then from the resource <data_path>.json where that exists.
		/// </summary>
		internal static GameObject create_placeholder(Type type, string name, string data_path)
		{
			GameObject prefab = new GameObject(name, false);
			if (type == typeof(GameObject) || type == typeof(Transform))
				return prefab;
			Component component = prefab.AddComponent(type);
			Serializer.fill_blank(component, prefab, new List<Type> { type });
			string json = read_text(data_path, ".json");
			if (json != null)
				Serializer.fill_from_json(component, json, prefab);
			return prefab;
		}

		private static string read_text(string path, string extension)
		{
			string file = Path.Combine(Root, path + extension);
			return File.Exists(file) ? File.ReadAllText(file) : null;
		}

		/// <summary>The type of the game (any loaded assembly but the framework's) with that name.</summary>
		internal static Type find_type(string name)
		{
			if (s_types == null)
			{
				s_types = new Dictionary<string, Type>();
				foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					if (assembly.IsDynamic || assembly.GetName().Name.StartsWith("System") || assembly.GetName().Name.StartsWith("Microsoft"))
						continue;
					foreach (Type type in assembly.GetTypes())
					{
						if (typeof(Object).IsAssignableFrom(type) && !s_types.ContainsKey(type.Name))
							s_types[type.Name] = type;
					}
				}
			}
			return s_types.TryGetValue(name, out Type found) ? found : null;
		}
	}
}
