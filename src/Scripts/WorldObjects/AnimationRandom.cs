/*
 * Plays weighted random clips from serialized branches on a legacy Animation component. Each call
 * either continues the current branch or picks a new one and queues a cross-fade to it, then
 * schedules itself again after the branch delay plus the clip length. A branch can hold for extra
 * calls through its loop count and can be kept from following itself. Pause listeners, subscribed
 * while the component is enabled, freeze the current state's speed during a world pause when the
 * component is not set to run through it.
 */
using UnityEngine;
using System;
using System.Linq;


/// This class use to play a simple animation at the start and then randomly play
/// all the other animations.
public class AnimationRandom : MonoBehaviour
{
   [Serializable]
   public class AnimationBranch : IWeightedObject
   {
      [SerializeField] AnimationClip m_clip;
      [SerializeField] float m_cross_fade;
      [SerializeField] float m_delay_min;
      [SerializeField] float m_delay_max;
      [SerializeField] int m_weight;
      [SerializeField] int m_loops_min;
      [SerializeField] bool m_can_repeat;
      [SerializeField] AnimationBlendMode m_blend_mode;


      public int LoopsRemaining{ get; set; }
      public AnimationClip AnimationClip{ get{ return m_clip; } }
      public float CrossFade{ get{ return m_cross_fade; } }
      /// <summary>
      /// Returns m_delay_min when the max is not above the min, so 2 and 2 gives 2; otherwise it
      /// returns a random value between them, so 1 and 3 gives something from 1 to 3.
      /// </summary>
      public float Delay{ get{ return m_delay_max <= m_delay_min ? m_delay_min : UnityEngine.Random.Range( m_delay_min, m_delay_max ); } }
      public int Weight{ get{ return m_weight; } }
      public int LoopMin{ get{ return m_loops_min; } }
      public bool CanRepeat{ get{ return m_can_repeat; } }
      public AnimationBlendMode BlendMode{ get{ return m_blend_mode; } }
   }

   [SerializeField] Animation m_animation;
   [SerializeField] AnimationBranch[] m_branches;
   [SerializeField] int m_layer;
   [SerializeField] bool m_play_on_enable = true;
   [SerializeField] bool m_play_while_world_paused = true;
   AnimationBranch m_current_branch;
   AnimationState m_animation_state;


   public void play_random_animation()
   {
      if( m_animation == null )
      {
         return;
      }

      // Play the branch's looping animation.
      if( m_current_branch != null && m_current_branch.LoopsRemaining > 0 )
      {
         // LoopsRemaining is reset to LoopMin on selection. With LoopMin 2, the branch stays for
         // two further calls (2 to 1, then 1 to 0), and a new branch is picked on the third. No
         // new cross-fade is queued while it stays.
         --m_current_branch.LoopsRemaining;
      }

      // Pick a new branch.
      else
      {
         // Try to pick a new branch different from the current branch.
         if( m_current_branch != null && !m_current_branch.CanRepeat )
         {
            // Excluding the current branch before the weighted pick keeps a non-repeating branch
            // from following itself. The fallback to the full array covers a null result from the
            // filtered pick.
            m_current_branch = Array.FindAll( m_branches, x=>x!=m_current_branch )
               .get_random_weighted_entry() ?? m_branches.get_random_weighted_entry();
         }

         // None found, or repeating branches are allowed, pick any branch.
         else
         {
            m_current_branch = m_branches.get_random_weighted_entry();
         }

         m_animation_state = m_animation[m_current_branch.AnimationClip.name];
         m_animation_state.layer = m_layer;
         m_animation_state.blendMode = m_current_branch.BlendMode;
         m_current_branch.LoopsRemaining = m_current_branch.LoopMin;

         // The returned state is kept so that the pause listeners change the speed of the queued
         // state.
         m_animation_state = m_animation.CrossFadeQueued( m_current_branch.AnimationClip.name, m_current_branch.CrossFade );
      }

      // For example, a delay of 2 with a 1.5 second clip schedules the next call after 3.5
      // seconds.
      var delay = m_current_branch.Delay + m_current_branch.AnimationClip.length;

      // Repeat.
      if( m_play_while_world_paused )
      {
         GameHelper.wait_to_call( this, play_random_animation, delay );
      }

      // Don't repeat while paused.
      else
      {
         GameHelperTacticz.wait_while_paused( this, play_random_animation, delay );
      }
   }


   public void stop()
   {
      this.StopAllCoroutines();
      m_current_branch = null;
      m_animation_state = null;
   }


   void on_world_pause_listener()
   {
      if( m_play_while_world_paused || !gameObject.activeInHierarchy || m_animation_state == null )
      {
         return;
      }

      m_animation_state.speed = 0.0f;
   }
  

   void on_world_unpause_listener()
   {
      if( m_play_while_world_paused || !gameObject.activeInHierarchy || m_animation_state == null )
      {
         return;
      }

      m_animation_state.speed = 1.0f;
   }


   void add_listeners()
   {
      Main.on_world_pause_event += on_world_pause_listener;
      Main.on_world_unpause_event += on_world_unpause_listener;
   }


   void remove_listeners()
   {
      Main.on_world_pause_event -= on_world_pause_listener;
      Main.on_world_unpause_event -= on_world_unpause_listener;
   }
   

   // Unity Events.

   void OnEnable()
   {
      add_listeners();

      if( m_play_on_enable )
      {
         play_random_animation();
      }
   }


   void OnDisable()
   {
      remove_listeners();
   }
}
