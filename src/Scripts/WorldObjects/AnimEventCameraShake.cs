/*
 * Lets an animation event trigger one of a serialized list of camera shakes by index through the
 * CameraShaker singleton.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class AnimEventCameraShake : MonoBehaviour
{
   [SerializeField] List<CameraShakeDefinition> m_camera_shake_definitions = new List<CameraShakeDefinition>();

   public void camera_shake( int index )
   {
      if( m_camera_shake_definitions.Count == 0 )
      {
         return;
      }

      // Indices that within rejects against the list count are ignored rather than thrown on.
      if( !index.within( 0, m_camera_shake_definitions.Count ) )
      {
         return;
      }

      CameraShaker.Instance.shake( m_camera_shake_definitions[ index ] );
   }
}
