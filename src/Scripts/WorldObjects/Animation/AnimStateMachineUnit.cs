using UnityEngine;
using System.Collections.Generic;
using System;


/// <summary>
/// Behaviour for unit state animations including: movement, event, and combat.
/// </summary>
public class AnimStateMachineUnit : AnimStateMachineBase
{
   /// <summary>
   /// Event that is broadcast whenever a unit state transition occurrs.
   /// This event will register it it's argument as the state machine
   /// receiving the event, the previous state being exited, and the new
   /// state type.
   /// </summary>
   public static event Action< AnimStateMachineUnit, UnitAnimStateType, UnitAnimStateType > on_anim_state_transition_event = null;

   /// <summary>
   /// Unit animation states and corresponding animation type. 
   /// </summary>
   public static readonly Dictionary< UnitAnimStateType, int > STATE_HASHES = new Dictionary<UnitAnimStateType, int>( new EnumEqualityComparer<UnitAnimStateType>() )
   {
      { UnitAnimStateType.Battlecry, Animator.StringToHash( "Battlecry" ) },
      { UnitAnimStateType.Deathrattle, Animator.StringToHash( "Deathrattle" ) },
      { UnitAnimStateType.Celebrate, Animator.StringToHash( "Celebrate" ) },
      { UnitAnimStateType.Flinch, Animator.StringToHash( "Flinch" ) },
      { UnitAnimStateType.Move, Animator.StringToHash( "Move" ) },
      { UnitAnimStateType.Summon, Animator.StringToHash( "Summon" ) },                       // NOTE Defender summons
      { UnitAnimStateType.Taunt, Animator.StringToHash( "Taunt" ) },
   };

   // NOTE This uses hashes, and assumes no collisions; at the time of writing
   //      this produced no bugs.
   static readonly Dictionary< int, UnitAnimStateType > STATES = null;
   

   static AnimStateMachineUnit()
   {
      on_anim_state_transition_event   = null;
      STATES                           = STATE_HASHES.transpose();
   }


   /// <summary>
   /// World object state that this object is associated with; map correctly when
   /// engaging and disengaging animations.
   /// 
   /// NOTE This does not take into account sub-animation states such attack or
   /// flinch animations; those are in the sub-animation state machine behaviours.
   /// </summary>
   public UnitAnimStateType CurrentState{ get; private set; }


   /// <summary>
   /// Store the state name hash in order to avoid a dictionary look up.
   /// </summary>
   public int CurrentStateHash{ get; private set; }


   /// <summary>
   /// Test if the this animation has a battlecry state.
   /// </summary>
   public bool HasBattlecry
   {
      get{ return m_has_battlecry; }
      set{ m_has_battlecry = value; }
   }
   [SerializeField][HideInInspector] bool m_has_battlecry;


   /// <summary>
   /// Test if the this animation has a deathrattle state.
   /// </summary>
   public bool HasDeathrattle
   {
      get{ return m_has_deathrattle; }
      set{ m_has_deathrattle = value; }
   }
   [SerializeField][HideInInspector] bool m_has_deathrattle;


   /// <summary>
   /// Test if the this animation has a celebrate state.
   /// </summary>
   public bool HasCelebrate
   {
      get{ return m_has_celebrate; }
      set{ m_has_celebrate = value; }
   }
   [SerializeField][HideInInspector] bool m_has_celebrate;


   /// <summary>
   /// Test if the this animation has a taunt state.
   /// </summary>
   public bool HasTaunt
   {
      get{ return m_has_taunt; }
      set{ m_has_taunt = value; }
   }
   [SerializeField][HideInInspector] bool m_has_taunt;


   //-----------------------------------------------------------
   /// <summary>
   /// Unity callback method that is called on entering a state.
   /// This method will set the animation state accordingly.
   /// </summary>
   //-----------------------------------------------------------
   public override void OnStateEnter( Animator animator, AnimatorStateInfo state_info, int layer_index )
   {
      base.OnStateEnter( animator, state_info, layer_index );
      if( layer_index != 0 )
      {
         return;
      }
      var state_hash_prev_type = CurrentState;

      CurrentState         = get_state_type( state_info.shortNameHash );
      CurrentStateHash     = state_info.shortNameHash;

      if( on_anim_state_transition_event != null )
      {
         on_anim_state_transition_event( this, state_hash_prev_type, CurrentState );
      }
   }


   //-----------------------------------------------------------
   /// <summary>
   /// Unity callback method that is called on exiting a state.
   /// This method will reset the animation state accordingly.
   /// </summary>
   //-----------------------------------------------------------
   public override void OnStateExit( Animator animator, AnimatorStateInfo state_info, int layer_index )
   {
      base.OnStateExit( animator, state_info, layer_index );

      // Only care about base layer.
      if( layer_index != 0 )
      {
         return;
      }

      // Extract animation state from animation state hash and transition
      // game state if the animation state matches the current game state.
      var state_type = get_state_type( state_info.shortNameHash );
      if( CurrentStateHash == state_info.shortNameHash )
      {
         CurrentState     = UnitAnimStateType.Invalid;
         CurrentStateHash = 0;

         if( on_anim_state_transition_event != null )
         {
            on_anim_state_transition_event( this, state_type, UnitAnimStateType.Invalid );
         }
      }
   }


   /// <summary>
   /// Converts a state hash to an associated animation state type.
   /// </summary>
   UnitAnimStateType get_state_type( int state_hash )
   {
      // Test base states.
      UnitAnimStateType state_type = UnitAnimStateType.Invalid;
      if( STATES.TryGetValue( state_hash, out state_type ) )
      {
         return state_type;
      }

      // Check states associated with sub-state machines.
      if( AnimStateMachineAttack.STATES.ContainsKey( state_hash ) )
      {
         return UnitAnimStateType.Attack;
      }
      if( AnimStateMachineFlinch.STATES.ContainsKey( state_hash ) )
      {
         return UnitAnimStateType.Flinch;
      }
      if( AnimStateMachineIdle.STATES.ContainsKey( state_hash ) )
      {
         return UnitAnimStateType.Idle;
      }

      // Otherwise, return an invalid state type.
      return UnitAnimStateType.Invalid;
   }


   //-----------------------------------------------------------
   /// <summary>
   /// Initialize animation state members.
   /// </summary>
   //-----------------------------------------------------------
   void OnEnable()
   {
      CurrentState       = UnitAnimStateType.Invalid;
      CurrentStateHash   = 0;
   }
}
