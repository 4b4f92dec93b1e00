/*
 * Plays one weighted-random branch of particle systems, repeats it a set number of times, and then
 * picks another. Each call reschedules itself after the branch's duration, or after its override
 * delay, which creates a continuous chain. Branches marked as non-repeatable are avoided
 * back-to-back when another choice exists.
 */
using System;
using UnityEngine;

public class ParticleSystemRandom : MonoBehaviour
{
	#region OTHER_CLASSES
	[Serializable] public class ParticleSystemBranch : IWeightedObject
	{
		#region SERIALIZED_MEMBERS
		[SerializeField] private GameObject m_node;
		[SerializeField] private float m_delay_override;
		[SerializeField] private int m_weight;
		[SerializeField] private int m_loops_min;
		[SerializeField] private bool m_can_repeat;
		#endregion

		#region MEMBERS
		/// <summary>
		/// Filled lazily on first access from the node's children, then reused, so systems added
		/// later are not seen.
		/// </summary>
		private ParticleSystem[] m_particle_systems;
		#endregion

		#region PROPERTIES
		#region LoopsRemaining
		/// <summary>
		/// Counts extra plays left before a new branch is drawn.
		/// </summary>
		public int LoopsRemaining{ get; set; }
		#endregion

		#region ParticleSystems
		public ParticleSystem[] ParticleSystems
		{
			get
			{
				if( this.m_particle_systems == null )
				{
					this.m_particle_systems = this.m_node.GetComponentsInChildren<ParticleSystem>();
				}

				return( this.m_particle_systems );
			}
		}
		#endregion

		#region DelayOverride
		public float DelayOverride
		{
			get{ return( this.m_delay_override ); }
		}
		#endregion

		#region IWeightedObject
		public int Weight
		{
			get{ return( this.m_weight ); }
		}

		public int LoopMin
		{
			get{ return( this.m_loops_min ); }
		}

		public bool CanRepeat
		{
			get{ return( this.m_can_repeat ); }
		}
		#endregion
		#endregion
	}
	#endregion

	#region SERIALIZED
	[SerializeField] private ParticleSystemBranch[] m_branches;

	/// <summary>
	/// The branch now playing; it is null until the first call, which forces a fresh draw.
	/// </summary>
	private ParticleSystemBranch m_current_branch;

	[SerializeField] private bool m_play_on_enable = true;
	#endregion

	#region API
	#region Play
	public void play_random_particle_system()
	{
		if( m_current_branch == null || m_current_branch.LoopsRemaining == 0 )
		{
			ParticleSystemBranch new_branch = null;
			// NOTE: Make sure we don't play the same effect back-to-back!
			if( m_current_branch != null && m_current_branch.CanRepeat == false )
			{
				// The draw excludes the current branch. If that draw returns null, it falls back
				// to all branches, which may repeat the current one.
				new_branch = WeightedObjectHelper.get_random_weighted_entry<ParticleSystemBranch>( Array.FindAll<ParticleSystemBranch>( m_branches, delegate( ParticleSystemBranch x ) { return( x != m_current_branch ); } ) ) ?? WeightedObjectHelper.get_random_weighted_entry<ParticleSystemBranch>( m_branches );
			}
			else
			{
				new_branch = WeightedObjectHelper.get_random_weighted_entry<ParticleSystemBranch>( m_branches );
			}

			m_current_branch = new_branch;
			// With LoopMin 2, the branch plays three times: on the draw, then as the count drops
			// 2→1 and 1→0; the next call then draws again.
			m_current_branch.LoopsRemaining = m_current_branch.LoopMin;
		}
		else
		{
			m_current_branch.LoopsRemaining--;
		}
		
		float duration = UIHelper.play_particles( m_current_branch.ParticleSystems );
		// A positive override replaces the duration returned from play_particles.
		float delay =  (m_current_branch.DelayOverride > 0.0f) ? m_current_branch.DelayOverride : duration;

		GameHelper.wait_to_call( this, play_random_particle_system, delay, false );
	}
	#endregion

	#region Stop
	public void stop()
	{
		StopAllCoroutines();
    }
	#endregion
	#endregion

	#region UNITY
	/// <summary>
	/// Every enable continues from the stored current branch and its remaining loops rather than
	/// starting fresh.
	/// </summary>
	private void OnEnable()
	{
		if( m_play_on_enable )
		{
			play_random_particle_system();
		}
	}
	#endregion
}
