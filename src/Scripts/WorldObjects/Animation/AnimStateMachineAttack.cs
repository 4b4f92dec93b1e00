using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Behaviour for attack animation.
/// </summary>
public class AnimStateMachineAttack : AnimStateMachineSwitch<AttackAnimType>
{
   /************************************************************************/
   /* EXTERNAL MEMBERS - Other code uses these variables directly.         */
   /*                                                                      */
   /* NOTE Unity animator uses hashes to rapidly fetch animation states.   */
   /*      However, this program's objects access states from a section    */
   /*      of the standard dictionary; using the elements below.           */
   /************************************************************************/
   /// <summary>
   /// Attack animation states and corresponding animation type. 
   /// </summary>
   public static readonly Dictionary<int, AttackAnimType> STATES = new Dictionary<int, AttackAnimType>
   {
      { Animator.StringToHash( "Attack Normal" ), AttackAnimType.Normal },
      { Animator.StringToHash( "Attack Critical" ), AttackAnimType.Critical },
      { Animator.StringToHash( "Attack Enrage" ), AttackAnimType.Enraged },
      { Animator.StringToHash( "Attack Pierce" ), AttackAnimType.Pierce },
      { Animator.StringToHash( "Attack Shockwave" ), AttackAnimType.Shockwave },
      { Animator.StringToHash( "Attack Siege" ), AttackAnimType.Siege },
   };


   /// <summary>
   /// Override which gets a reference to the animation variable used to
   /// indicate the type of attack state to play.
   /// </summary>
   protected override int StateTypeParamHash{ get{ return PARAM_ATTACK_TYPE; } }

   /// <summary>
   /// Animator parameter hash for the [attack_type] variable. 
   /// </summary>
   static readonly int PARAM_ATTACK_TYPE = Animator.StringToHash( "attack_type" );


   /// <summary>
   /// Animator parameter hash for the [rotation] variable. 
   /// </summary>
   static readonly int PARAM_ROTATION = Animator.StringToHash( "rotation" );
   /// <summary>
   /// The rotation is captured on state enter and restored on exit, so rotation applied during the
   /// attack never persists.
   /// </summary>
   Quaternion m_rotation_initial = Quaternion.identity;
   Quaternion m_rotation_target = Quaternion.identity;
   /// <summary>
   /// Targets are queued by add_rotation_target and one is consumed per state enter. The capacity
   /// of 2 is only the starting size.
   /// </summary>
   List<Quaternion> m_rotation_targets = new List<Quaternion>(2);


   /// <summary>
   /// Called when animation starts, this method stores the initial
   /// rotation and takes the next queued rotation target.
   /// </summary>
   public override void OnStateEnter(
      Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
   {
      if( animator == null || WorldObject == null )
      {
         return;
      }

      m_rotation_initial        = WorldObject.LocalRotation;
      // With no queued target the blend heads toward identity, not toward the current rotation.
      m_rotation_target         = m_rotation_targets.Count > 0
         ? m_rotation_targets.pop() : Quaternion.identity;
   }


   /// <summary>
   /// Restores the initial rotation.
   /// </summary>
   public override void OnStateExit(
      Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
   {
      if( animator == null || WorldObject == null )
      {
         return;
      }

      // Restores the rotation captured on enter, undoing whatever the rotation curve applied.
      WorldObject.LocalRotation = m_rotation_initial;
   }


   /// <summary>
   /// Chooses which attack state to play when the state machine is entered.
   /// </summary>
   public override void OnStateMachineEnter(
      Animator animator, int state_machine_path_hash )
   {
      choose_state( animator );
   }


   /// <summary>
   /// Rotates the world object towards the target rotation.
   /// </summary>
   public override void OnStateUpdate(
      Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
   {
      // Check state.
      if( animator == null || WorldObject == null )
      {
         return;
      }

      // Calculate target.
      var lerp = animator.GetFloat( PARAM_ROTATION );
      // The rotation parameter is a blend factor: 0 gives the initial rotation and 1 the target.
      // It is unclamped, so 1.2 overshoots the target by 20%.
      WorldObject.LocalRotation = Quaternion.LerpUnclamped( m_rotation_initial, m_rotation_target, lerp );
   }


   /// <summary>
   /// Queues a rotation target for a following attack.
   /// </summary>
   public void add_rotation_target( Quaternion target )
   {
      m_rotation_targets.Add( target );
   }


   /// <summary>
   /// Chooses which attack animation to play in this instance.
   /// </summary>
   protected override AttackAnimType get_state_type()
   {
      // With no attack action the normal attack plays.
      var attack_action = WorldObject.CurrentAction as UnitActionAttack;
      if( attack_action == null )
      {
         return AttackAnimType.Normal;
      }

      // Priority is siege, then critical, then enraged. Each is chosen only if the controller
      // lists that state as valid; otherwise the next check runs.
      if( attack_action.IsSiege && is_valid_state( AttackAnimType.Siege ) )
      {
         return AttackAnimType.Siege;
      }

      if( attack_action.IsCritical && is_valid_state( AttackAnimType.Critical ) )
      {
         return AttackAnimType.Critical;
      }

      // WorldObject.Unit is read without a null check here.
      if( WorldObject.Unit.IsEnraged && is_valid_state( AttackAnimType.Enraged ) )
      {
         return AttackAnimType.Enraged;
      }

      return AttackAnimType.Normal;
   }
}
