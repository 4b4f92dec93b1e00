using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Behaviour for idle animation.
/// </summary>
public class AnimStateMachineIdle : AnimStateMachineSwitch<IdleAnimType>
{
   /************************************************************************/
   /* EXTERNAL MEMBERS - Other code uses these variables directly.         */
   /*                                                                      */
   /* NOTE Unity animator uses hashes to rapidly fetch animation states.   */
   /*      However, this program's objects access states from a section    */
   /*      of the standard dictionary; using the elements below.           */
   /************************************************************************/
   /// <summary>
   /// Idle animation states and corresponding animation type. 
   /// </summary>
   public static readonly Dictionary<IdleAnimType, int> STATE_HASHES = new Dictionary<IdleAnimType, int>( new EnumEqualityComparer<IdleAnimType>() )
   {
      { IdleAnimType.Normal, Animator.StringToHash( "Idle Normal" ) },
      { IdleAnimType.Variation, Animator.StringToHash( "Idle Variation" ) },
      { IdleAnimType.PreAttack, Animator.StringToHash( "Idle PreAttack" ) },
   };
   /// <summary>
   /// Reverse lookup from state hash to idle type, derived from STATE_HASHES so that new states are
   /// added in one place.
   /// </summary>
   public static readonly Dictionary<int, IdleAnimType> STATES = STATE_HASHES.transpose();


   /// <summary>
   /// Override which gets a reference to the animation variable used to
   /// indicate the type of idle state to play.
   /// </summary>
   protected override int StateTypeParamHash{ get{ return PARAM_IDLE_TYPE; } }

   /// <summary>
   /// Animator parameter hash for the [idle_type] variable. 
   /// </summary>
   static readonly int PARAM_IDLE_TYPE = Animator.StringToHash( "idle_type" );
   /// <summary>
   /// Seconds between idle variations. A random value between min and max is drawn each time the
   /// cooldown restarts.
   /// </summary>
   [SerializeField] float m_max_variant_cooldown;
   [SerializeField] float m_min_variant_cooldown;
   /// <summary>
   /// A negative value means no cooldown has been drawn yet. Only the first state machine entry
   /// draws one.
   /// </summary>
   float m_next_variation_time = -1;


   /// <summary>
   /// Called when main idle animation state enters - this method picks which
   /// idle animation should be played.
   /// 
   /// NOTE Each hit adjusts animation to create variation, even though
   /// the internal game animation loops.
   /// </summary>
   public override void OnStateEnter(
      Animator animator, AnimatorStateInfo state_info, int layer_index )
   {
      // Entering the variation restarts the cooldown before choosing. Because the timer was just
      // reset, the next pick is Normal unless pre-attack applies.
      if( is_state( state_info, IdleAnimType.Variation ) )
      {
         update_cooldown();
         choose_state( animator );
      }
   }


   /// <summary>
   /// Randomly choose idle this time. This method is only called once.
   /// </summary>
   public override void OnStateMachineEnter(
      Animator animator, int state_machine_path_hash )
   {
      // Later entries keep the running timer instead of drawing a new cooldown.
      if( m_next_variation_time < 0.0 )
      {
         update_cooldown();
      }

      choose_state( animator );
   }


   /// <summary>
   /// Switches between the idle variations while the state runs.
   /// </summary>
   public override void OnStateUpdate(
      Animator animator, AnimatorStateInfo state_info, int layer_index )
   {
      // Choose a new state once the cooldown has elapsed.
      if( Time.time >= m_next_variation_time )
      {
         // Once the cooldown has elapsed, only the Normal state triggers a new pick. Returning
         // skips the pre-attack toggle for this frame.
         if( is_state( state_info, IdleAnimType.Normal ) )
         {
            choose_state( animator );
            return;
         }
      }

      // Not supported by both hero and non-hero models.
      if( WorldObject == null || !is_valid_state( IdleAnimType.PreAttack ) )
      {
         // PreAttack is optional per model. Without it, idle only alternates between Normal and
         // Variation.
         return;
      }

      // Enable/disable pre-attack idle animation.
      var can_attack = WorldObject.Unit.can_attack();

      // Switches from Normal to PreAttack as soon as the unit can attack. It switches back only
      // when the unit cannot attack and is not mid-attack.
      if( is_state( state_info, IdleAnimType.Normal ) && can_attack )
      {
         animator.SetInteger( PARAM_IDLE_TYPE, System.Convert.ToInt32( IdleAnimType.PreAttack ) );
      }
      else if( is_state( state_info, IdleAnimType.PreAttack ) && !can_attack && !(WorldObject.CurrentAction is UnitActionAttack) )
      {
         animator.SetInteger( PARAM_IDLE_TYPE, System.Convert.ToInt32( IdleAnimType.Normal ) );
      }
   }


   /// <summary>
   /// Priority: PreAttack when available and the unit can attack, then Normal while the cooldown
   /// runs, otherwise Variation, which also draws the next cooldown.
   /// </summary>
   protected override IdleAnimType get_state_type()
   {
      // Use pre-attack state if possible.
      if( is_valid_state( IdleAnimType.PreAttack ) && WorldObject.Unit.can_attack() )
      {
         return IdleAnimType.PreAttack;
      }

      // Use normal state while the cooldown runs.
      if( Time.time < m_next_variation_time )
      {
         return IdleAnimType.Normal;
      }

      // Use variation state; update cooldown.
      update_cooldown();
      return IdleAnimType.Variation;
   }


   bool is_state( AnimatorStateInfo state_info, IdleAnimType anim_type )
   {
      // The dictionary indexer throws KeyNotFoundException for a type missing from STATE_HASHES.
      return state_info.shortNameHash == STATE_HASHES[ anim_type ];
   }


   void update_cooldown()
   {
      // For example, min 4 and max 8 schedule the next variation 4 to 8 seconds from now.
      m_next_variation_time = Time.time +
         Random.Range( m_min_variant_cooldown, m_max_variant_cooldown );
   }
}
