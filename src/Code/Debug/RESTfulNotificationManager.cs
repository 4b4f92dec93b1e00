/*
 * Polls the server for notification flags on a fixed interval and turns each response into a set
 * of bit flags that is broadcast to listeners. setup must run first: it builds the wait conditions
 * and subscribes to the server data load and shutdown events, and the load listener is what starts
 * the polling coroutine. Each poll sends the shared REQUEST_DATA dictionary, whose per-subsystem
 * timestamps timestamp_notification moves forward, and waits for its response before the next
 * cycle. The response handler merges the flags requested through force_poll with the subsystems
 * whose entry asks for a poll, then raises on_get_restful_notifications_event and keeps that data
 * for LastNotificationsEventData.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This struct is passed with the on_get_restful_notifications_event, contains the current state of notifications.
/// Currently only has the enum for which messages are active.
/// </summary>
public struct RESTfulNotificationsEventData
{
    /// <summary>
    /// Bit flags, one per subsystem with pending notifications, and several can be set at once.
    /// </summary>
    public RESTfulNotificationTypes Notifications;

    /// <summary>
    /// True only when every bit of the argument is set, so a combined argument needs all of its
    /// flags; passing None is always true, since any value masked with zero equals zero.
    /// </summary>
    public bool has_notification(RESTfulNotificationTypes notification)
    {
        return (Notifications & notification) == notification;
    }
}

/// <summary>
/// This class manages polling the server for notification updates and processing them if it is time to do so.
/// </summary>
public class RESTfulNotificationManager : MonoBehaviourSingleton<RESTfulNotificationManager>
{
    /// <summary>
    /// Request keys for the per-subsystem timestamps sent with every poll, each mapped to a value
    /// in REQUEST_DATA.
    /// </summary>
    public const string KEY_ACHIEVEMENTS = "achievements";
    public const string KEY_CHESTS = "chests";
    public const string KEY_CLAN_BATTLES = "clan_battles";
    public const string KEY_CLAN_DONATIONS = "clan_donations";
    public const string KEY_CLAN_MESSAGES = "clan_messages";
    public const string KEY_CLAN_REQUESTS = "clan_requests";
    public const string KEY_CLAN_STANDING = "clan_standing";
    public const string KEY_DEVELOPER_MESSAGES = "developer_messages";
    public const string KEY_EXTERNAL_REWARDS = "external_rewards";
    public const string KEY_INBOX_MESSAGES = "inbox_messages";
    public const string KEY_SHOP = "shop";

    /// <summary>
    /// Response keys: each changed or available name is an entry read from the notifications
    /// dictionary, poll_route is the boolean read inside each entry, and notifications is the
    /// dictionary the response must carry.
    /// </summary>
    public const string KEY_ACHIEVEMENTS_CHANGED = "achievements_changed";
    public const string KEY_CHEST_INFO_CHANGED = "chest_info_changed";
    public const string KEY_CLAN_BATTLES_CHANGED = "clan_battles_changed";
    public const string KEY_CLAN_DONATIONS_AVAILABLE = "clan_donations_available";
    public const string KEY_CLAN_MESSAGES_CHANGED = "clan_messages_changed";
    public const string KEY_CLAN_REQUESTS_CHANGED = "clan_requests_changed";
    public const string KEY_CLAN_STANDING_CHANGED = "clan_standing_changed";
    public const string KEY_DEVELOPER_MESSAGES_AVAILABLE = "developer_messages_available";
    public const string KEY_EXTERNAL_REWARDS_AVAILABLE = "external_rewards_available";
    public const string KEY_INBOX_MESSAGES_AVAILABLE = "inbox_messages_available";
    public const string KEY_LAST_POLLED = "last_polled";
    public const string KEY_NOTIFICATIONS = "notifications";
    public const string KEY_POLL_ROUTE = "poll_route";
    public const string KEY_SHOP_INFO_CHANGED = "shop_info_changed";

    /// <summary>
    /// Raised only from the poll response handler, and only with a non-empty flag set.
    /// </summary>
    public static event System.Action<RESTfulNotificationsEventData> on_get_restful_notifications_event = null;
    
    /// <summary>
    /// Holds the last data passed to the event, and stays at the default None flags until the first
    /// event fires.
    /// </summary>
    public RESTfulNotificationsEventData LastNotificationsEventData
    {
        get { return m_last_notifications_event_data; }
    }

    private const int POLL_SECONDS = 5;
    /// <summary>
    /// One WaitForSeconds instance is reused for every poll, so each cycle waits at least five
    /// seconds before the battle and response waits.
    /// </summary>
    private static readonly WaitForSeconds POLL_YIELD = new WaitForSeconds(POLL_SECONDS);

    /// <summary>
    /// Every subsystem starts at the timestamp "0", so polls send zero for a subsystem until
    /// timestamp_notification records a server time for it.
    /// </summary>
    public RESTfulNotificationManager()
    {
        REQUEST_DATA = new Dictionary<string, object>();

        REQUEST_DATA[KEY_ACHIEVEMENTS] = "0";
        REQUEST_DATA[KEY_CHESTS] = "0";
        REQUEST_DATA[KEY_CLAN_BATTLES] = "0";
        REQUEST_DATA[KEY_CLAN_DONATIONS] = "0";
        REQUEST_DATA[KEY_CLAN_MESSAGES] = "0";
        REQUEST_DATA[KEY_CLAN_REQUESTS] = "0";
        REQUEST_DATA[KEY_CLAN_STANDING] = "0";
        REQUEST_DATA[KEY_DEVELOPER_MESSAGES] = "0";
        REQUEST_DATA[KEY_EXTERNAL_REWARDS] = "0";
        REQUEST_DATA[KEY_INBOX_MESSAGES] = "0";
        REQUEST_DATA[KEY_SHOP] = "0";
    }

    /// <summary>
    /// Must run before server data is loaded, because only the load listener subscribed here starts
    /// the coroutine, and the coroutine relies on the two wait conditions built here. The battle
    /// wait passes when there is no battle or it has reached BattleEnding or a later state, so
    /// polling pauses during an active battle; the response wait holds while any poll is
    /// outstanding.
    /// </summary>
    public void setup()
    {
        m_wait_for_battle = new WaitUntil(() => { return Main.BattleManager.Battle == null || Main.BattleManager.Battle.BattleState >= BattleState.BattleEnding; });
        m_wait_for_poll_response = new WaitWhile(() => { return m_pending_poll_responses > 0; });

        Main.on_server_data_loaded_event += on_server_data_loaded_listener;
        Main.on_server_data_shutdown_event += on_server_data_shutdown_listener;
    }

    /// <summary>
    /// Force the server to look at specific notifications we may have missed while the session was disconnected.
    /// </summary>
    public void force_poll(RESTfulNotificationTypes notification_type)
    {
        // Flags build up until the next valid response that carries a notifications dictionary,
        // where they are merged into the raised flags and then cleared.
        m_forced_notifications |= notification_type;
    }

    /// <summary>
    /// Records the server time of a call as the timestamp sent for one subsystem on later polls; a
    /// call without a server time changes nothing.
    /// </summary>
    public void timestamp_notification(RESTfulNotificationTypes notification, RESTfulServerCallBase server_call)
    {
        if (!server_call.ServerTime.HasValue)
        {
            return;
        }

        // Seconds since GameHelperTacticz.EPOCH, written in invariant culture so the decimal
        // separator does not depend on locale; a time 90.5 seconds after the epoch becomes "90.5".
        string seconds_since_epoch = server_call.ServerTime.Value.Subtract(GameHelperTacticz.EPOCH).TotalSeconds.ToString(System.Globalization.CultureInfo.InvariantCulture);

        // Only single flags match a case, so a combined or None value falls through and leaves
        // every timestamp unchanged.
        switch (notification)
        {
            case RESTfulNotificationTypes.Achievements:
                {
                    REQUEST_DATA[KEY_ACHIEVEMENTS] = seconds_since_epoch;
                }
                break;
            case RESTfulNotificationTypes.Chests:
                {
                    REQUEST_DATA[KEY_CHESTS] = seconds_since_epoch;
                }
                break;
            case RESTfulNotificationTypes.ClanBattles:
                {
                    REQUEST_DATA[KEY_CLAN_BATTLES] = seconds_since_epoch;
                }
                break;
            case RESTfulNotificationTypes.ClanDonations:
                {
                    REQUEST_DATA[KEY_CLAN_DONATIONS] = seconds_since_epoch;
                }
                break;
            case RESTfulNotificationTypes.ClanMessages:
                {
                    REQUEST_DATA[KEY_CLAN_MESSAGES] = seconds_since_epoch;
                }
                break;
            case RESTfulNotificationTypes.ClanRequests:
                {
                    REQUEST_DATA[KEY_CLAN_REQUESTS] = seconds_since_epoch;
                }
                break;
            case RESTfulNotificationTypes.ClanStanding:
                {
                    REQUEST_DATA[KEY_CLAN_STANDING] = seconds_since_epoch;
                }
                break;
            case RESTfulNotificationTypes.DeveloperMessages:
                {
                    REQUEST_DATA[KEY_DEVELOPER_MESSAGES] = seconds_since_epoch;
                }
                break;
            case RESTfulNotificationTypes.ExternalRewards:
                {
                    REQUEST_DATA[KEY_EXTERNAL_REWARDS] = seconds_since_epoch;
                }
                break;
            case RESTfulNotificationTypes.InboxMessages:
                {
                    REQUEST_DATA[KEY_INBOX_MESSAGES] = seconds_since_epoch;
                }
                break;
            case RESTfulNotificationTypes.Shop:
                {
                    REQUEST_DATA[KEY_SHOP] = seconds_since_epoch;
                }
                break;
        }
    }

    private void Awake()
    {
        // Sets the singleton reference when Unity creates the component.
        Instance = this;
    }

    /// <summary>
    /// Response callback for a poll: it releases the coroutine's response wait, then validates the
    /// response and raises the merged flags.
    /// </summary>
    private void on_get_notifications_result(GCServerRelay obj)
    {
        // Clamped at zero because shutdown resets the counter, and a response that arrives
        // afterwards would otherwise drive it negative.
        m_pending_poll_responses--;

        if (m_pending_poll_responses < 0)
        {
            m_pending_poll_responses = 0;
        }

        var response = obj as RESTfulServerCallBase;

        // Processing goes on only when validation accepts the response with a notifications key;
        // otherwise the forced flags stay pending.
        bool response_valid = RESTfulServerCallManager.validate_response(response, new string[]
        {
            KEY_NOTIFICATIONS
        });

        if (response_valid)
        {
            var notifications = response.ResponseData[KEY_NOTIFICATIONS] as IDictionary;

            if (notifications != null)
            {
                // Forced flags are consumed here even when no listener is subscribed, so they are
                // never raised twice.
                var notification_types = m_forced_notifications;
                m_forced_notifications = RESTfulNotificationTypes.None;

                // Each subsystem adds its flag only when its entry asks for a poll; for example,
                // if only chest_info_changed has poll_route true and Shop was forced, the result
                // is Chests | Shop.
                notification_types |= process_subsystem_notification(notifications, KEY_ACHIEVEMENTS_CHANGED, RESTfulNotificationTypes.Achievements);
                notification_types |= process_subsystem_notification(notifications, KEY_CHEST_INFO_CHANGED, RESTfulNotificationTypes.Chests);
                notification_types |= process_subsystem_notification(notifications, KEY_CLAN_BATTLES_CHANGED, RESTfulNotificationTypes.ClanBattles);
                notification_types |= process_subsystem_notification(notifications, KEY_CLAN_DONATIONS_AVAILABLE, RESTfulNotificationTypes.ClanDonations);
                notification_types |= process_subsystem_notification(notifications, KEY_CLAN_MESSAGES_CHANGED, RESTfulNotificationTypes.ClanMessages);
                notification_types |= process_subsystem_notification(notifications, KEY_CLAN_REQUESTS_CHANGED, RESTfulNotificationTypes.ClanRequests);
                notification_types |= process_subsystem_notification(notifications, KEY_CLAN_STANDING_CHANGED, RESTfulNotificationTypes.ClanStanding);
                notification_types |= process_subsystem_notification(notifications, KEY_DEVELOPER_MESSAGES_AVAILABLE, RESTfulNotificationTypes.DeveloperMessages);
                notification_types |= process_subsystem_notification(notifications, KEY_EXTERNAL_REWARDS_AVAILABLE, RESTfulNotificationTypes.ExternalRewards);
                notification_types |= process_subsystem_notification(notifications, KEY_INBOX_MESSAGES_AVAILABLE, RESTfulNotificationTypes.InboxMessages);
                notification_types |= process_subsystem_notification(notifications, KEY_SHOP_INFO_CHANGED, RESTfulNotificationTypes.Shop);

                // With no listener or no flags, the stored event data is left unchanged.
                if (on_get_restful_notifications_event != null && notification_types != RESTfulNotificationTypes.None)
                {
                    m_last_notifications_event_data.Notifications = notification_types;

                    on_get_restful_notifications_event(m_last_notifications_event_data);
                }
            }
        }
    }

    /// <summary>
    /// Returns notification_type only when the response holds a dictionary under response_key whose
    /// poll_route is true; a missing entry, a missing flag or a false flag gives None.
    /// </summary>
    public static RESTfulNotificationTypes process_subsystem_notification(IDictionary notifications, string response_key, RESTfulNotificationTypes notification_type)
    {
        RESTfulNotificationTypes result = RESTfulNotificationTypes.None;

        IDictionary notification;
        bool poll_route;

        if (DictHelper.try_get_object(notifications, response_key, out notification, false) &&
            DictHelper.try_get_bool(notification, KEY_POLL_ROUTE, out poll_route, true) && poll_route)
        {
            result = notification_type;
        }

        return result;
    }

    private void on_server_data_loaded_listener(bool success)
    {
        // Starts at most one polling coroutine, and none while unit tests run or after a failed
        // load.
        if (success && m_coroutine_poll == null && !Main.IsRunningUnitTests)
        {
            m_coroutine_poll = StartCoroutine(poll_coroutine());
        }
    }

    private void on_server_data_shutdown_listener()
    {
        // Resetting the counter lets a restarted coroutine's first poll wait only for its own
        // response.
        m_pending_poll_responses = 0;

        if (m_coroutine_poll != null)
        {
            StopCoroutine(m_coroutine_poll);
            m_coroutine_poll = null;
        }
    }

    /// <summary>
    /// Runs until shutdown stops it. Each cycle waits out the poll interval and the battle
    /// condition, counts the request as pending, sends it, then waits until the callback brings the
    /// count back to zero, so only one poll is in flight at a time.
    /// </summary>
    private IEnumerator poll_coroutine()
    {
        while (true)
        {
            yield return POLL_YIELD;
            yield return m_wait_for_battle;

            m_pending_poll_responses++;

            // REQUEST_DATA is the same dictionary object on every call, so timestamps updated
            // between polls go out with the next request.
            RESTfulServerCallManager.send(RESTfulActionType.NotificationsGetNotifications, REQUEST_DATA, on_get_notifications_result);

            yield return m_wait_for_poll_response;
        }
    }

    /// <summary>
    /// Shared request body mapping each subsystem key to a timestamp string; it is created in the
    /// constructor and updated in place.
    /// </summary>
    private readonly Dictionary<string, object> REQUEST_DATA;
    private Coroutine m_coroutine_poll;
    private RESTfulNotificationTypes m_forced_notifications;
    private RESTfulNotificationsEventData m_last_notifications_event_data;
    /// <summary>
    /// Polls awaiting a response: incremented before each send and decremented in the callback.
    /// </summary>
    private int m_pending_poll_responses;
    private WaitUntil m_wait_for_battle;
    private WaitWhile m_wait_for_poll_response;
}
