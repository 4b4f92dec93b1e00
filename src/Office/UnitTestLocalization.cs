/*
 * Checks how GameHelper.format_restful turns a pipe-separated key into text. Each result is
 * compared with Localization.Get and Localization.Format calls built by hand. The first segment is
 * the text key. With three segments, the second is passed through raw and the third is localized
 * before formatting.
 */
using UnityEngine;
using UnitTest;

public class UnitTestLocalization : TestCase
{
    public UnitTestLocalization()
    {
    }

    //--------------------- Public Methods ------------------------

    [UnitTest.UnitTestMethod]
    public void test_resful_localization()
    {
        //setup
        const string key = "LABEL_CLAN_CHAT_PLAYER_WAS_PROMOTED|AtWhatCost|DISPLAY_NAME_CLAN_ROLE_ELDER";
        
        //execute
        string resful_symbol = GameHelper.format_restful(key);

        //verify
        Assert.isEqual(Localization.Format(Localization.Get("LABEL_CLAN_CHAT_PLAYER_WAS_PROMOTED", false), "AtWhatCost", Localization.Get("DISPLAY_NAME_CLAN_ROLE_ELDER", false)), resful_symbol);

        // A key with no pipe is expected to come back as its plain localized text.
        const string key2 = "LABEL_CLAN_CHAT_PLAYER_WAS_PROMOTED";

        //execute
        string resful_symbol2 = GameHelper.format_restful(key2);

        //verify
        Assert.isEqual(Localization.Get("LABEL_CLAN_CHAT_PLAYER_WAS_PROMOTED", false), resful_symbol2);


        // With only one argument segment, the expected result is the localized text alone, with no
        // Format call.
        const string key3 = "LABEL_CLAN_CHAT_PLAYER_WAS_PROMOTED|AtWhatCost";

        //execute
        string resful_symbol3 = GameHelper.format_restful(key3);

        //verify
        Assert.isEqual(Localization.Get("LABEL_CLAN_CHAT_PLAYER_WAS_PROMOTED", false), resful_symbol3);


        // With a fourth segment, the expectation calls Format on the key name itself rather than
        // on its localized text. The extra segment does not appear in it.
        const string key4 = "LABEL_CLAN_CHAT_PLAYER_WAS_PROMOTED|AtWhatCost|DISPLAY_NAME_CLAN_ROLE_ELDER|Extra";

        //execute
        string resful_symbol4 = GameHelper.format_restful(key4);

        //verify
        Assert.isEqual(Localization.Format("LABEL_CLAN_CHAT_PLAYER_WAS_PROMOTED", "AtWhatCost", Localization.Get("DISPLAY_NAME_CLAN_ROLE_ELDER", false)), resful_symbol4);


        // Only pipes separate segments, so a dotted key is expected back unchanged and not
        // localized.
        const string key5 = "LABEL_CLAN_CHAT_PLAYER_WAS_PROMOTED.AtWhatCost.DISPLAY_NAME_CLAN_ROLE_ELDER";

        //execute
        string resful_symbol5 = GameHelper.format_restful(key5);

        //verify
        Assert.isEqual("LABEL_CLAN_CHAT_PLAYER_WAS_PROMOTED.AtWhatCost.DISPLAY_NAME_CLAN_ROLE_ELDER", resful_symbol5);


        // An empty key is expected to yield null rather than an empty string.
        const string key6 = "";

        //execute
        string resful_symbol6 = GameHelper.format_restful(key6);

        //verify
        Assert.isNull(resful_symbol6);


        // Empty segments between pipes are expected to count as arguments: the expected Format
        // gets an empty string, then AtWhatCost. The trailing empty segments are not listed.
        const string key7 = "LABEL_CLAN_CHAT_PLAYER_WAS_PROMOTED||AtWhatCost||||||";

        //execute
        string resful_symbol7 = GameHelper.format_restful(key7);

        //verify
        Assert.isEqual(Localization.Format("LABEL_CLAN_CHAT_PLAYER_WAS_PROMOTED", "", "AtWhatCost"), resful_symbol7);
    }
}
