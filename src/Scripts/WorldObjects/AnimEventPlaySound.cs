using UnityEngine;


public class AnimEventPlaySound : MonoBehaviour
{
   // Reference set from every instance of attack.
   public WorldObjectBase WorldObject{ get; set; }


   /// <summary>
   /// Nothing happens until WorldObject is set. The index is passed on unchecked.
   /// </summary>
   public void play_sound( int index )
   {
      if( WorldObject != null )
      {
         WorldObject.play_sound( index );
      }
   }
}
