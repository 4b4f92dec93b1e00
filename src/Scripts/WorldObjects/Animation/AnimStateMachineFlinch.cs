using UnityEngine;
using System.Collections.Generic;
using System.Linq;


/// <summary>
/// Picks the flinch variant when the flinch sub-state machine is entered and writes it to the
/// flinch_type animator parameter.
/// </summary>
public class AnimStateMachineFlinch : AnimStateMachineSwitch<FlinchAnimType>
{
   /************************************************************************/
   /* EXTERNAL MEMBERS - Other code uses these variables directly.         */
   /*                                                                      */
   /* NOTE Unity animator uses hashes to rapidly fetch animation states.   */
   /*      However, this program's objects access states from a section    */
   /*      of the standard dictionary; using the elements below.           */
   /************************************************************************/
   /// <summary>
   /// Flinch animation states and corresponding animation type. 
   /// </summary>
   public static readonly Dictionary<int, FlinchAnimType> STATES = new Dictionary<int, FlinchAnimType>
   {
      { Animator.StringToHash( "Flinch Normal" ), FlinchAnimType.Normal },
      { Animator.StringToHash( "Flinch Enrage" ), FlinchAnimType.Enrage },
   };


   /// <summary>
   /// Override which gets a reference to the animation variable used to
   /// indicate the type of flinch state to play.
   /// </summary>
   protected override int StateTypeParamHash{ get{ return PARAM_FLINCH_TYPE; } }


   /// <summary>
   /// Animator parameter hash for the [flinch_type] variable. 
   /// </summary>
   static readonly int PARAM_FLINCH_TYPE = Animator.StringToHash( "flinch_type" );


   /// <summary>
   /// Chooses which flinch state to play when the state machine is entered.
   /// </summary>
   public override void OnStateMachineEnter(
      Animator animator, int state_machine_path_hash )
   {
      choose_state( animator );
   }


   /// <summary>
   /// Chooses which flinch animation to play in this instance.
   /// </summary>
   protected override FlinchAnimType get_state_type()
   {
      // Without a world object or unit there is nothing to inspect, so the normal flinch is used.
      if( WorldObject == null || WorldObject.Unit == null )
      {
         return FlinchAnimType.Normal;
      }

      // Use enraged state if enraged.
      if( is_valid_state( FlinchAnimType.Enrage ) && !WorldObject.WillDie )
      {
         // The enrage flinch plays only when exactly one enrage action is queued; none or several
         // give the normal flinch. Units that will die always get the normal flinch.
         if( WorldObject.Unit.ActionQueue.Count( x=>x is UnitActionEnrage ) == 1 )
         {
            return FlinchAnimType.Enrage;
         }
      }

      return FlinchAnimType.Normal;
   }
}
