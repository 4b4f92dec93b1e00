/*
 * Changes sprites on groups of SpriteRenderers by swap type. Swap entries are indexed into a
 * dictionary keyed by type, built in Awake or on the first swap.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SpriteSwapper : MonoBehaviour
{
	#region OTHER_CLASSES
	[Serializable] public class Swap
	{
		#region SERIALIZED
		[SerializeField] private SpriteSwapType m_type;
		[SerializeField] private SpriteRenderer[] m_sprite_renderers;
		[SerializeField] private Sprite[] m_replacements;
		#endregion

		#region ACCESSORS
		public SpriteSwapType Type
		{
			get{ return( m_type ); }
		}

		public SpriteRenderer[] Renderers
		{
			get{ return( m_sprite_renderers ); }
		}

		public Sprite[] Replacements
		{
			get{ return( m_replacements ); }
		}
		#endregion
	}
	#endregion

	#region SERIALIZED_MEMBERS
	[SerializeField] private Swap[] m_swaps;
	#endregion

	#region MEMBERS
	private Dictionary<SpriteSwapType, Swap> m_swaps_dictionary;
	#endregion

	#region API
	#region Methods
	public void perform_swap( SpriteSwapType type )
	{
		// This covers calls made before Awake has run.
		if( m_swaps_dictionary == null ){ build_dictionary(); }

		Swap swap = null;
		m_swaps_dictionary.TryGetValue( type, out swap );
		if( swap == null ){ return; }

		// Renderer r gets replacement r, and the loop stops at the shorter array, so extra
		// renderers or sprites are left untouched.
		for( int r=0; r<swap.Renderers.Length && r<swap.Replacements.Length; r++ )
		{
			swap.Renderers[ r ].sprite = swap.Replacements[ r ];
		}
	}

	private void build_dictionary()
	{
		m_swaps_dictionary = new Dictionary<SpriteSwapType, Swap>( new EnumEqualityComparer<SpriteSwapType>() );

		if( m_swaps != null )
		{
			int len = m_swaps.Length;
			for( int i=0; i<len; ++i )
			{
				// When two entries share a type, the later one replaces the earlier one.
				m_swaps_dictionary[ m_swaps[ i ].Type ] = m_swaps[ i ];
			}
		}
	}
	#endregion
	#endregion

	#region UNITY_METHODS
	void Awake()
	{
		build_dictionary();
	}
	#endregion
}
