/*
 * Dims the battle's main light for a requested time while keeping chosen board objects out of the
 * dimming by moving them onto another layer. The screen and world entry points convert points to
 * board cells, the board entry point looks up the object on each cell, and all of them end in
 * darken_screen. darken_screen either lengthens a darkening that is already running or starts one
 * coroutine. That coroutine fades the light down, waits until the shared outro start time has
 * passed, fades back and returns the objects to the units layer. undarken_screen and OnDisable
 * shorten or reset that shared time.
 */
using UnityEngine;
using System.Collections;
using SRF;
using System.Collections.Generic;

public class BattleCameraController : MonoBehaviourSingleton<BattleCameraController>
{
    //---------------------------------------------------------------------
    // Members - Inspector
    //---------------------------------------------------------------------
    [SerializeField] private Light m_light_main;
    [SerializeField] private float m_default_light_intensity = 1.3f;
    [SerializeField] private float m_darken_light_intensity;

    [SerializeField] private float m_darken_intro_duration = 0.25f;
    [SerializeField] private float m_darken_outro_duration = 0.25f;


    //---------------------------------------------------------------------
    // Members - Runtime
    //---------------------------------------------------------------------
    private Coroutine m_darken_coroutine;
    /// <summary>
    /// Absolute Time.time at which the fade back begins. darken_screen can push it later and
    /// undarken_screen can pull it earlier, and the coroutine's wait checks it every frame.
    /// </summary>
    private float m_darken_outro_start_time;
    /// <summary>
    /// Objects moved onto the IgnoreMain layer for the current darkening. The coroutine and
    /// OnDisable move them back to the Units layer.
    /// </summary>
    private List<WorldObjectBase> m_ignore_darkness_units = new List<WorldObjectBase>();

    public void darken_screen_at_screen_position(float duration, params Vector3[] positions)
    {
        if (gameObject.activeSelf == false)
            return;
        
        IntVector2[] board_positions = new IntVector2[positions.Length];
        for (int position_index = 0; position_index < positions.Length; position_index++)
        {
            board_positions[position_index] = BoardManager.Instance.screen_to_board(positions[position_index]);
        }

        darken_screen_at_board_position(duration, board_positions);
    }

    public void darken_screen_at_world_position(float duration, params Vector3[] positions)
    {
        if (gameObject.activeSelf == false)
            return;

        IntVector2[] board_positions = new IntVector2[positions.Length];
        for(int position_index = 0; position_index < positions.Length; position_index++)
        {
            board_positions[position_index] = BoardManager.Instance.world_to_board(positions[position_index]);
        }

        darken_screen_at_board_position(duration, board_positions);
    }

    public void darken_screen_at_board_position(float duration, params IntVector2[] board_positions)
    {
        if (gameObject.activeSelf == false)
            return;

        WorldObjectBase[] world_objects = new WorldObjectBase[board_positions.Length];
        for (int position_index = 0; position_index < board_positions.Length; position_index++)
        {
            // A null result is allowed here, because darken_screen skips null entries and those
            // cells simply get no exception from the dimming.
            world_objects[position_index] = WorldObjectManager.Instance.get_world_object(board_positions[position_index]);
        }

        darken_screen(duration, world_objects);
    }

    public void darken_screen(float duration, params WorldObjectBase[] world_objects)
    {
        if (gameObject.activeSelf == false)
            return;

        if(m_ignore_darkness_units.Count > 0)
        {
            // Removes entries whose objects were destroyed, since Unity's overloaded null check is
            // true for destroyed objects.
            m_ignore_darkness_units.RemoveAll(x => x == null);
        }

        if (world_objects != null && world_objects.Length > 0)
        {
            for (int world_object_index = 0; world_object_index < world_objects.Length; world_object_index++)
            {
                if (world_objects[world_object_index] != null)
                {
                    NGUITools.SetLayer(world_objects[world_object_index].gameObject, LayerDefinitions.IgnoreMain);
                    m_ignore_darkness_units.Add(world_objects[world_object_index]);
                }
            }
        }

        // extend duration
        float new_duration = Time.time + duration;

        // A running coroutine whose outro start is still ahead is fading in or holding, so only
        // the end time may grow. At Time.time 10 with duration 2 it ends at 12. A call at 11 with
        // duration 0.5 gives 11.5 and changes nothing, while duration 3 moves the end to 14.
        if (m_darken_coroutine != null && m_darken_outro_start_time >= Time.time)
        {
            // refresh duration
            if (new_duration > m_darken_outro_start_time)
                m_darken_outro_start_time = new_duration;

            // nothing new to do
            return;
        }

        // outro already running, restart darkness from current intensity
        if (m_darken_coroutine != null)
            StopCoroutine(m_darken_coroutine);

        // start new crazy
        m_darken_outro_start_time = new_duration;
        // Reaching this point means no coroutine is running or the old one is already fading back.
        // In the second case it was stopped above, so the new coroutine fades down from whatever
        // intensity the light has now.
        m_darken_coroutine = StartCoroutine(darken_coroutine());
    }

    public void undarken_screen()
    {
        // Setting the outro start to now lets the coroutine's wait end on its next check, which
        // needs Time.time to be strictly past this value. A time that has already passed is left
        // as it is.
        if (m_darken_outro_start_time > Time.time)
            m_darken_outro_start_time = Time.time;
    }

    private IEnumerator darken_coroutine()
    {
        // time virtual camera goes to full darkness
        float lerp_start = m_light_main.intensity;
        float intro_start = Time.time;
        float t = 0f;
        // If m_darken_intro_duration is zero or less, this loop never runs and the intensity jumps
        // straight to the darkened value below.
        while (Time.time < intro_start + m_darken_intro_duration)
        {
            // t runs from 0 to 1 over the intro. At 0.125 seconds into a 0.25 second intro, t is
            // 0.5 and the intensity sits midway between the starting value and
            // m_darken_light_intensity.
            t = Mathf.Clamp01((Time.time - intro_start) / m_darken_intro_duration);
            m_light_main.intensity = Mathf.Lerp(lerp_start, m_darken_light_intensity, t);

            yield return null;
        }
        // set darken at the end anyway, just to be sure
        m_light_main.intensity = m_darken_light_intensity;

        // wait
        yield return new WaitUntil(delegate() 
        {
            return m_darken_outro_start_time < Time.time;
        });

        // The fade back starts from the light's actual intensity, not from an assumed darkened
        // value.
        t = 0f; lerp_start = m_light_main.intensity;

        // time for virtual camera to go back to initial color
        float outro_start = Time.time;
        while (Time.time < outro_start + m_darken_outro_duration)
        {
            t = Mathf.Clamp01((Time.time - outro_start) / m_darken_outro_duration);
            m_light_main.intensity = Mathf.Lerp(lerp_start, m_default_light_intensity, t);

            yield return null;
        }
        // set default light intensity at the end anyway
        m_light_main.intensity = m_default_light_intensity;

        // Objects go back to the Units layer only after the light has reached its default
        // intensity. Entries destroyed in the meantime are skipped.
        if (m_ignore_darkness_units.Count > 0)
        {
            foreach (WorldObjectBase units in m_ignore_darkness_units)
            {
                if (units != null)
                {
                    NGUITools.SetLayer(units.gameObject, LayerDefinitions.Units);
                }
            }
        }

        // Clearing the handle tells darken_screen that its next call must start a fresh coroutine
        // instead of extending this one.
        m_darken_coroutine = null;
    }

    private void OnEnable()
    {
        // Each enable starts from the default intensity, so a darkening cut short by a disable
        // does not leave the light dim.
        m_light_main.intensity = m_default_light_intensity;
    }

    private void OnDisable()
    {
        // Resetting the handle and end time makes the next darken_screen after re-enabling start a
        // new coroutine instead of trying to extend one. Every recorded object is then returned to
        // the units layer.
        m_darken_coroutine = null;
        m_darken_outro_start_time = 0f;

        for (int index = 0; index < m_ignore_darkness_units.Count; index++)
        {
            if (m_ignore_darkness_units[index] != null)
            {
                NGUITools.SetLayer(m_ignore_darkness_units[index].gameObject, LayerDefinitions.Units);
            }
        }

        m_ignore_darkness_units.Clear();
    }

    private void Awake()
    {
        // Registers this instance as the singleton that callers reach through Instance.
        MonoBehaviourSingleton<BattleCameraController>.Instance = this;
    }
}
