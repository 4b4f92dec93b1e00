/*
 * Lets an animation event spawn a visual effect by index from a serialized list, at that entry's
 * spawn transform, through VisualEffectsManager. When the spawned effect asks to darken the
 * screen, the battle camera darkens around the spawn position for the effect's lifespan.
 */
using UnityEngine;

using System.Collections.Generic;

public class AnimEventVisualEffect : MonoBehaviour
{
   [System.Serializable]
   public class AnimEventDefinitionVisualEffect
   {
      [SerializeField]  public Transform                    m_visual_effect_spawn_transform;
      /// <summary>
      /// Entries left as Invalid are skipped by play_anim_event_visual_effect.
      /// </summary>
      [SerializeField]  public VisualEffectAnimEventType    m_visual_effect = VisualEffectAnimEventType.Invalid;
   }

   [SerializeField] List<AnimEventDefinitionVisualEffect> m_visual_effect_definition = new List<AnimEventDefinitionVisualEffect>();

   public void play_anim_event_visual_effect( int index )
   {
      if( m_visual_effect_definition.Count == 0 )
      {
         return;
      }

      if( !index.within( 0, m_visual_effect_definition.Count ) )
      {
         return;
      }

      AnimEventDefinitionVisualEffect effect_definition = m_visual_effect_definition[ index ];

      if( effect_definition == null )
      {
         return;
      }

      if( effect_definition.m_visual_effect == VisualEffectAnimEventType.Invalid )
      {
         return;
      }

      // A missing spawn transform falls back to this component's transform and is stored back into
      // the entry, so later calls reuse it.
      if( effect_definition.m_visual_effect_spawn_transform == null )
      {
         effect_definition.m_visual_effect_spawn_transform = transform;
      }

      VisualEffectBase fx = VisualEffectsManager.Instance.spawn_visual_effect( effect_definition.m_visual_effect, effect_definition.m_visual_effect_spawn_transform.position );

      if( fx != null && fx.DarkenScreen )
      {
         BattleCameraController.Instance.darken_screen_at_world_position( fx.LifeSpan, effect_definition.m_visual_effect_spawn_transform.position );
      }
   }
}
