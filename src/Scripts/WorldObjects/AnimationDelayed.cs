using UnityEngine;

/// This class can handle a delayed animation and also a repeating one.
public class AnimationDelayed : MonoBehaviour
{
   [SerializeField] Animation m_animation;
   [SerializeField] float m_delay_min;
   [SerializeField] float m_delay_max;
   [SerializeField] bool m_random_repeat;


   /// The animation that will be played after the delay.
   /// If random repeat is on, the animation is set to play once and 
   /// after the clip length plus the delay it is scheduled again, 
   /// until the object is set off    
   public Animation Animation
   {
      get{ return m_animation; }
   }


   void play_delayed_animation()
   {
      if( m_animation == null )
      {
         return;
      }

      // When both delays are zero the animation never plays, not just the delay.
      if( m_delay_min == 0 && m_delay_max == 0 )
      {
         return;
      }

      UIHelper.reset( m_animation );
      var delay = UnityEngine.Random.Range( m_delay_min, m_delay_max );

      GameHelper.wait_to_call( this, ()=>
      {
         m_animation.Play();
      }, delay );

      if( m_random_repeat )
      {
         m_animation.wrapMode = WrapMode.Once;
         // The next round comes after the delay plus the clip length. For example, a 2 s delay and
         // a 1.5 s clip reschedule it 3.5 s later, and that call draws a fresh delay.
         GameHelper.wait_to_call( this, play_delayed_animation, delay + m_animation.clip.length );
      }
   }


   public void OnEnable()
   {
      play_delayed_animation();
   }
}
