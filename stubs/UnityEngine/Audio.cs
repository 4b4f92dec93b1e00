// Stand-in for Unity's audio types: AudioClip and AudioSource. Nothing is heard: a source records what it plays and runs its time while it plays.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public float length { get; set; }
	}

	public sealed class AudioSource : Behaviour
	{
		private float m_time;
		private float m_started_at = -1f;

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float pitch { get; set; } = 1f;
		public float volume { get; set; } = 1f;

		/// <summary>Playing from Play until Stop or Pause, or until a clip of known length has played through once.</summary>
		public bool isPlaying
		{
			get { return m_started_at >= 0f && (loop || clip == null || clip.length <= 0f || time < clip.length); }
		}

		public float time
		{
			get { return m_started_at < 0f ? m_time : m_time + (Time.time - m_started_at) * pitch; }
			set { m_time = value; if (m_started_at >= 0f) m_started_at = Time.time; }
		}

		public void Play()
		{
			if (m_started_at < 0f && m_time <= 0f)
				m_time = 0f;
			m_started_at = Time.time;
		}

		public void Pause()
		{
			m_time = time;
			m_started_at = -1f;
		}

		public void Stop()
		{
			m_time = 0f;
			m_started_at = -1f;
		}
	}
}
