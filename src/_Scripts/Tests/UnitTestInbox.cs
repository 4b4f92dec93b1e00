/*
 * Exercises InboxManager and InboxMessageInvite against fake server calls. Each test triggers a
 * request and takes the last outstanding call as a RESTfulServerCallFake. It checks that call's
 * action type and payload, answers it with canned JSON, and then asserts the resulting state.
 * Listeners registered in setup copy what the manager's events report into fields for the tests to
 * inspect. The unread check from load is always answered before messages are requested.
 */
using System.Collections.Generic;
using UnitTest;

public class UnitTestInbox : TestCase
{
  /// <summary>
  /// Canned get-messages reply holding five messages under keys id:5 down to id:1, one for each
  /// type pair the tests check. The entries are listed in descending id order, while the tests
  /// expect InboxMessages in ascending id order.
  /// </summary>
  private const string GET_MESSAGES_JSON =
@"{
    ""data"": {
      ""inbox"": {
        ""last_checked"": ""2017-11-03 16:18:25"",
        ""messages"": {
          ""id:5"": {
            ""id"": ""5"",
            ""player_tag"": ""mNhk3VJM"",
            ""display_name"": ""Test User"",
            ""clan_name"": ""Test Clan"",
            ""clan_tag"": ""uvVKToo"",
            ""clan_icon"": ""IconClanSymbol206"",
            ""main_type"": ""clan"",
            ""sub_type"": ""removal"",
            ""subject"": ""Removed from Test Clan"",
            ""message"": ""You are no longer a member of Test Clan"",
            ""invite_token"": null,
            ""invite_status"": null,
            ""time_stamp"": ""2017-11-08 18:01:39"",
            ""elapsed"": ""10s ""
          },
          ""id:4"": {
            ""id"": ""4"",
            ""player_tag"": ""mNhk3VJM"",
            ""display_name"": ""Test User"",
            ""clan_name"": ""Test Clan"",
            ""clan_tag"": ""V9WpPW4"",
            ""clan_icon"": ""IconClanSymbol173"",
            ""main_type"": ""clan"",
            ""sub_type"": ""message"",
            ""subject"": ""Leader Message"",
            ""message"": ""Test leader message"",
            ""invite_token"": null,
            ""invite_status"": null,
            ""time_stamp"": ""2017-11-07 22:03:10"",
            ""elapsed"": ""15s ""
          },
          ""id:3"": {
            ""id"": ""3"",
            ""player_tag"": ""mNhk3VJM"",
            ""display_name"": ""Test User"",
            ""clan_name"": ""Test Clan"",
            ""clan_tag"": ""uvVKToo"",
            ""clan_icon"": ""IconClanSymbol206"",
            ""main_type"": ""clan"",
            ""sub_type"": ""invite"",
            ""subject"": ""Clan Invite"",
            ""message"": ""You have been invited to a clan."",
            ""invite_token"": ""e91ef5c0a9eeaf9983d3218aa4e20e0b"",
            ""invite_status"": ""P"",
            ""time_stamp"": ""2017-11-08 17:51:01"",
            ""elapsed"": ""30s ""
          },
          ""id:2"": {
            ""id"": ""2"",
            ""player_tag"": ""mNhk3VJM"",
            ""display_name"": ""Test User"",
            ""clan_name"": ""Test Clan"",
            ""clan_tag"": ""uvVKToo"",
            ""clan_icon"": ""IconClanSymbol206"",
            ""main_type"": ""clan"",
            ""sub_type"": ""rejected"",
            ""subject"": ""Join Request Rejected"",
            ""message"": ""Test User has rejected your request."",
            ""invite_token"": null,
            ""invite_status"": null,
            ""time_stamp"": ""2017-11-08 17:19:59"",
            ""elapsed"": ""10h 15m 10s ""
          },
          ""id:1"": {
            ""id"": ""1"",
            ""player_tag"": ""mNhk3VJM"",
            ""display_name"": ""Unity"",
            ""clan_name"": ""Sample Clan"",
            ""clan_tag"": ""U2SBAAf"",
            ""clan_icon"": ""icon_image"",
            ""main_type"": ""developer"",
            ""sub_type"": ""message"",
            ""subject"": ""Test Subject"",
            ""message"": ""Test message."",
            ""invite_token"": null,
            ""invite_status"": null,
            ""time_stamp"": ""2017-11-02 17:35:55"",
            ""elapsed"": ""22h 42m 30s ""
          }
        }
      }
    },
    ""success"": true,
    ""server_time"": ""2017-11-03T16:18:25+00:00"",
    ""key"": ""251A73CF241A5""
  }";

  /// <summary>
  /// Canned unread-count reply. The count arrives as a string, and test_load expects it to become
  /// the integer 5.
  /// </summary>
  private const string CHECK_UNREAD_MESSAGES =
@"{
    ""data"": {
      ""unread"": ""5""
    },
    ""success"": true,
    ""server_time"": ""2017-11-03T16:19:32+00:00"",
    ""key"": ""B1E1968B60590""
  }";

  private InboxMessageInvite m_last_accepted_invite;
  private RESTfulServerCallBase.ErrorCode? m_last_error_code;
  /// <summary>
  /// Nullable so a test can tell a load event that reported failure apart from one that never
  /// fired.
  /// </summary>
  private bool? m_load_status;
  private int m_num_new_messages;
  private int m_num_unread_messages;

  public UnitTestInbox() : base() { }

  public override void setup()
  {
    // The tests cast OutstandingCalls.last() to RESTfulServerCallFake and reply through it, so
    // calls made after this setup are expected to be fakes.
    RESTfulServerCallManager.setup(true);
    MonoBehaviourSingleton<InboxManager>.Instance.setup();

    // These subscriptions are undone in shutdown so handlers do not pile up on the static events
    // across tests.
    InboxManager.on_inbox_messages_added_event += on_inbox_messages_added_listener;
    InboxManager.on_inbox_messages_available_event += on_inbox_messages_available_listener;
    MonoBehaviourSingleton<InboxManager>.Instance.on_loaded_event += on_inbox_manager_load_listener;
  }

  public override void shutdown()
  {
    MonoBehaviourSingleton<InboxManager>.Instance.shutdown();
    RESTfulServerCallManager.shutdown();

    InboxManager.on_inbox_messages_added_event -= on_inbox_messages_added_listener;
    InboxManager.on_inbox_messages_available_event -= on_inbox_messages_available_listener;
    MonoBehaviourSingleton<InboxManager>.Instance.on_loaded_event -= on_inbox_manager_load_listener;
  }

  [UnitTestMethod]
  public void test_load()
  {
    InboxManager obj = MonoBehaviourSingleton<InboxManager>.Instance;

    // A fresh manager must be ready to load and must not report setup until the unread reply
    // arrives.
    Assert.isTrue(obj.IsReadyToLoad);
    Assert.isFalse(obj.IsSetup);

    // Cleared so the later assertion proves the load listener ran during this reply.
    m_load_status = null;
    obj.load();

    RESTfulServerCallFake rsc_fake = RESTfulServerCallManager.OutstandingCalls.last() as RESTfulServerCallFake;
    Assert.isNotNull(rsc_fake);
    Assert.isEqual(
      RESTfulActionType.MessagingCheckUnreadMessages,
      rsc_fake.ActionType);

    // The manager's callback runs inside reply, so its state can be asserted right afterwards.
    // Expected: setup is done, the load event reported success, the property and the available
    // event both give 5 unread, and no messages were added.
    rsc_fake.reply(CHECK_UNREAD_MESSAGES.dictionary_from_json());
    Assert.isTrue(obj.IsSetup);
    Assert.isTrue(m_load_status.HasValue && m_load_status.Value);
    Assert.isNotNull(obj.InboxMessages);
    Assert.isEqual(5, obj.UnreadMessageCount);
    Assert.isEqual(5, m_num_unread_messages);
    Assert.isEqual(0, m_num_new_messages);
  }

  [UnitTestMethod]
  public void test_get_messages()
  {
    InboxManager obj = MonoBehaviourSingleton<InboxManager>.Instance;

    obj.load();
    RESTfulServerCallFake rsc_fake = RESTfulServerCallManager.OutstandingCalls.last() as RESTfulServerCallFake;
    rsc_fake.reply(CHECK_UNREAD_MESSAGES.dictionary_from_json());

    // Messages are requested only after the unread reply, in the same order as setup_messages.
    obj.get_messages();
    rsc_fake = RESTfulServerCallManager.OutstandingCalls.last() as RESTfulServerCallFake;
    Assert.isNotNull(rsc_fake);
    Assert.isEqual(RESTfulActionType.MessagingGetMessages, rsc_fake.ActionType);

    Dictionary<string, object> response_data = GET_MESSAGES_JSON.dictionary_from_json();
    rsc_fake.reply(response_data);
    Assert.isNotNull(obj.InboxMessages);
    // Five entries go in and five messages come out, and the added event reports all five as new.
    Assert.isEqual(5, obj.InboxMessages.Count);
    Assert.isEqual(5, m_num_new_messages);

    // Index 0 holds id 1 although it comes last in the JSON, so the list is ordered by id, which
    // is also the SortWeight.
    InboxMessageBase message = obj.InboxMessages[0];
    Assert.isTrue(obj.InboxMessages[0] != null);
    // developer/message maps to DeveloperMessage. subject becomes DisplayName and message becomes
    // Message.
    Assert.isEqual(InboxMessageType.DeveloperMessage, message.MessageType);
    Assert.isEqual(1, message.ID);
    Assert.isEqual(1, message.SortWeight);
    Assert.isEqual("Test Subject", message.DisplayName);
    Assert.isEqual("Test message.", message.Message);
    var date = new System.DateTime(2017, 11, 2, 17, 35, 55);
    // Elapsed is compared with the seconds between Main.Date and the parsed time_stamp, not with
    // the server's elapsed text.
    Assert.isEqual((Main.Date - date).TotalSeconds, message.Elapsed);
    Assert.isEqual(date, message.TimeStamp);

    message = obj.InboxMessages[1];
    Assert.isTrue(message != null);
    // clan/rejected maps to ClanJoinRequestRejected, with clan_icon, clan_name and display_name
    // surfacing as ClanIcon, ClanName and PlayerName.
    Assert.isEqual(
      InboxMessageType.ClanJoinRequestRejected,
      message.MessageType);
    Assert.isEqual(2, message.ID);
    Assert.isEqual(2, message.SortWeight);
    Assert.isEqual("IconClanSymbol206", message.ClanIcon);
    Assert.isEqual("Test Clan", message.ClanName);
    Assert.isEqual("Test User", message.PlayerName);

    message = obj.InboxMessages[2];
    // The clan/invite entry is built as an InboxMessageInvite; the invite tests below cast index 2
    // for this reason.
    Assert.isTrue(message is InboxMessageInvite);
    Assert.isEqual(InboxMessageType.ClanInvite, message.MessageType);
    Assert.isEqual(3, message.ID);
    Assert.isEqual(3, message.SortWeight);

    message = obj.InboxMessages[3];
    Assert.isTrue(message != null);
    // clan/message maps to ClanMessage.
    Assert.isEqual(InboxMessageType.ClanMessage, message.MessageType);
    Assert.isEqual(4, message.ID);
    Assert.isEqual(4, message.SortWeight);

    message = obj.InboxMessages[4];
    Assert.isTrue(message != null);
    // clan/removal maps to ClanMemberKicked.
    Assert.isEqual(InboxMessageType.ClanMemberKicked, message.MessageType);
    Assert.isEqual(5, message.ID);
    Assert.isEqual(5, message.SortWeight);
  }

  [UnitTestMethod]
  public void test_accept_invite_message()
  {
    InboxManager obj = MonoBehaviourSingleton<InboxManager>.Instance;
    setup_messages();

    // Index 2 is the invite with id 3 once the messages are ordered by id.
    InboxMessageInvite message = obj.InboxMessages[2] as InboxMessageInvite;
    string token = "e91ef5c0a9eeaf9983d3218aa4e20e0b";
    Assert.isEqual(token, message.InviteToken);
    // The invite_status value in the JSON parses to Pending.
    Assert.isEqual(InboxInviteStatus.Pending, message.InviteStatus);
    // accept sends the membership accept call with the invite token under the "token" key. It
    // moves the status to Accepting until the reply comes.
    message.accept();

    var call_fake = RESTfulServerCallManager.OutstandingCalls.last() as RESTfulServerCallFake;
    Assert.isEqual(RESTfulActionType.ClansMembershipAcceptInvite, call_fake.ActionType);
    Assert.isEqual(token, call_fake.Data["token"]);
    Assert.isEqual(InboxInviteStatus.Accepting, message.InviteStatus);

    // Subscribed before the reply so the finish event raised while handling it is captured.
    InboxMessageInvite.on_inbox_message_invite_accept_finished_event +=
      on_inbox_message_invite_accept_finished_listener;
    call_fake.reply(@"{
    ""success"": true,
    ""data"": {},
    ""server_time"": ""2017-10-02T19:51:15+00:00""
  }".dictionary_from_json());
    // A successful reply reports this message with ErrorCode.None and sets the status to Accepted.
    Assert.isEqual(message, m_last_accepted_invite);
    Assert.isEqual(RESTfulServerCallBase.ErrorCode.None, m_last_error_code);
    Assert.isEqual(InboxInviteStatus.Accepted, message.InviteStatus);
  }

  [UnitTestMethod]
  public void test_reject_invite_message()
  {
    InboxManager obj = MonoBehaviourSingleton<InboxManager>.Instance;
    setup_messages();

    InboxMessageInvite message = obj.InboxMessages[2] as InboxMessageInvite;
    string token = "e91ef5c0a9eeaf9983d3218aa4e20e0b";
    // reject mirrors accept. It sends the reject call with the same token, shows Rejecting until
    // the reply, and shows Rejected after a successful one.
    message.reject();

    var call_fake = RESTfulServerCallManager.OutstandingCalls.last() as RESTfulServerCallFake;
    Assert.isEqual(RESTfulActionType.ClansMembershipRejectInvite, call_fake.ActionType);
    Assert.isEqual(token, call_fake.Data["token"]);
    Assert.isEqual(InboxInviteStatus.Rejecting, message.InviteStatus);

    call_fake.reply(@"{
    ""success"": true,
    ""data"": {},
    ""server_time"": ""2017-10-02T19:51:15+00:00""
  }".dictionary_from_json());
    Assert.isEqual(InboxInviteStatus.Rejected, message.InviteStatus);
  }

  /// <summary>
  /// Brings the manager to the state test_get_messages ends in, set up with the five canned
  /// messages loaded, without asserting along the way.
  /// </summary>
  private void setup_messages()
  {
    InboxManager obj = MonoBehaviourSingleton<InboxManager>.Instance;
    obj.load();
    RESTfulServerCallFake rsc_fake = RESTfulServerCallManager.OutstandingCalls.last() as RESTfulServerCallFake;
    rsc_fake.reply(CHECK_UNREAD_MESSAGES.dictionary_from_json());

    obj.get_messages();
    rsc_fake = RESTfulServerCallManager.OutstandingCalls.last() as RESTfulServerCallFake;
    rsc_fake.reply(GET_MESSAGES_JSON.dictionary_from_json());
  }

  private void on_inbox_manager_load_listener(IServerDataManager manager, bool success)
  {
    m_load_status = success;
  }

  private void on_inbox_messages_added_listener(int new_messages)
  {
    m_num_new_messages = new_messages;
  }

  /// <summary>
  /// Records the count from the available event, which test_load expects to equal the unread count.
  /// </summary>
  private void on_inbox_messages_available_listener(int new_messages)
  {
    m_num_unread_messages = new_messages;
  }

  private void on_inbox_message_invite_accept_finished_listener(
    InboxMessageInvite message,
    RESTfulServerCallBase.ErrorCode error_code)
  {
    // Unsubscribes itself on the first call, so the handler runs once and the static event holds
    // no handler from this test afterwards.
    InboxMessageInvite.on_inbox_message_invite_accept_finished_event -=
      on_inbox_message_invite_accept_finished_listener;

    m_last_accepted_invite = message;
    m_last_error_code = error_code;
  }
}
