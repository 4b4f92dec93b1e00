using UnityEngine;


/// <summary>
/// Runs in edit mode as well, so the lookups below also work in the editor.
/// </summary>
[ExecuteInEditMode]
public class WorldObjectViewer : MonoBehaviour
{
   #region WorldObject property

   WorldObjectBase m_world_object;

   [SerializeField]
   EditMode m_edit_mode;
   

   /// the owner of the world object
   public BattlePlayerType OwnerType
   {
      // Reports Invalid when there is no world object on this game object.
      get { return WorldObject != null ? WorldObject.OwnerType : BattlePlayerType.Invalid; }

      set
      {
         if( WorldObject != null )
         {
         }
      }
   }

   public EditMode EditMode
   {
      get{ return m_edit_mode; }
      set{ m_edit_mode = value; }
   }


   /// can return null but is never expected to because it is 
   /// part of the WorldObject prefab
   public WorldObjectBase WorldObject
   {
      get
      {
         // Cached on first access. A destroyed Unity component compares equal to null, so the
         // lookup is retried.
         if( m_world_object == null )
         {
            m_world_object = GetComponent<WorldObjectBase>();
         }

         return m_world_object;
      }
   }


   public WorldObjectProjectile WorldObjectProjectile
   {
      // Null when the world object is not a projectile.
      get{ return WorldObject as WorldObjectProjectile; }
   }


   public WorldObjectUnit WorldObjectUnit
   {
      get{ return WorldObject as WorldObjectUnit; }
   }

   #endregion
}
