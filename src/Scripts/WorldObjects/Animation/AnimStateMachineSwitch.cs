using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Base game object behaviour animation state machine with logic
/// for switching between child states based on internal states.
/// </summary>
public abstract class AnimStateMachineSwitch<T> : StateMachineBehaviour
   where T : struct, System.IConvertible
{
   /// <summary>
   /// The animation type state that this game state maps to. 
   /// </summary>
   [SerializeField] List<T> m_valid_states;


   /// <summary>
   /// Reference to parent world object. 
   /// </summary>
   public WorldObjectUnit WorldObject{ get; set; }


   /// <summary>
   /// Gets a reference to the animation variable used to indicate the
   /// type of state to play for this behaviour.
   /// </summary>
   protected abstract int StateTypeParamHash{ get; }


   /// <summary>
   /// Calls are removed from builds without UNITY_EDITOR, including evaluation of their arguments.
   /// </summary>
   [System.Diagnostics.Conditional("UNITY_EDITOR")]
   public void editor_set_valid_states( List<T> states )
   {
      m_valid_states = states;
   }


   /// <summary>
   /// Test if the game object's state is set to the given value.
   /// </summary>
   public bool is_valid_state( T state_type )
   {
      // A null list, for example one never serialized, means no state is valid.
      return m_valid_states != null && m_valid_states.Contains( state_type );
   }


   /// <summary>
   /// Updates the animation method parameter so that the animation state
   /// is correctly representative of the corresponding unit object's
   /// variation.
   /// </summary>
   protected void choose_state( Animator animator )
   {
      var state_type = get_state_type();
      // The enum's numeric value is written to the animator integer, so enum values must match the
      // controller's transition conditions.
      animator.SetInteger( StateTypeParamHash, System.Convert.ToInt32( state_type ) );
   }


   /// <summary>
   /// Abstract method that returns the state variation corresponding to
   /// what the world object state is.
   /// </summary>
   protected abstract T get_state_type();
}
