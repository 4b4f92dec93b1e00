/*
 * Relay methods meant to be called as animation events, each forwarding to the WorldObjectUnit
 * assigned to WorldObject and doing nothing while it is unset. Most pass straight through, but
 * deal_damage chains two calls.
 */
using UnityEngine;


public class AnimEventAttack : MonoBehaviour
{
   // Reference set from every instance of attack.
   public WorldObjectUnit WorldObject{ get; set; }


   public void deal_damage()
   {
      if( WorldObject != null )
      {
         // Contact is triggered first, then the pending event runs with a null argument, both in
         // the same call.
         WorldObject.trigger_attack_contact();
         WorldObject.perform_pending_event(null);
      }
   }


   public void perform_pending_event()
   {
      if( WorldObject != null )
      {
         WorldObject.perform_pending_event(null);
      }
   }


   public void launch_projectile()
   {
      if( WorldObject != null )
      {
         WorldObject.launch_projectile();
      }
   }


   public void pause_animation( float pause_duration )
   {
      if( WorldObject != null )
      {
         WorldObject.pause_animation( pause_duration );
      }
   }


   public void trigger_critical_strike( float pause_duration )
   {
      if( WorldObject != null )
      {
         WorldObject.trigger_critical_strike( pause_duration );
      }
   }


   public void trigger_death( float ramp_duration )
   {
      if( WorldObject != null )
      {
         WorldObject.trigger_death_sequence( ramp_duration );
      }
   }   
}
