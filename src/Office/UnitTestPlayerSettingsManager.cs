/*
 * Exercises the shared Main.PlayerSettingsManager instance. It first reads seven typed keys with
 * defaults, then writes each one and reads it back. The first block relies on none of these keys
 * holding a stored value, so every getter returns its default. The second block then writes
 * values, so the two blocks must run in this order. The test does not remove the values it writes.
 */
using System;
using UnityEngine;
using UnitTest;

public class UnitTestPlayerSettingsManager : TestCase
{
    public UnitTestPlayerSettingsManager()
    {
    }

    //--------------------- Public Methods ------------------------

    [UnitTest.UnitTestMethod]
    public void test_settings()
    {
        //setup
        PlayerSettingsManager player_settings = Main.PlayerSettingsManager;

        //execute
        bool bool_result = player_settings.get_bool("test_get_bool", true);
        // This default comes from the clock, so the equality below can only hold when the key has
        // no stored value.
        DateTime date_time_default = DateTime.Now.AddMonths(5);
        DateTime date_time_result = player_settings.get_date_time("test_date_time", date_time_default);
        double test_double = player_settings.get_double("test_get_double", 11.0);
        UnitTestEnum enum_result = player_settings.get_enum("test_get_enum", UnitTestEnum.C);
        float float_result = player_settings.get_float("test_get_float", 16.0f);
        int int_result = player_settings.get_int("test_get_int", 3);
        string string_result = player_settings.get_string("test_get_string", "Cmon");

        //verify
        Assert.isTrue(bool_result);
        // DateTime equality compares ticks, so the returned value must be exactly the default
        // passed in.
        Assert.isEqual(date_time_result, date_time_default);
        Assert.isEqual(test_double, 11.0);
        Assert.isEqual(enum_result, UnitTestEnum.C);
        Assert.isEqual(float_result, 16.0f);
        Assert.isEqual(int_result, 3);
        Assert.isEqual(string_result, "Cmon");


        //execute bool
        player_settings.set_bool("test_get_bool", false);

        //verify bool
        Assert.isFalse(player_settings.get_bool("test_get_bool", false));

        //execute bool
        player_settings.set_bool("test_get_bool", true);

        //verify bool
        Assert.isTrue(player_settings.get_bool("test_get_bool", false));


        //execute DateTime
        date_time_result = DateTime.Now.AddDays(5);
        // The read-back uses new DateTime() as its default, so a match shows the written value was
        // stored and returned to the tick.
        player_settings.set_date_time("test_date_time", date_time_result);

        //verify DateTime
        Assert.isEqual(player_settings.get_date_time("test_date_time", new DateTime()), date_time_result);


        //execute double
        const double double_test = 654.0;
        // Each read-back uses a default different from the value just written, so a pass cannot
        // come from the fallback.
        player_settings.set_double("test_get_double", double_test);

        //verify double
        Assert.isEqual(player_settings.get_double("test_get_double", 0.0), double_test);


        //execute Enum
        const UnitTestEnum enum_test = UnitTestEnum.B;
        // A is the fallback in the read below and differs from the written B, so the check shows
        // the enum value itself was stored.
        player_settings.set_enum("test_get_enum", enum_test);

        //verify Enum
        Assert.isEqual(player_settings.get_enum("test_get_enum", UnitTestEnum.A), enum_test);


        //execute float
        const float float_test = 987.0f;
        player_settings.set_float("test_get_float", float_test);

        //verify float
        Assert.isEqual(player_settings.get_float("test_get_float", 0.0f), float_test);


        //execute int
        const int int_test = 123456;
        // 123456 differs from both the earlier default 3 and the read default 0.
        player_settings.set_int("test_get_int", int_test);

        //verify int
        Assert.isEqual(player_settings.get_int("test_get_int", 0), int_test);


        //execute string
        const string string_test = "At What Cost?";
        // The read default is null, so a missing key would fail the equality against the non-null
        // text.
        player_settings.set_string("test_get_string", string_test);

        //verify string
        Assert.isEqual(player_settings.get_string("test_get_string", null), string_test);
    }

    //--------------------- Private Nested Enums ------------------------

    private enum UnitTestEnum
    {
        A,
        B,
        C
    }
}
