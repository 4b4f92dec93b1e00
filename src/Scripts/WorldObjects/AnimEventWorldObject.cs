/*
 * Animation-event relays that forward camera shakes, renderer visibility and visual effect start
 * and stop to the assigned WorldObjectBase, doing nothing while it is unset.
 */
using UnityEngine;


public class AnimEventWorldObject : MonoBehaviour
{
   // Reference set from every instance of attack.
   public WorldObjectBase WorldObject{ get; set; }


   public void camera_shake( int index )
   {
      if( WorldObject != null )
      {
         WorldObject.camera_shake( index );
      }
   }


   public void hide_renderers()
   {
      if( WorldObject != null )
      {
         WorldObject.toggle_renderers( false );
      }
   }


   public void show_renderers()
   {
      if( WorldObject != null )
      {
         WorldObject.toggle_renderers( true );
      }
   }


   public void spawn_visual_effect( int index )
   {
      if( WorldObject != null )
      {
         VisualEffectBase fx = WorldObject.spawn_visual_effect( index );

         // Unlike AnimEventVisualEffect, the darkening here is centred on the world object rather
         // than on a position, and it lasts for the effect's lifespan.
         if( fx != null && fx.DarkenScreen )
         {
            BattleCameraController.Instance.darken_screen( fx.LifeSpan, WorldObject );
         }
      }
   }


   public void stop_visual_effect( int index )
   {
      if( WorldObject != null )
      {
         WorldObject.stop_visual_effect( index );
      }
   }
}
