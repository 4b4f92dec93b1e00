// Stand-in for Unity's rendering types: Camera, Light, renderers, Material, MaterialPropertyBlock, Shader, textures, sprites, fonts and ParticleSystem.
// Nothing is drawn: each holds what is set on it and reports it back; the camera maps points with an orthographic projection.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Texture : Object
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public class Texture2D : Texture
	{
	}

	public class Sprite : Object
	{
	}

	public class Font : Object
	{
	}

	public class Shader : Object
	{
		public static int PropertyToID(string name)
		{
			return Animator.StringToHash(name);
		}
	}

	public class Material : Object
	{
		private readonly Dictionary<int, object> m_properties = new Dictionary<int, object>();
		private readonly HashSet<string> m_keywords = new HashSet<string>();

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			shader = source.shader;
			color = source.color;
			mainTexture = source.mainTexture;
			renderQueue = source.renderQueue;
			m_properties = new Dictionary<int, object>(source.m_properties);
			m_keywords = new HashSet<string>(source.m_keywords);
			name = source.name;
		}

		public Shader shader { get; set; }
		public Color color { get; set; } = Color.white;
		public Texture mainTexture { get; set; }
		public int renderQueue { get; set; } = 2000;

		public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
		public void SetColor(int nameID, Color value) { m_properties[nameID] = value; }
		public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
		public void SetFloat(int nameID, float value) { m_properties[nameID] = value; }
		public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
		public void SetVector(int nameID, Vector4 value) { m_properties[nameID] = value; }
		public void SetTextureScale(string name, Vector2 value) { m_properties[Shader.PropertyToID(name + "_ST")] = value; }
		public void EnableKeyword(string keyword) { m_keywords.Add(keyword); }
		public void DisableKeyword(string keyword) { m_keywords.Remove(keyword); }
		public bool IsKeywordEnabled(string keyword) { return m_keywords.Contains(keyword); }
	}

	public sealed class MaterialPropertyBlock
	{
		private readonly Dictionary<int, object> m_values = new Dictionary<int, object>();

		public void SetColor(string name, Color value) { m_values[Shader.PropertyToID(name)] = value; }
		public void SetColor(int nameID, Color value) { m_values[nameID] = value; }
		public void SetFloat(string name, float value) { m_values[Shader.PropertyToID(name)] = value; }
		public void SetFloat(int nameID, float value) { m_values[nameID] = value; }
	}

	public class Renderer : Component
	{
		private Material m_material;
		private Material[] m_materials;

		public bool enabled { get; set; } = true;
		public Material sharedMaterial { get; set; }
		public Material[] sharedMaterials { get; set; } = new Material[0];
		public MaterialPropertyBlock PropertyBlock { get; private set; }

		/// <summary>The renderer's own copy of its shared material, made on first use as Unity does.</summary>
		public Material material
		{
			get
			{
				if (m_material == null)
					m_material = sharedMaterial != null ? new Material(sharedMaterial) : new Material((Shader)null) { name = name };
				return m_material;
			}
			set { m_material = value; sharedMaterial = value; }
		}

		public Material[] materials
		{
			get
			{
				if (m_materials == null)
					m_materials = Array.ConvertAll(sharedMaterials, shared => shared == null ? null : new Material(shared));
				return m_materials;
			}
			set { m_materials = value; sharedMaterials = value; }
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			PropertyBlock = properties;
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public int sortingOrder { get; set; }
	}

	public class LineRenderer : Renderer
	{
		private readonly Dictionary<int, Vector3> m_positions = new Dictionary<int, Vector3>();

		public void SetPosition(int index, Vector3 position) { m_positions[index] = position; }
		public Vector3 GetPosition(int index) { return m_positions.TryGetValue(index, out Vector3 position) ? position : Vector3.zero; }
	}

	public class ParticleSystemRenderer : Renderer
	{
	}

	public sealed class Light : Behaviour
	{
		public float intensity { get; set; } = 1f;
	}

	/// <summary>A particle system with nothing to emit: it records Play/Stop and runs its time while it plays.</summary>
	public sealed class ParticleSystem : Component
	{
		private float m_started_at = -1f;
		private float m_time;
		private float m_duration = 5f;
		private float m_start_lifetime = 5f;
		private float m_simulation_speed = 1f;

		public struct MinMaxCurve
		{
			public float constant { get; set; }
			public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve { constant = constant }; }
		}

		public struct MainModule
		{
			private readonly ParticleSystem m_system;
			internal MainModule(ParticleSystem system) { m_system = system; }
			public float duration { get { return m_system.m_duration; } }
			/// <summary>
			/// Always zero in this stub; in Unity it is the start delay set on the system.
			/// </summary>
			public MinMaxCurve startDelay { get { return 0f; } }
			public MinMaxCurve startLifetime { get { return m_system.m_start_lifetime; } }
			public float simulationSpeed { get { return m_system.m_simulation_speed; } set { m_system.m_simulation_speed = value; } }
		}

		public MainModule main { get { return new MainModule(this); } }
		public bool isPlaying { get { return m_started_at >= 0f; } }
		public float time
		{
			get { return m_started_at < 0f ? m_time : m_time + Time.time - m_started_at; }
			set { m_time = value; if (m_started_at >= 0f) m_started_at = Time.time; }
		}

		/// <summary>
		/// Play(), Stop() and Clear() with no argument act only on this system in this stub, unlike
		/// Unity, whose withChildren defaults to true so that they also reach the child systems.
		/// </summary>
		public void Play() { m_time = 0f; m_started_at = Time.time; }
		public void Play(bool withChildren) { Play(); foreach (ParticleSystem child in withChildren ? GetComponentsInChildren<ParticleSystem>() : new ParticleSystem[0]) if (child != this) child.Play(); }
		public void Stop() { m_time = 0f; m_started_at = -1f; }
		public void Stop(bool withChildren) { Stop(); foreach (ParticleSystem child in withChildren ? GetComponentsInChildren<ParticleSystem>() : new ParticleSystem[0]) if (child != this) child.Stop(); }
		public void Clear() { }
		public void Clear(bool withChildren) { }
	}

	/// <summary>A camera that draws nothing; it maps points between world, viewport and screen with an orthographic projection.</summary>
	public sealed class Camera : Behaviour
	{
		public float orthographicSize { get; set; } = 1f;
		public float aspect { get { return (float)Screen.width / Screen.height; } }

		public static Camera main
		{
			get
			{
				foreach (Camera camera in FindObjectsOfType(typeof(Camera)))
				{
					if (camera.enabled && camera.tag == "MainCamera")
						return camera;
				}
				return null;
			}
		}

		/// <summary>
		/// Every camera maps orthographically in this stub; Unity's cameras are perspective by
		/// default, and their mapping then also depends on depth and field of view.
		/// </summary>
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			return new Vector3(local.x / (2f * orthographicSize * aspect) + 0.5f, local.y / (2f * orthographicSize) + 0.5f, local.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 viewport = WorldToViewportPoint(position);
			return new Vector3(viewport.x * Screen.width, viewport.y * Screen.height, viewport.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector3 local = new Vector3((position.x / Screen.width - 0.5f) * 2f * orthographicSize * aspect, (position.y / Screen.height - 0.5f) * 2f * orthographicSize, position.z);
			return transform.position + transform.rotation * local;
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, 0f)), transform.forward);
		}
	}
}
