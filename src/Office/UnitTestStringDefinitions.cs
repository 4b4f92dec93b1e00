/*
 * Pins down the text StringDefinitions produces for durations given in seconds, with one fixed
 * input per test. For build_timer(seconds, n), the output starts at the largest nonzero unit among
 * days, hours, minutes and seconds. It shows up to n units, where 0 and 1 both give one. Zero
 * units after the first are kept, values are truncated rather than rounded, and nothing goes below
 * seconds. For build_timer_chest_duration, hours are the largest unit, with at most two units, no
 * trailing zero unit, and seconds only under an hour.
 */
using UnityEngine;
using UnitTest;

/// <summary>
/// Test names give the seconds and then the unit count or, for chest durations, only the seconds.
/// </summary>
public class UnitTestStringDefinitions : TestCase
{
    /// <summary>
    /// Needs no fixture state; each test calls the static StringDefinitions methods directly.
    /// </summary>
    public UnitTestStringDefinitions()
    {
    }

    //--------------------- Public Methods ------------------------

    [UnitTest.UnitTestMethod]
    public void test_build_timer_1000000_0()
    {
        //execute
        string timer = StringDefinitions.build_timer(1000000.0, 0);

        //verify
        Assert.isEqual("11d", timer);
    }

    /// <summary>
    /// A count of 1 gives the same single unit as 0, so neither shows the hours left after 11 days.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_1000000_1()
    {
        //execute
        string timer = StringDefinitions.build_timer(1000000.0, 1);

        //verify
        Assert.isEqual("11d", timer);
    }

    /// <summary>
    /// 1,000,000 - 11 × 86,400 = 49,600 seconds, and 49,600 / 3,600 = 13.78 is cut to 13h, not
    /// rounded to 14h.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_1000000_2()
    {
        //execute
        string timer = StringDefinitions.build_timer(1000000.0, 2);

        //verify
        Assert.isEqual("11d 13h", timer);
    }

    /// <summary>
    /// After 13h the remainder is 2,800 seconds, whose whole minutes give 46m.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_1000000_3()
    {
        //execute
        string timer = StringDefinitions.build_timer(1000000.0, 3);

        //verify
        Assert.isEqual("11d 13h 46m", timer);
    }

    /// <summary>
    /// The last 2,800 - 46 × 60 = 40 seconds fill the fourth unit, so all four units appear.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_1000000_4()
    {
        //execute
        string timer = StringDefinitions.build_timer(1000000.0, 4);

        //verify
        Assert.isEqual("11d 13h 46m 40s", timer);
    }

    /// <summary>
    /// 100,000 seconds is 1.16 days, and the single unit truncates it to 1d.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_100000_0()
    {
        //execute
        string timer = StringDefinitions.build_timer(100000.0, 0);

        //verify
        Assert.isEqual("1d", timer);
    }

    /// <summary>
    /// Count 1 matches count 0 for this input.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_100000_1()
    {
        //execute
        string timer = StringDefinitions.build_timer(100000.0, 1);

        //verify
        Assert.isEqual("1d", timer);
    }

    /// <summary>
    /// 100,000 - 86,400 = 13,600 seconds, giving 3h with 2,800 seconds left.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_100000_2()
    {
        //execute
        string timer = StringDefinitions.build_timer(100000.0, 2);

        //verify
        Assert.isEqual("1d 3h", timer);
    }

    /// <summary>
    /// The 2,800 remaining seconds give 46m, as in the 1,000,000 case.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_100000_3()
    {
        //execute
        string timer = StringDefinitions.build_timer(100000.0, 3);

        //verify
        Assert.isEqual("1d 3h 46m", timer);
    }

    /// <summary>
    /// The 40 leftover seconds complete the four units.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_100000_4()
    {
        //execute
        string timer = StringDefinitions.build_timer(100000.0, 4);

        //verify
        Assert.isEqual("1d 3h 46m 40s", timer);
    }

    /// <summary>
    /// Exactly one day, so days are the largest unit even with nothing left over.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_86400_0()
    {
        //execute
        string timer = StringDefinitions.build_timer(86400.0, 0);

        //verify
        Assert.isEqual("1d", timer);
    }

    /// <summary>
    /// Count 1 matches count 0 here too.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_86400_1()
    {
        //execute
        string timer = StringDefinitions.build_timer(86400.0, 1);

        //verify
        Assert.isEqual("1d", timer);
    }

    /// <summary>
    /// Zero units after the first are still printed, so two units give 1d 0h rather than 1d.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_86400_2()
    {
        //execute
        string timer = StringDefinitions.build_timer(86400.0, 2);

        //verify
        Assert.isEqual("1d 0h", timer);
    }

    /// <summary>
    /// Each extra unit appends another zero, here 0m.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_86400_3()
    {
        //execute
        string timer = StringDefinitions.build_timer(86400.0, 3);

        //verify
        Assert.isEqual("1d 0h 0m", timer);
    }

    /// <summary>
    /// With four units the output runs down to 0s.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_86400_4()
    {
        //execute
        string timer = StringDefinitions.build_timer(86400.0, 4);

        //verify
        Assert.isEqual("1d 0h 0m 0s", timer);
    }

    /// <summary>
    /// Under 86,400 seconds no day unit appears, and 50,000 / 3,600 = 13.9 truncates to 13h.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_50000_0()
    {
        //execute
        string timer = StringDefinitions.build_timer(50000.0, 0);

        //verify
        Assert.isEqual("13h", timer);
    }

    /// <summary>
    /// Count 1 matches count 0.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_50000_1()
    {
        //execute
        string timer = StringDefinitions.build_timer(50000.0, 1);

        //verify
        Assert.isEqual("13h", timer);
    }

    /// <summary>
    /// 50,000 - 13 × 3,600 = 3,200 seconds, whose whole minutes give 53m.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_50000_2()
    {
        //execute
        string timer = StringDefinitions.build_timer(50000.0, 2);

        //verify
        Assert.isEqual("13h 53m", timer);
    }

    /// <summary>
    /// 3,200 - 53 × 60 = 20 seconds complete three units.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_50000_3()
    {
        //execute
        string timer = StringDefinitions.build_timer(50000.0, 3);

        //verify
        Assert.isEqual("13h 53m 20s", timer);
    }

    /// <summary>
    /// Only three units lie from hours down to seconds, so a count of 4 gives the same text as 3.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_50000_4()
    {
        //execute
        string timer = StringDefinitions.build_timer(50000.0, 4);

        //verify
        Assert.isEqual("13h 53m 20s", timer);
    }

    /// <summary>
    /// Exactly one hour gives 1h.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_3600_0()
    {
        //execute
        string timer = StringDefinitions.build_timer(3600.0, 0);

        //verify
        Assert.isEqual("1h", timer);
    }

    /// <summary>
    /// Count 1 matches count 0.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_3600_1()
    {
        //execute
        string timer = StringDefinitions.build_timer(3600.0, 1);

        //verify
        Assert.isEqual("1h", timer);
    }

    /// <summary>
    /// The zero minute is kept as the second unit.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_3600_2()
    {
        //execute
        string timer = StringDefinitions.build_timer(3600.0, 2);

        //verify
        Assert.isEqual("1h 0m", timer);
    }

    /// <summary>
    /// Three units reach seconds: 1h 0m 0s.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_3600_3()
    {
        //execute
        string timer = StringDefinitions.build_timer(3600.0, 3);

        //verify
        Assert.isEqual("1h 0m 0s", timer);
    }

    /// <summary>
    /// Counting from hours only three units exist, so 4 gives the same output as 3.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_3600_4()
    {
        //execute
        string timer = StringDefinitions.build_timer(3600.0, 4);

        //verify
        Assert.isEqual("1h 0m 0s", timer);
    }

    /// <summary>
    /// 3,500 / 60 = 58.3 truncates to 58m, and no hour unit appears below 3,600 seconds.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_3500_0()
    {
        //execute
        string timer = StringDefinitions.build_timer(3500.0, 0);

        //verify
        Assert.isEqual("58m", timer);
    }

    /// <summary>
    /// Count 1 matches count 0.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_3500_1()
    {
        //execute
        string timer = StringDefinitions.build_timer(3500.0, 1);

        //verify
        Assert.isEqual("58m", timer);
    }

    /// <summary>
    /// 3,500 - 58 × 60 = 20 seconds fill the second unit.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_3500_2()
    {
        //execute
        string timer = StringDefinitions.build_timer(3500.0, 2);

        //verify
        Assert.isEqual("58m 20s", timer);
    }

    /// <summary>
    /// From minutes only two units exist, so counts above 2 change nothing.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_3500_3()
    {
        //execute
        string timer = StringDefinitions.build_timer(3500.0, 3);

        //verify
        Assert.isEqual("58m 20s", timer);
    }

    /// <summary>
    /// Count 4 gives the same two units as 2.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_3500_4()
    {
        //execute
        string timer = StringDefinitions.build_timer(3500.0, 4);

        //verify
        Assert.isEqual("58m 20s", timer);
    }

    /// <summary>
    /// Exactly 60 seconds rolls up to 1m rather than 60s.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_60_0()
    {
        //execute
        string timer = StringDefinitions.build_timer(60.0, 0);

        //verify
        Assert.isEqual("1m", timer);
    }

    /// <summary>
    /// Count 1 matches count 0.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_60_1()
    {
        //execute
        string timer = StringDefinitions.build_timer(60.0, 1);

        //verify
        Assert.isEqual("1m", timer);
    }

    /// <summary>
    /// The zero seconds unit is kept when two units are asked for.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_60_2()
    {
        //execute
        string timer = StringDefinitions.build_timer(60.0, 2);

        //verify
        Assert.isEqual("1m 0s", timer);
    }

    /// <summary>
    /// Counts past the two available units leave 1m 0s unchanged.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_60_3()
    {
        //execute
        string timer = StringDefinitions.build_timer(60.0, 3);

        //verify
        Assert.isEqual("1m 0s", timer);
    }

    /// <summary>
    /// Count 4 gives the same text as 2 and 3.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_60_4()
    {
        //execute
        string timer = StringDefinitions.build_timer(60.0, 4);

        //verify
        Assert.isEqual("1m 0s", timer);
    }

    /// <summary>
    /// Under a minute only seconds remain, so every count gives 48s.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_48_0()
    {
        //execute
        string timer = StringDefinitions.build_timer(48.0, 0);

        //verify
        Assert.isEqual("48s", timer);
    }

    /// <summary>
    /// Count 1 gives the same seconds-only text.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_48_1()
    {
        //execute
        string timer = StringDefinitions.build_timer(48.0, 1);

        //verify
        Assert.isEqual("48s", timer);
    }

    /// <summary>
    /// A second unit cannot be added below seconds, so the text stays 48s.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_48_2()
    {
        //execute
        string timer = StringDefinitions.build_timer(48.0, 2);

        //verify
        Assert.isEqual("48s", timer);
    }

    /// <summary>
    /// Count 3 still gives only the seconds unit.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_48_3()
    {
        //execute
        string timer = StringDefinitions.build_timer(48.0, 3);

        //verify
        Assert.isEqual("48s", timer);
    }

    /// <summary>
    /// Count 4 still gives only the seconds unit.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_48_4()
    {
        //execute
        string timer = StringDefinitions.build_timer(48.0, 4);

        //verify
        Assert.isEqual("48s", timer);
    }

    /// <summary>
    /// Zero seconds still produce a unit, 0s, rather than an empty string.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_0_0()
    {
        //execute
        string timer = StringDefinitions.build_timer(0.0, 0);

        //verify
        Assert.isEqual("0s", timer);
    }

    /// <summary>
    /// Count 1 gives the same 0s.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_0_1()
    {
        //execute
        string timer = StringDefinitions.build_timer(0.0, 1);

        //verify
        Assert.isEqual("0s", timer);
    }

    /// <summary>
    /// No zero units are added after seconds, so count 2 still gives 0s.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_0_2()
    {
        //execute
        string timer = StringDefinitions.build_timer(0.0, 2);

        //verify
        Assert.isEqual("0s", timer);
    }

    /// <summary>
    /// Count 3 gives 0s as well.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_0_3()
    {
        //execute
        string timer = StringDefinitions.build_timer(0.0, 3);

        //verify
        Assert.isEqual("0s", timer);
    }

    /// <summary>
    /// Count 4 gives 0s as well.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_0_4()
    {
        //execute
        string timer = StringDefinitions.build_timer(0.0, 4);

        //verify
        Assert.isEqual("0s", timer);
    }

    /// <summary>
    /// Exactly one hour shows 1h with no trailing 0m, unlike build_timer with two units.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_chest_duration_3600()
    {
        //execute
        string timer = StringDefinitions.build_timer_chest_duration(3600);

        //verify
        Assert.isEqual("1h", timer);
    }

    /// <summary>
    /// The single leftover second is dropped once hours are shown.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_chest_duration_3601()
    {
        //execute
        string timer = StringDefinitions.build_timer_chest_duration(3601);

        //verify
        Assert.isEqual("1h", timer);
    }

    /// <summary>
    /// 3,700 - 3,600 = 100 seconds gives 1m, and the remaining 40 seconds are dropped.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_chest_duration_3700()
    {
        //execute
        string timer = StringDefinitions.build_timer_chest_duration(3700);

        //verify
        Assert.isEqual("1h 1m", timer);
    }

    /// <summary>
    /// 1,800 seconds is exactly 30m, and the zero seconds are left out.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_chest_duration_1800()
    {
        //execute
        string timer = StringDefinitions.build_timer_chest_duration(1800);

        //verify
        Assert.isEqual("30m", timer);
    }

    /// <summary>
    /// Below an hour seconds are shown: 1,831 - 30 × 60 = 31s.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_chest_duration_1831()
    {
        //execute
        string timer = StringDefinitions.build_timer_chest_duration(1831);

        //verify
        Assert.isEqual("30m 31s", timer);
    }

    /// <summary>
    /// 7,279 - 2 × 3,600 = 79 seconds, shown as 1m; the other 19 seconds are dropped.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_chest_duration_7279()
    {
        //execute
        string timer = StringDefinitions.build_timer_chest_duration(7279);

        //verify
        Assert.isEqual("2h 1m", timer);
    }

    /// <summary>
    /// Hours never roll up into days here. The expected text equals the one for int.MaxValue:
    /// 2,147,483,647 - 596,523 × 3,600 = 847 seconds, which is 14m 7s. So an input above
    /// int.MaxValue is expected to read as int.MaxValue.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_chest_duration_4294967295()
    {
        //execute
        string timer = StringDefinitions.build_timer_chest_duration(uint.MaxValue);

        //verify
        Assert.isEqual("596523h 14m", timer);
    }

    /// <summary>
    /// 2,147,483,640 - 2,147,482,800 = 840 seconds, exactly 14m.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_chest_duration_2147483640()
    {
        //execute
        string timer = StringDefinitions.build_timer_chest_duration(2147483640);

        //verify
        Assert.isEqual("596523h 14m", timer);
    }

    /// <summary>
    /// One second less leaves 839 seconds, or 13m 59s, which truncates to 13m.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_chest_duration_2147483639()
    {
        //execute
        string timer = StringDefinitions.build_timer_chest_duration(2147483639);

        //verify
        Assert.isEqual("596523h 13m", timer);
    }

    /// <summary>
    /// Under a minute only seconds are shown.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_chest_duration_17()
    {
        //execute
        string timer = StringDefinitions.build_timer_chest_duration(17);

        //verify
        Assert.isEqual("17s", timer);
    }

    /// <summary>
    /// A single-digit value gets no padding: 5s.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_chest_duration_5()
    {
        //execute
        string timer = StringDefinitions.build_timer_chest_duration(5);

        //verify
        Assert.isEqual("5s", timer);
    }

    /// <summary>
    /// Zero gives 0s, matching build_timer.
    /// </summary>
    [UnitTest.UnitTestMethod]
    public void test_build_timer_chest_duration_0()
    {
        //execute
        string timer = StringDefinitions.build_timer_chest_duration(0);

        //verify
        Assert.isEqual("0s", timer);
    }
}
