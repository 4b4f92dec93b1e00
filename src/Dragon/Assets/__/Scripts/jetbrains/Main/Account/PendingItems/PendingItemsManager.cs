/*
 * Polls the server for pending chests and currencies, keeps the items it receives in Chests and
 * Currencies, and asks the server to consume them. setup creates one PollInfo per PendingItemType
 * except Invalid, each due at once. load starts poll_coroutine, which sends the request for
 * whichever type is due first and waits for its reply before sending another. Replies add unseen
 * items, consume them, lower the outstanding request count and reschedule that type: every 30
 * seconds while requests remain, every 10 minutes otherwise. shutdown stops the coroutine and
 * drops all state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PendingItemsManager : IServerDataManager
{
    const string KEY_BAD_IDS = "bad_ids";
    const string KEY_CURRENCY_VALUES = "currency_values";
    const string KEY_PENDING_CHESTS = "pending_chests";
    const string KEY_PENDING_CURRENCIES = "pending_currencies";
    const string KEY_PENDING_IDS = "pending_ids";

    const string POLL_COROUTINE_NAME = "poll_coroutine";

    const float POLL_DELAY_MAX = 600.0f; // 10m
    const float POLL_DELAY_MIN = 30.0f; // 30s

    /// <summary>
    /// Schedule for one item type; m_poll_info is kept sorted by NextPollTime, so its first entry
    /// is the next one due.
    /// </summary>
    class PollInfo
    {
        public double NextPollTime { get; set; } // time when the server should be polled next
        public int RequestCount { get; set; } // number of outstanding check requests
        public PendingItemType PendingItemType { get; set; }
    }

    /// <summary>
    /// True from sending a poll request until its reply arrives, so at most one poll request is
    /// outstanding.
    /// </summary>
    bool m_is_polling;
    List<PollInfo> m_poll_info = new List<PollInfo>();

    public static event Action on_pending_items_added_event;

    public event Action<IServerDataManager, bool> on_loaded_event;

    public Dictionary<string, PendingChest> Chests { get; private set; }
    public Dictionary<string, PendingCurrency> Currencies { get; private set; }

    public bool IsSetup { get; private set; }
    public bool IsReadyToLoad
    {
        get { return true; }
    }

    /// <summary>
    /// Each call adds one outstanding request and makes that type due now; while RequestCount stays
    /// above zero, polls repeat every POLL_DELAY_MIN. Does nothing for Invalid, before setup or
    /// after shutdown.
    /// </summary>
    public void check_for_items(PendingItemType item_type)
    {
        if (item_type == PendingItemType.Invalid)
        {
            return;
        }

        PollInfo poll_info = get_poll_info(item_type);
        if (poll_info == null)
        {
            return;
        }

        poll_info.RequestCount++;
        set_next_poll_time(poll_info, 0.0f);
    }

    public void consume_all(PendingItemType item_type)
    {
        switch (item_type)
        {
            case PendingItemType.Chest:
                consume_items(Chests);
                break;

            case PendingItemType.Currency:
                consume_items(Currencies);
                break;
        }
    }

    /// <summary>
    /// Requires setup first, since poll_coroutine reads m_poll_info and the reply handlers use
    /// Chests and Currencies. IsSetup takes the result of starting the coroutine, and
    /// on_loaded_event is raised with true.
    /// </summary>
    public void load()
    {
        if (IsSetup || !IsReadyToLoad)
        {
            return;
        }

        IsSetup = CoroutineManager.Instance.start_coroutine(this, POLL_COROUTINE_NAME, poll_coroutine());

        if (on_loaded_event != null)
        {
            on_loaded_event(this, true);
        }
    }

    public void setup()
    {
        // IsSetup is set to true only by load, so this guard skips setup only once polling has
        // started.
        if (IsSetup)
        {
            return;
        }

        IsSetup = false;

        Chests = new Dictionary<string, PendingChest>();
        Currencies = new Dictionary<string, PendingCurrency>();

        // track all pending item types
        foreach (PendingItemType item_type in Enum.GetValues(typeof(PendingItemType)))
        {
            if (item_type == PendingItemType.Invalid)
            {
                continue;
            }

            PollInfo poll_info = new PollInfo { PendingItemType = item_type };
            m_poll_info.Add(poll_info);
            set_next_poll_time(poll_info, 0.0);
        }
    }

    public void shutdown()
    {
        if (IsSetup)
        {
            CoroutineManager.Instance.stop_coroutine(this, POLL_COROUTINE_NAME);
        }

        IsSetup = false;

        Chests = null;
        Currencies = null;
        m_poll_info.Clear();
    }

    /// <summary>
    /// Walks the top-level reply keys and skips any key other than pending_currencies and
    /// pending_chests. New items of a handled type trigger consume_all, and the outstanding count
    /// drops by the number of new items, floored at zero. For example, RequestCount 2 with one new
    /// currency becomes 1 and the next poll is 30 seconds away; three new items give 0 and 600
    /// seconds.
    /// </summary>
    void add_pending_items(Dictionary<string, object> data)
    {
        int new_item_count = 0;
        foreach (KeyValuePair<string, object> kvp in data)
        {
            string type = kvp.Key;
            IDictionary item_data = kvp.Value as IDictionary;

            int count = 0;
            PendingItemType pending_item_type = PendingItemType.Invalid;

            if (KEY_PENDING_CURRENCIES == type)
            {
                pending_item_type = PendingItemType.Currency;
                count = add_pending_items(item_data, Currencies, PendingCurrency.create);
            }
            else if (KEY_PENDING_CHESTS == type)
            {
                pending_item_type = PendingItemType.Chest;
                count = add_pending_items(item_data, Chests, PendingChest.create);
            }

            if (pending_item_type == PendingItemType.Invalid)
            {
                continue;
            }

            new_item_count += count;

            if (count > 0)
            {
                consume_all(pending_item_type);
            }

            PollInfo poll_info = get_poll_info(pending_item_type);
            poll_info.RequestCount = Mathf.Max(0, poll_info.RequestCount - count);
            set_next_poll_time(poll_info, poll_info.RequestCount > 0 ? POLL_DELAY_MIN : POLL_DELAY_MAX);
        }

        // Raised once per reply, and only if at least one new item of any type was stored.
        if (new_item_count > 0 && on_pending_items_added_event != null)
        {
            on_pending_items_added_event();
        }
    }

    int add_pending_items<T>(IDictionary data, Dictionary<string, T> items, Func<string, IDictionary, T> factory) where T : PendingItemBase
    {
        // A null section adds nothing. Ids already held are skipped and entries the factory
        // rejects with null are dropped, so the count covers only newly stored items.
        if (data == null)
        {
            return 0;
        }

        int new_item_count = 0;
        foreach (DictionaryEntry kvp in data)
        {
            string item_id = kvp.Key as string;
            if (items.ContainsKey(item_id))
            {
                continue;
            }

            T item = factory(item_id, kvp.Value as IDictionary);
            if (item != null)
            {
                items[item_id] = item;
                new_item_count++;
            }
        }

        return new_item_count;
    }

    void consume_items<T>(Dictionary<string, T> items) where T : PendingItemBase
    {
        // Sends every id currently held in the given dictionary under pending_ids. Entries stay in
        // the dictionary and are removed only when the server lists them as bad ids.
        List<string> item_ids = new List<string>(items.Count);
        foreach (KeyValuePair<string, T> kvp in items)
        {
            item_ids.Add(kvp.Key);
        }

        Dictionary<string, object> hash = new Dictionary<string, object> { { KEY_PENDING_IDS, item_ids } };
        RESTfulServerCallManager.send(RESTfulActionType.CurrencyConsumePending, hash, on_consume_pending_currency_call_finished);
    }

    PollInfo get_poll_info(PendingItemType item_type)
    {
        return m_poll_info.Find(x => x.PendingItemType == item_type);
    }

    void set_next_poll_time(PollInfo poll_info, double time)
    {
        // time is a delay in seconds from Main.CurrentTime; re-sorting after each change keeps the
        // earliest entry first.
        poll_info.NextPollTime = Main.CurrentTime + time;

        m_poll_info.Sort((PollInfo x, PollInfo y) => { return x.NextPollTime.CompareTo(y.NextPollTime); });
    }

    // poll the server at intervals based on request count
    IEnumerator poll_coroutine()
    {
        // Waits until setup has filled m_poll_info.
        yield return new WaitWhile(() => { return m_poll_info.Count == 0; });

        while (true)
        {
            // wait for not battling and not polling and min wait time
            yield return new WaitWhile(() => { return m_is_polling || Main.BattleManager.IsInBattle || m_poll_info.first().NextPollTime > Main.CurrentTime; });

            // get the right item
            PollInfo poll_info = m_poll_info.first();
            // A type with no request action here is dropped from the schedule for good.
            if (poll_info.PendingItemType == PendingItemType.Chest)
            {
                RESTfulServerCallManager.send(RESTfulActionType.ChestGetPendingChests, on_get_pending_items_call_finished);
            }
            else if (poll_info.PendingItemType == PendingItemType.Currency)
            {
                RESTfulServerCallManager.send(RESTfulActionType.CurrencyGetPending, on_get_pending_items_call_finished);
            }
            else
            {
                m_poll_info.Remove(poll_info);
                continue;
            }

            // general time span
            set_next_poll_time(poll_info, poll_info.RequestCount > 0 ? POLL_DELAY_MIN : POLL_DELAY_MAX);

            // wait for the response
            m_is_polling = true;
        }
    }

    // CALLBACKS /////

    void on_consume_pending_currency_call_finished(GCServerRelay obj)
    {
        RESTfulServerCallBase rsc = obj as RESTfulServerCallBase;

        if (!RESTfulServerCallManager.validate_response(rsc))
        {
            return;
        }

        // remove bad ids
        List<object> bad_ids = null;
        // Each bad id is removed from both dictionaries, since the list is not split by item type.
        if (DictHelper.try_get_object(rsc.ResponseData, KEY_BAD_IDS, out bad_ids))
        {
            for (int i = 0; i < bad_ids.Count; ++i)
            {
                string id = bad_ids[i] as string;
                Currencies.Remove(id);
                Chests.Remove(id);
            }
        }

        // Currency balances in the reply are applied with the IAP source.
        if (rsc.ResponseData.ContainsKey("currencies"))
        {
            MonoBehaviourSingleton<PlayerResourceManager>.Instance.apply_data(rsc.ResponseData, PlayerResourceSource.IAP);
        }
    }

    void on_get_pending_items_call_finished(GCServerRelay obj)
    {
        // Cleared before validation, so a failed reply still lets the next poll go out.
        m_is_polling = false;
        RESTfulServerCallBase rsc = obj as RESTfulServerCallBase;

        if (!RESTfulServerCallManager.validate_response(rsc))
        {
            return;
        }

        add_pending_items(rsc.ResponseData);
    }
}
