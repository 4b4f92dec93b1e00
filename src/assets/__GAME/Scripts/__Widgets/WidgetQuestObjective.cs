/*
 * Shows one quest objective with its icon, description, progress text and a bar that animates from
 * the progress last seen to the current progress. populate records the current progress as seen,
 * sets the bar to the old fraction and calls refresh. refresh toggles the complete and incomplete
 * displays and starts fill_progress_bar_coroutine, which raises the bar at m_progress_fill_speed
 * per second. Once current progress meets the target, the coroutine marks the objective finished
 * and refreshes again; that second refresh stops at fill_progress_bar because IsFinished is now
 * set.
 */
using UnityEngine;
using System.Collections;

public class WidgetQuestObjective : MonoBehaviour
{
   [SerializeField] private GameObject m_display_complete;
   [SerializeField] private GameObject m_display_incomplete;
   [SerializeField] private WidgetIcon2D m_icon;
   [SerializeField] private UILabel m_label_description;
   [SerializeField] private UILabel m_label_progress;
   [SerializeField] private UIProgressBar m_progress_bar;
    [SerializeField] private float m_progress_fill_speed = 0.1f;

    public bool IsFinished { get; private set; }
   public QuestObjective Objective { get; private set; }

   public void fill_progress_bar()
   {
      if (IsFinished)
      {
         return;
      }
      StopAllCoroutines();
      StartCoroutine(fill_progress_bar_coroutine());
   }

   public void populate(QuestObjective objective)
   {
      if (objective != null && Objective == objective)
      {
         refresh();
      }
      Objective = objective;
      if (Objective == null)
      {
         NGUITools.SetActive(gameObject, false);
         return;
      }
      int progress_last_seen = Mathf.Max(Objective.ProgressLastSeen, 0);
      Objective.ProgressLastSeen = Objective.Current;
      // The finished state is shown straight away only if the target had already been seen;
      // otherwise the bar first animates up to it.
      IsFinished = Objective.IsFinished && progress_last_seen >= Objective.Target;
      m_icon.change_sprite(Objective.Sprite);
      m_label_description.text = Objective.DisplayName;
      m_progress_bar.value = get_fill_amount(progress_last_seen);
      refresh();
   }

   public void refresh()
   {
      if (Objective == null)
      {
         return;
      }
      NGUITools.SetActive(m_display_complete, IsFinished);
      NGUITools.SetActive(m_display_incomplete, !IsFinished);
      m_label_progress.text = StringDefinitions.build_progress(Objective.Current, Objective.Target);
      fill_progress_bar();
   }

   private float get_fill_amount(double progress)
   {
      return (float)progress / Objective.Target;
   }

   private IEnumerator fill_progress_bar_coroutine()
   {
      float target_fill = get_fill_amount(Objective.Current);
      // The bar only moves upward, and the loop is skipped if the bar already meets the target
      // fill. Example: with a fill speed of 0.1, last seen 2, current 5 and target 10, the bar
      // moves from 0.2 to 0.5 in about 3 s.
      while (m_progress_bar.value < target_fill)
      {
         yield return null;
            m_progress_bar.value += m_progress_fill_speed * Time.deltaTime;
      }
      IsFinished = Objective.Current >= Objective.Target;
      if (IsFinished)
      {
         refresh();
      }
   }
}
