/*
 * Animation-event hook that vibrates the handheld device unless Main.VibrationOn is false.
 */
using UnityEngine;


public class AnimEventHandheldVibrate : MonoBehaviour
{
   public void handheld_vibrate()
   {
      if( !Main.VibrationOn )
      {
         return;
      }      
      
      Handheld.Vibrate();
   }
   
}
