/*
 * Feeds ExternalOfferManager one canned server reply and checks how each entry in it becomes a
 * typed offer object; it also checks the choice rule of the static get_chest_expedite_type. setup
 * builds helper card, chest and player-resource managers and hands the card and chest managers to
 * static hooks on the offer classes. It then calls setup and load on the manager singleton, takes
 * the fake server call that load leaves outstanding, and answers it with SETUP_RESPONSE_JSON.
 * test_offers reads the resulting Offers list and checks all fourteen entries field by field, in
 * the order they appear in that JSON. The expedite tests call the static method directly and use
 * none of the shared state.
 */
using System;
using System.Collections.Generic;
using TwistedOakCollectionAndTest;
using UnityEngine;
using UnitTest;

//=============================================================================

public class UnitTestExternalOfferManager : TestCase
{
	//---------------------------------------------------------------------------

	private const string SETUP_RESPONSE_JSON =
		@"{
    ""success"": true,
    ""data"": {
      ""last_update"": ""1523330691.1925"",
      ""external_offers"": {
        ""c6312f54db284a9fc7fd6ffd16cc092ef8fe444d"": {
          ""status"": 2,
          ""item_name"": 7,
          ""offer_type"": 1,
          ""offer_datetime"": ""2018-04-10 01:32:33"",
          ""game_data"": {
            ""gems"": ""4""
          }
        },
        ""c6312f54db284a9fc7fd6ffd16cc092ef8fe444e"": {
          ""status"": 2,
          ""item_name"": 8,
          ""offer_type"": 1,
          ""offer_datetime"": ""2018-04-10 01:45:33"",
          ""game_data"": {
            ""soft"": ""5""
          }
        },
        ""38f6172ddbf01814af80b4220d457cce2eaf4f71"": {
          ""status"": 4,
          ""item_name"": 2,
          ""offer_type"": 2,
          ""offer_datetime"": ""2018-04-10 03:53:50"",
          ""game_data"": {
            ""item_name"": 2,
            ""rewards"": {
              ""title"": ""Bucket of Gold"",
              ""category"": ""currency"",
              ""type"": ""soft"",
              ""external_offer_item_name"": 2,
              ""arena"": 1,
              ""amount"": 40
            }
          }
        },
        ""a8c8ed0d4716a095147eb674eadaf3f4fe544e47"": {
          ""status"": 1,
          ""item_name"": 1,
          ""offer_type"": 2,
          ""offer_datetime"": ""2018-04-10 04:18:11"",
          ""game_data"": {
            ""item_name"": 1,
            ""rewards"": {
              ""title"": ""Mountain of Gems"",
              ""category"": ""currency"",
              ""type"": ""premium"",
              ""external_offer_item_name"": 1,
              ""arena"": 1,
              ""amount"": 2
            }
          }
        },
        ""88636de499d70aeeb5a44c6939c4139e871803d9"": {
          ""status"": 0,
          ""item_name"": 3,
          ""offer_type"": 2,
          ""offer_datetime"": ""2018-04-10 04:07:27"",
          ""game_data"": {
            ""item_name"": 3,
            ""rewards"": {
              ""title"": ""Rare Card Stack"",
              ""category"": ""card"",
              ""external_offer_item_name"": 3,
              ""arena"": 1,
              ""amount"": 1,
              ""id"": ""U1004""
            }
          }
        },
        ""f155f7b5041e14dbaa9ee6feeb9848a406be738b"": {
          ""status"": 3,
          ""item_name"": 4,
          ""offer_type"": 2,
          ""offer_datetime"": ""2018-04-10 04:11:02"",
          ""game_data"": {
            ""item_name"": 4,
            ""rewards"": {
              ""title"": ""Silver Chest"",
              ""category"": ""chest"",
              ""type"": ""silver"",
              ""external_offer_item_name"": 4,
              ""arena"": 0,
              ""contents"": {
                ""currencies"": {
                  ""soft"": 27
                },
                ""cards"": [
                  {
                    ""id"": ""U1010"",
                    ""amount"": 3,
                    ""amount_before"": 2,
                    ""overflow_currency_soft"": 0
                  },
                  {
                    ""id"": ""U1029"",
                    ""amount"": 1,
                    ""amount_before"": 3,
                    ""overflow_currency_soft"": 0
                  }
                ]
              }
            }
          }
        },
        ""5ef500b2288c37575fc60b5c3a1416b7b4c9ba28"": {
          ""status"": 1,
          ""item_name"": 5,
          ""offer_type"": 2,
          ""offer_datetime"": ""2018-04-10 07:28:56"",
          ""game_data"": {
            ""item_name"": 5,
            ""chests"": {
              ""category"": ""ranked"",
              ""opens_at"": 0,
              ""display_at"": 0,
              ""battle_token"": ""debug_1523045900.80405"",
              ""chest_id"": ""461fd397b2abcc483d0454e81ed5f5cb"",
              ""type"": ""mythic"",
              ""index"": ""slot3"",
              ""arena"": 0,
              ""external_rewards_pending"": true
            }
          }
        },
        ""a7d9c5839bbe002ab5a3337f2474951c006a3b03"": {
          ""status"": 1,
          ""item_name"": 9,
          ""offer_type"": 2,
          ""offer_datetime"": ""2018-07-05T19:47:42+00:00"",
          ""game_data"": {
            ""rewards"": {
              ""title"": ""Mountain of Gems"",
              ""category"": ""currency"",
              ""type"": ""premium"",
              ""external_offer_item_name"": 9,
              ""arena"": 1,
              ""amount"": 2
            },
            ""item_name"": 9
          }
        },
        ""7ac08843c92d5607a1dcbcd1da1675baf7874b89"": {
          ""status"": 1,
          ""item_name"": 10,
          ""offer_type"": 2,
          ""offer_datetime"": ""2018-07-05T19:47:22+00:00"",
          ""game_data"": {
            ""rewards"": {
              ""title"": ""Bucket of Gold"",
              ""category"": ""currency"",
              ""type"": ""soft"",
              ""external_offer_item_name"": ""WB_VIDEO_CURRENCY_GEMS"",
              ""arena"": 1,
              ""amount"": 50
            },
            ""item_name"": 10
          }
        },
        ""dbfc6d40d5b27fcbed802bac097666b18e5eb7b9"": {
          ""status"": 1,
          ""item_name"": 11,
          ""offer_type"": 2,
          ""offer_datetime"": ""2018-07-05T19:45:21+00:00"",
          ""game_data"": {
            ""rewards"": {
              ""title"": ""Common Card Stack"",
              ""category"": ""card"",
              ""rarity"": ""common"",
              ""external_offer_item_name"": 11,
              ""arena"": 1,
              ""amount"": 5,
              ""id"": ""U1001""
            },
            ""item_name"": 11
          }
        },
        ""574f70369158a94d42c3c42d79ff54a070f9bf11"": {
          ""status"": 1,
          ""item_name"": 11,
          ""offer_type"": 2,
          ""offer_datetime"": ""2018-07-05T19:46:22+00:00"",
          ""game_data"": {
            ""rewards"": {
              ""title"": ""Rare Card Stack"",
              ""category"": ""card"",
              ""rarity"": ""rare"",
              ""external_offer_item_name"": 11,
              ""arena"": 1,
              ""amount"": 1,
              ""id"": ""U1002""
            },
            ""item_name"": 11
          }
        },
        ""9eae82ad11818b3a0701ae48d0658effbf8de560"": {
          ""status"": 1,
          ""item_name"": 11,
          ""offer_type"": 2,
          ""offer_datetime"": ""2018-07-05T19:47:03+00:00"",
          ""game_data"": {
            ""rewards"": {
              ""title"": ""Epic Card Stack"",
              ""category"": ""card"",
              ""rarity"": ""epic"",
              ""external_offer_item_name"": 11,
              ""arena"": 1,
              ""amount"": 1,
              ""id"": ""U1003""
            },
            ""item_name"": 11
          }
        },
        ""332efb51c7ba6a23925f7d1f072bf39f9fdffa3b"": {
          ""status"": 1,
          ""item_name"": 12,
          ""offer_type"": 2,
          ""offer_datetime"": ""2018-07-05T19:47:57+00:00"",
          ""game_data"": {
            ""rewards"": {
              ""title"": ""Silver Chest"",
              ""category"": ""chest"",
              ""type"": ""silver"",
              ""external_offer_item_name"": 12,
              ""arena"": 0,
              ""contents"": {
                ""currencies"": {
                  ""soft"": 28
                },
                ""cards"": [
                  {
                    ""id"": ""U1001"",
                    ""amount"": 2,
                    ""rarity"": ""common""
                  },
                  {
                    ""id"": ""U1005"",
                    ""amount"": 2,
                    ""rarity"": ""common""
                  }
                ]
              }
            },
            ""item_name"": 12
          }
        },
        ""7f945f0cb3eb46f0db2ad7467d4d09d60f58c930"": {
          ""status"": 1,
          ""item_name"": 12,
          ""offer_type"": 2,
          ""offer_datetime"": ""2018-07-05T19:48:14+00:00"",
          ""game_data"": {
            ""rewards"": {
              ""title"": ""Wooden Chest"",
              ""category"": ""chest"",
              ""type"": ""wooden"",
              ""external_offer_item_name"": 12,
              ""arena"": 0,
              ""contents"": {
                ""currencies"": {
                  ""soft"": 19
                },
                ""cards"": [
                  {
                    ""id"": ""T1003"",
                    ""amount"": 2,
                    ""rarity"": ""rare""
                  },
                  {
                    ""id"": ""U1005"",
                    ""amount"": 2,
                    ""rarity"": ""common""
                  }
                ]
              }
            },
            ""item_name"": 12
          }
        }
      },
      ""videos_available"": {
        ""chest_upgrade"": 3,
        ""shop"": 9999
      }
    },
    ""server_time"": ""04/10/2018 03:24:51 +00:00""
  }";

	//---------------------------------------------------------------------------

	private CardManager m_card_manager;
    /// <summary>
    /// One chest manager instance is given to both ExternalOfferChest and
    /// ExternalOfferChestModification in setup. Chest offers built from the "rewards" key and from
    /// the "chests" key therefore resolve against the same object.
    /// </summary>
    private ChestManager m_chest_manager;
    /// <summary>
    /// Not read by any test method here. It is kept as a field so that shutdown can tear down the
    /// instance that setup created.
    /// </summary>
    private PlayerResourceManager m_player_resource_manager;

    //--------------------------------------------------------------------------------

	public UnitTestExternalOfferManager()
	{

    }

	//--------------------------------------------------------------------------------

	public override void setup()
    {
		// Passing true must put the call manager in a mode whose outstanding calls are
		// RESTfulServerCallFake instances, because the cast below depends on that. It has to run
		// before load, which is what queues the request.
		RESTfulServerCallManager.setup(true);
        // The three helper managers are created before the manager singleton loads, so that any
        // lookups made while the reply is parsed have something to resolve against.
        m_card_manager = UnitTestHelper.setup_card_manager();
        m_chest_manager = UnitTestHelper.setup_chest_manager();
        m_player_resource_manager = UnitTestHelper.setup_player_resource_manager();
        // These static hooks are set before the reply is delivered. The card and chest offers
        // built from it (offers 4, 5, 9–13 and the chest upgrade at index 6) read the card or
        // chest data through these managers.
        ExternalOfferCards.UnitTestCardManager = m_card_manager;
        ExternalOfferChest.UnitTestChestManager = m_chest_manager;
        ExternalOfferChestModification.UnitTestChestManager = m_chest_manager;

        // setup must come before load. load must come before the reply below, or OutstandingCalls
        // would hold no call for first() to return.
        ExternalOfferManager external_offer_manager = MonoBehaviourSingleton<ExternalOfferManager>.Instance;
        external_offer_manager.setup();
        external_offer_manager.load();

        // first() assumes load queued exactly the request this test wants to answer. If load
        // queued nothing, fake_call would be null and reply would throw.
        RESTfulServerCallFake fake_call = RESTfulServerCallManager.OutstandingCalls.first() as RESTfulServerCallFake;
        // The reply is handed over as a parsed dictionary rather than a string. Parsing runs
        // inside reply, so Offers is filled by the time setup returns.
        Dictionary<string, object> json_dict = SETUP_RESPONSE_JSON.dictionary_from_json();
		fake_call.reply(json_dict);
    }

	//--------------------------------------------------------------------------------

	public override void shutdown()
    {
        // The call manager is shut down first, so no outstanding fake call survives into the next
        // test case. The singleton is shut down last, after the managers its offers were built
        // against.
        RESTfulServerCallManager.shutdown();
        m_card_manager.shutdown();
        m_chest_manager.shutdown();
        m_player_resource_manager.shutdown();
		MonoBehaviourSingleton<ExternalOfferManager>.Instance.shutdown();
    }

	//--------------------------------------------------------------------------------

	[UnitTestMethod]
    public void test_offers()
    {
        // Offers is read straight after setup. The test assumes the reply was processed
        // synchronously and no further server call is needed.
        List<ExternalOfferBase> offers = MonoBehaviourSingleton<ExternalOfferManager>.Instance.Offers;
        // The JSON holds fourteen keys under external_offers, and every one is expected to produce
        // an offer. None is dropped for its status, including the cancelled, failed and consumed
        // entries.
        Assert.isEqual(14, offers.Count);

        // The expected indices follow the order of keys in the JSON, not offer_datetime. For
        // example, offers[3] is dated 04:18:11 but offers[4] is dated 04:07:27. Reordering the
        // JSON entries would break every index below.
        ExternalOfferWallCurrencyPremium offer_0 = offers[0] as ExternalOfferWallCurrencyPremium;
        Assert.isNotNull(offer_0);
        Assert.isEqual("c6312f54db284a9fc7fd6ffd16cc092ef8fe444d", offer_0.ID);
        // The pairs asserted across this test tie each raw status value to an enum member: 2 gives
        // ReadyToConsume, 4 Cancelled, 1 Pending, 0 GeneralFailure and 3 Consumed.
        Assert.isEqual(ExternalOfferStatus.ReadyToConsume, offer_0.Status);
        Assert.isEqual(ExternalOfferItemType.OfferWallCurrencyPremium, offer_0.ItemType);
        Assert.isEqual(ExternalOfferType.OfferWall, offer_0.OfferType);
        // The offer_datetime string "2018-04-10 01:32:33" is expected back as the same wall-clock
        // time.
        Assert.isEqual(Convert.ToDateTime("2018-04-10 01:32:33"), offer_0.DateCreated);
        // No offer is expected to be busy straight after loading, whatever its status.
        Assert.isFalse(offer_0.IsBusy);
        Assert.isFalse(offer_0.IsShopVideoOffer);
        Assert.isFalse(offer_0.IsWelcomeBackVideoOffer);
        // Offer-wall game_data carries the amount as the string "4" under "gems". The parser must
        // therefore accept a numeric string and map the key to CurrencyPremium with Amount 4.
        Assert.isEqual(PlayerResourceType.CurrencyPremium, offer_0.ChangeData.PlayerResourceType);
        Assert.isEqual(4, offer_0.ChangeData.Amount);

        // This entry has the same shape as offers[0] but uses the "soft" key with "5". With
        // offer_type 1 it is again an offer wall, so neither video flag is set.
        ExternalOfferWallCurrencySoft offer_1 = offers[1] as ExternalOfferWallCurrencySoft;
        Assert.isNotNull(offer_1);
        Assert.isEqual("c6312f54db284a9fc7fd6ffd16cc092ef8fe444e", offer_1.ID);
        Assert.isEqual(ExternalOfferStatus.ReadyToConsume, offer_1.Status);
        Assert.isEqual(ExternalOfferItemType.OfferWallCurrencySoft, offer_1.ItemType);
        Assert.isEqual(ExternalOfferType.OfferWall, offer_1.OfferType);
        Assert.isEqual(Convert.ToDateTime("2018-04-10 01:45:33"), offer_1.DateCreated);
        Assert.isFalse(offer_1.IsBusy);
        Assert.isFalse(offer_1.IsShopVideoOffer);
        Assert.isFalse(offer_1.IsWelcomeBackVideoOffer);
        Assert.isEqual(PlayerResourceType.CurrencySoft, offer_1.ChangeData.PlayerResourceType);
        Assert.isEqual(5, offer_1.ChangeData.Amount);

        // This is the first video offer. Its amount comes from game_data.rewards.amount, which is
        // 40. IsShopVideoOffer is true even though the status is Cancelled, so the shop flag
        // depends on the item kind, not on the status.
        ExternalOfferCurrencySoft offer_2 = offers[2] as ExternalOfferCurrencySoft;
        Assert.isNotNull(offer_2);
        Assert.isEqual("38f6172ddbf01814af80b4220d457cce2eaf4f71", offer_2.ID);
        Assert.isEqual(ExternalOfferStatus.Cancelled, offer_2.Status);
        Assert.isEqual(ExternalOfferItemType.VideoCurrencySoft, offer_2.ItemType);
        Assert.isEqual(ExternalOfferType.Video, offer_2.OfferType);
        Assert.isEqual(Convert.ToDateTime("2018-04-10 03:53:50"), offer_2.DateCreated);
        Assert.isFalse(offer_2.IsBusy);
        Assert.isTrue(offer_2.IsShopVideoOffer);
        Assert.isFalse(offer_2.IsWelcomeBackVideoOffer);
        Assert.isEqual(PlayerResourceType.CurrencySoft, offer_2.ChangeData.PlayerResourceType);
        Assert.isEqual(40, offer_2.ChangeData.Amount);

        // The rewards type "premium" gives CurrencyPremium with Amount 2. The rewards "title" text
        // is not part of any assertion.
        ExternalOfferCurrencyPremium offer_3 = offers[3] as ExternalOfferCurrencyPremium;
        Assert.isNotNull(offer_3);
        Assert.isEqual("a8c8ed0d4716a095147eb674eadaf3f4fe544e47", offer_3.ID);
        Assert.isEqual(ExternalOfferStatus.Pending, offer_3.Status);
        Assert.isEqual(ExternalOfferItemType.VideoCurrencyPremium, offer_3.ItemType);
        Assert.isEqual(ExternalOfferType.Video, offer_3.OfferType);
        Assert.isEqual(Convert.ToDateTime("2018-04-10 04:18:11"), offer_3.DateCreated);
        Assert.isFalse(offer_3.IsBusy);
        Assert.isTrue(offer_3.IsShopVideoOffer);
        Assert.isFalse(offer_3.IsWelcomeBackVideoOffer);
        Assert.isEqual(PlayerResourceType.CurrencyPremium, offer_3.ChangeData.PlayerResourceType);
        Assert.isEqual(2, offer_3.ChangeData.Amount);

        // This card reward has no "type" field, only "id" and "amount". The card is resolved from
        // "U1004" through the card manager hook set in setup.
        ExternalOfferCards offer_4 = offers[4] as ExternalOfferCards;
        Assert.isNotNull(offer_4);
        Assert.isEqual("88636de499d70aeeb5a44c6939c4139e871803d9", offer_4.ID);
        Assert.isEqual(ExternalOfferStatus.GeneralFailure, offer_4.Status);
        Assert.isEqual(ExternalOfferItemType.VideoCards, offer_4.ItemType);
        Assert.isEqual(ExternalOfferType.Video, offer_4.OfferType);
        Assert.isEqual(Convert.ToDateTime("2018-04-10 04:07:27"), offer_4.DateCreated);
        Assert.isFalse(offer_4.IsBusy);
        Assert.isTrue(offer_4.IsShopVideoOffer);
        Assert.isFalse(offer_4.IsWelcomeBackVideoOffer);
        // Card offers expose CardReference and Amount directly instead of ChangeData. Amount is 1
        // here, from rewards.amount.
        Assert.isEqual("U1004", offer_4.CardReference.BaseID);
        Assert.isEqual(1, offer_4.Amount);

        // The Silver Chest rewards carry a "contents" block with currencies and cards. Only the
        // chest type and arena are checked here; the card amounts and overflow fields inside
        // contents are not.
        ExternalOfferChest offer_5 = offers[5] as ExternalOfferChest;
        Assert.isNotNull(offer_5);
        Assert.isEqual("f155f7b5041e14dbaa9ee6feeb9848a406be738b", offer_5.ID);
        Assert.isEqual(ExternalOfferStatus.Consumed, offer_5.Status);
        Assert.isEqual(ExternalOfferItemType.VideoChest, offer_5.ItemType);
        Assert.isEqual(ExternalOfferType.Video, offer_5.OfferType);
        Assert.isEqual(Convert.ToDateTime("2018-04-10 04:11:02"), offer_5.DateCreated);
        Assert.isFalse(offer_5.IsBusy);
        Assert.isTrue(offer_5.IsShopVideoOffer);
        Assert.isFalse(offer_5.IsWelcomeBackVideoOffer);
        Assert.isEqual(ChestType.Silver, offer_5.Chest.ChestType);
        Assert.isEqual(0, offer_5.Chest.Arena);

        // This entry keeps its chest under game_data "chests" instead of "rewards". It is built as
        // a chest modification, and the "mythic" type maps to ChestType.Mythic.
        ExternalOfferChestModification offer_6 = offers[6] as ExternalOfferChestModification;
        Assert.isNotNull(offer_6);
        Assert.isEqual("5ef500b2288c37575fc60b5c3a1416b7b4c9ba28", offer_6.ID);
        Assert.isEqual(ExternalOfferStatus.Pending, offer_6.Status);
        Assert.isEqual(ExternalOfferItemType.VideoChestUpgrade, offer_6.ItemType);
        Assert.isEqual(ExternalOfferType.Video, offer_6.OfferType);
        Assert.isEqual(Convert.ToDateTime("2018-04-10 07:28:56"), offer_6.DateCreated);
        Assert.isFalse(offer_6.IsBusy);
        // A chest upgrade is a video offer (offer_type 2) but is not a shop video offer. The shop
        // flag is set only for the video kinds at offers[2] to [5].
        Assert.isFalse(offer_6.IsShopVideoOffer);
        Assert.isFalse(offer_6.IsWelcomeBackVideoOffer);
        Assert.isEqual(ChestType.Mythic, offer_6.Chest.ChestType);
        Assert.isEqual(0, offer_6.Chest.Arena);

        // This is the first welcome-back entry. It reuses the ExternalOfferCurrencyPremium class
        // with a different ItemType, so the class alone does not tell shop and welcome-back offers
        // apart.
        ExternalOfferCurrencyPremium offer_7 = offers[7] as ExternalOfferCurrencyPremium;
        Assert.isNotNull(offer_7);
        Assert.isEqual("a7d9c5839bbe002ab5a3337f2474951c006a3b03", offer_7.ID);
        Assert.isEqual(ExternalOfferStatus.Pending, offer_7.Status);
        Assert.isEqual(ExternalOfferItemType.WelcomeBackVideoCurrencyPremium, offer_7.ItemType);
        Assert.isEqual(ExternalOfferType.Video, offer_7.OfferType);
        // The raw value "2018-07-05T19:47:42+00:00" is ISO 8601 with an offset. DateTime equality
        // compares ticks only, so the parser must keep 19:47:42 without shifting it by the offset.
        Assert.isEqual(Convert.ToDateTime("2018-07-05 19:47:42"), offer_7.DateCreated);
        Assert.isFalse(offer_7.IsBusy);
        Assert.isFalse(offer_7.IsShopVideoOffer);
        Assert.isTrue(offer_7.IsWelcomeBackVideoOffer);
        Assert.isEqual(PlayerResourceType.CurrencyPremium, offer_7.ChangeData.PlayerResourceType);
        Assert.isEqual(2, offer_7.ChangeData.Amount);

        // Here rewards.external_offer_item_name is the string "WB_VIDEO_CURRENCY_GEMS" and not a
        // number. ItemType is still expected to be WelcomeBackVideoCurrencySoft, which follows the
        // outer item_name 10 and the rewards type "soft".
        ExternalOfferCurrencySoft offer_8 = offers[8] as ExternalOfferCurrencySoft;
        Assert.isNotNull(offer_8);
        Assert.isEqual("7ac08843c92d5607a1dcbcd1da1675baf7874b89", offer_8.ID);
        Assert.isEqual(ExternalOfferStatus.Pending, offer_8.Status);
        Assert.isEqual(ExternalOfferItemType.WelcomeBackVideoCurrencySoft, offer_8.ItemType);
        Assert.isEqual(ExternalOfferType.Video, offer_8.OfferType);
        Assert.isEqual(Convert.ToDateTime("2018-07-05 19:47:22"), offer_8.DateCreated);
        Assert.isFalse(offer_8.IsBusy);
        Assert.isFalse(offer_8.IsShopVideoOffer);
        Assert.isTrue(offer_8.IsWelcomeBackVideoOffer);
        Assert.isEqual(PlayerResourceType.CurrencySoft, offer_8.ChangeData.PlayerResourceType);
        // The amount 50 comes from rewards.amount. The rewards title and the inner item-name
        // string play no part in the value.
        Assert.isEqual(50, offer_8.ChangeData.Amount);

        // Three entries share item_name 11. Each is expected as a separate offer, so offers are
        // keyed by their hash ID and not by item kind.
        ExternalOfferCards offer_9 = offers[9] as ExternalOfferCards;
        Assert.isNotNull(offer_9);
        Assert.isEqual("dbfc6d40d5b27fcbed802bac097666b18e5eb7b9", offer_9.ID);
        Assert.isEqual(ExternalOfferStatus.Pending, offer_9.Status);
        Assert.isEqual(ExternalOfferItemType.WelcomeBackVideoCards, offer_9.ItemType);
        Assert.isEqual(ExternalOfferType.Video, offer_9.OfferType);
        Assert.isEqual(Convert.ToDateTime("2018-07-05 19:45:21"), offer_9.DateCreated);
        Assert.isFalse(offer_9.IsBusy);
        Assert.isFalse(offer_9.IsShopVideoOffer);
        Assert.isTrue(offer_9.IsWelcomeBackVideoOffer);
        Assert.isEqual("U1001", offer_9.CardReference.BaseID);
        Assert.isEqual(5, offer_9.Amount);

        // The rarity field "rare" is present in the JSON but not checked. Only the card id U1002
        // and the amount 1 are verified.
        ExternalOfferCards offer_10 = offers[10] as ExternalOfferCards;
        Assert.isNotNull(offer_10);
        Assert.isEqual("574f70369158a94d42c3c42d79ff54a070f9bf11", offer_10.ID);
        Assert.isEqual(ExternalOfferStatus.Pending, offer_10.Status);
        Assert.isEqual(ExternalOfferItemType.WelcomeBackVideoCards, offer_10.ItemType);
        Assert.isEqual(ExternalOfferType.Video, offer_10.OfferType);
        Assert.isEqual(Convert.ToDateTime("2018-07-05 19:46:22"), offer_10.DateCreated);
        Assert.isFalse(offer_10.IsBusy);
        Assert.isFalse(offer_10.IsShopVideoOffer);
        Assert.isTrue(offer_10.IsWelcomeBackVideoOffer);
        Assert.isEqual("U1002", offer_10.CardReference.BaseID);
        Assert.isEqual(1, offer_10.Amount);

        // This is the last of the three item_name 11 offers, with card U1003 and Amount 1. Its
        // datetime 19:47:03 is later than the offer at index 10, yet it still sits at the index
        // its JSON position gives it.
        ExternalOfferCards offer_11 = offers[11] as ExternalOfferCards;
        Assert.isNotNull(offer_11);
        Assert.isEqual("9eae82ad11818b3a0701ae48d0658effbf8de560", offer_11.ID);
        Assert.isEqual(ExternalOfferStatus.Pending, offer_11.Status);
        Assert.isEqual(ExternalOfferItemType.WelcomeBackVideoCards, offer_11.ItemType);
        Assert.isEqual(ExternalOfferType.Video, offer_11.OfferType);
        Assert.isEqual(Convert.ToDateTime("2018-07-05 19:47:03"), offer_11.DateCreated);
        Assert.isFalse(offer_11.IsBusy);
        Assert.isFalse(offer_11.IsShopVideoOffer);
        Assert.isTrue(offer_11.IsWelcomeBackVideoOffer);
        Assert.isEqual("U1003", offer_11.CardReference.BaseID);
        Assert.isEqual(1, offer_11.Amount);

        // Welcome-back chest contents list cards with "rarity" instead of the "amount_before" and
        // "overflow_currency_soft" fields seen at offers[5]. Both shapes must parse into an
        // ExternalOfferChest.
        ExternalOfferChest offer_12 = offers[12] as ExternalOfferChest;
        Assert.isNotNull(offer_12);
        Assert.isEqual("332efb51c7ba6a23925f7d1f072bf39f9fdffa3b", offer_12.ID);
        Assert.isEqual(ExternalOfferStatus.Pending, offer_12.Status);
        Assert.isEqual(ExternalOfferItemType.WelcomeBackVideoChest, offer_12.ItemType);
        Assert.isEqual(ExternalOfferType.Video, offer_12.OfferType);
        Assert.isEqual(Convert.ToDateTime("2018-07-05 19:47:57"), offer_12.DateCreated);
        Assert.isFalse(offer_12.IsBusy);
        Assert.isFalse(offer_12.IsShopVideoOffer);
        Assert.isTrue(offer_12.IsWelcomeBackVideoOffer);
        Assert.isEqual(ChestType.Silver, offer_12.Chest.ChestType);
        Assert.isEqual(0, offer_12.Chest.Arena);

        // This is the second entry with item_name 12. The rewards type "wooden" maps to
        // ChestType.Wooden, and arena 0 passes through unchanged.
        ExternalOfferChest offer_13 = offers[13] as ExternalOfferChest;
        Assert.isNotNull(offer_13);
        Assert.isEqual("7f945f0cb3eb46f0db2ad7467d4d09d60f58c930", offer_13.ID);
        Assert.isEqual(ExternalOfferStatus.Pending, offer_13.Status);
        Assert.isEqual(ExternalOfferItemType.WelcomeBackVideoChest, offer_13.ItemType);
        Assert.isEqual(ExternalOfferType.Video, offer_13.OfferType);
        Assert.isEqual(Convert.ToDateTime("2018-07-05 19:48:14"), offer_13.DateCreated);
        Assert.isFalse(offer_13.IsBusy);
        Assert.isFalse(offer_13.IsShopVideoOffer);
        Assert.isTrue(offer_13.IsWelcomeBackVideoOffer);
        Assert.isEqual(ChestType.Wooden, offer_13.Chest.ChestType);
        Assert.isEqual(0, offer_13.Chest.Arena);
    }

    //--------------------------------------------------------------------------------

    [UnitTestMethod]
    public void test_get_chest_expedite_type_false_0_0()
    {
        // With false as the first argument, every tested pair of numbers, including 0 and 0,
        // returns CurrencyPremium.
        ChestExpediteType expedite_type = ExternalOfferManager.get_chest_expedite_type(false, 0, 0);
        Assert.isEqual(ChestExpediteType.CurrencyPremium, expedite_type);
    }

    //--------------------------------------------------------------------------------

    [UnitTestMethod]
    public void test_get_chest_expedite_type_false_9_9()
    {
        // Equal non-zero numbers do not change the false case either.
        ChestExpediteType expedite_type = ExternalOfferManager.get_chest_expedite_type(false, 9, 9);
        Assert.isEqual(ChestExpediteType.CurrencyPremium, expedite_type);
    }

    //--------------------------------------------------------------------------------

    [UnitTestMethod]
    public void test_get_chest_expedite_type_false_9_0()
    {
        // A non-zero second argument with a zero third one still returns CurrencyPremium when the
        // flag is false.
        ChestExpediteType expedite_type = ExternalOfferManager.get_chest_expedite_type(false, 9, 0);
        Assert.isEqual(ChestExpediteType.CurrencyPremium, expedite_type);
    }

    //--------------------------------------------------------------------------------

    [UnitTestMethod]
    public void test_get_chest_expedite_type_false_0_9()
    {
        // This is the one pair that yields VideoSpeedUp when the flag is true; here the false flag
        // keeps the result at CurrencyPremium.
        ChestExpediteType expedite_type = ExternalOfferManager.get_chest_expedite_type(false, 0, 9);
        Assert.isEqual(ChestExpediteType.CurrencyPremium, expedite_type);
    }

    //--------------------------------------------------------------------------------

    [UnitTestMethod]
    public void test_get_chest_expedite_type_false_0_negative_9()
    {
        // A negative third argument is accepted without error and, with false, still gives
        // CurrencyPremium.
        ChestExpediteType expedite_type = ExternalOfferManager.get_chest_expedite_type(false, 0, -9);
        Assert.isEqual(ChestExpediteType.CurrencyPremium, expedite_type);
    }

    //--------------------------------------------------------------------------------

    [UnitTestMethod]
    public void test_get_chest_expedite_type_true_0_0()
    {
        // With true, the result switches to a video type. Zero for both numbers gives
        // VideoOpenNow.
        ChestExpediteType expedite_type = ExternalOfferManager.get_chest_expedite_type(true, 0, 0);
        Assert.isEqual(ChestExpediteType.VideoOpenNow, expedite_type);
    }

    //--------------------------------------------------------------------------------

    [UnitTestMethod]
    public void test_get_chest_expedite_type_true_9_9()
    {
        // Both numbers at 9 still give VideoOpenNow. So a positive third argument alone is not
        // enough for VideoSpeedUp; the second must also be 0.
        ChestExpediteType expedite_type = ExternalOfferManager.get_chest_expedite_type(true, 9, 9);
        Assert.isEqual(ChestExpediteType.VideoOpenNow, expedite_type);
    }

    //--------------------------------------------------------------------------------

    [UnitTestMethod]
    public void test_get_chest_expedite_type_true_9_0()
    {
        // A zero third argument gives VideoOpenNow regardless of the second.
        ChestExpediteType expedite_type = ExternalOfferManager.get_chest_expedite_type(true, 9, 0);
        Assert.isEqual(ChestExpediteType.VideoOpenNow, expedite_type);
    }

    //--------------------------------------------------------------------------------

    [UnitTestMethod]
    public void test_get_chest_expedite_type_true_0_9()
    {
        // This is the only tested input that returns VideoSpeedUp: the flag is true, the second
        // argument is 0 and the third is positive (9).
        ChestExpediteType expedite_type = ExternalOfferManager.get_chest_expedite_type(true, 0, 9);
        Assert.isEqual(ChestExpediteType.VideoSpeedUp, expedite_type);
    }

    //--------------------------------------------------------------------------------

    [UnitTestMethod]
    public void test_get_chest_expedite_type_true_0_negative_9()
    {
        // A negative third argument is treated like zero and gives VideoOpenNow, not VideoSpeedUp.
        ChestExpediteType expedite_type = ExternalOfferManager.get_chest_expedite_type(true, 0, -9);
        Assert.isEqual(ChestExpediteType.VideoOpenNow, expedite_type);
    }
}
