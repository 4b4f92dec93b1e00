using System;
using UnityEngine;


//-----------------------------------------------------------
/// <summary>
/// This is the base class for all behaviour animation state machines for both the
/// hero and non-hero models. It contains very high-level code that is universal
/// across all subclasses. 
/// @ NOTE: ABSOLUTELY, DO NOT ADD ANY UNIT SPECIFIC CODE TO THIS CLASS.
/// </summary>
//-----------------------------------------------------------
public class AnimStateMachineBase : StateMachineBehaviour
{
   //-----------------------------------------------------------
   /// <summary>
   /// Reference to parent world object.
   /// </summary>
   //-----------------------------------------------------------
   public WorldObjectBase WorldObject{ get; set; }


   //-----------------------------------------------------------
   /// <summary>
   /// Callback that is fired whenever a new state has been entered.
   /// The callback provides the info of the state entered.
   /// </summary>
   //-----------------------------------------------------------
   public Action< AnimatorStateInfo > StateEnterCallback{ get; set; }


   //-----------------------------------------------------------
   /// <summary>
   /// Callback that is fired whenever a state has been exited.
   /// The callback provides the info of the state exited.
   /// </summary>
   //-----------------------------------------------------------
   public Action< AnimatorStateInfo > StateExitCallback{ get; set; }


   //-----------------------------------------------------------
   /// <summary>
   /// If a callback is register this method will call it whenever
   /// a new state has been entered.
   /// </summary>
   //-----------------------------------------------------------
   public override void OnStateEnter( Animator animator, AnimatorStateInfo state_info, int layer_index )
   {
      // Callbacks are optional. With none assigned, entering a state has no effect. Listeners
      // receive only the state info, not the animator or the layer index, so they can identify the
      // state only through its hashes.
      if( StateEnterCallback != null )
      {
         StateEnterCallback( state_info );
      }
   }


   //-----------------------------------------------------------
   /// <summary>
   /// If a callback is register this method will call it whenever
   /// a new state has been exited.
   /// </summary>
   //-----------------------------------------------------------
   public override void OnStateExit( Animator animator, AnimatorStateInfo state_info, int layer_index )
   {
      // Mirrors OnStateEnter. With no exit callback assigned, leaving a state does nothing. The
      // exit callback can be assigned independently of the enter callback.
      if( StateExitCallback != null )
      {
         StateExitCallback( state_info );
      }
   }
}
