using UnityEngine;
using UnitTest;
using System;

/// <summary>
/// Checks ObjectHelper's try_get_* readers, which pull a typed value out of an object and return
/// false when they cannot. One object variable is reused, and each section reassigns it before the
/// call.
/// </summary>
public class UnitTestObjectHelper : TestCase
{
    public UnitTestObjectHelper()
    {
    }

    //--------------------- Public Methods ------------------------

    [UnitTest.UnitTestMethod]
    public void test_settings()
    {
        // Fallbacks passed to the readers; each is its type's default value.
        const bool default_bool_value = false;
        DateTime default_date_time_value = default(DateTime);
        const double default_double_value = 0.0;
        const UnitTestEnum default_enum_value = UnitTestEnum.A;
        const float default_float_value = 0.0f;
        const int default_int_value = 0;
        const string default_string_value = null;

        //set up
        var test_class_container = new TestClass();
        // This overload takes no fallback.
        TestClass test_class_container_result;

        //execute successful
        bool successful = ObjectHelper.try_get_object(test_class_container, out test_class_container_result);

        //verify result
        Assert.isTrue(successful);

        //verify property retrieval
        Assert.isNotNull(test_class_container_result);

        //unsuccessful
        test_class_container = null;

        //execute unsuccessful
        successful = ObjectHelper.try_get_object(test_class_container, out test_class_container_result);

        //verify result
        Assert.isFalse(successful);


        //set up
        object container = true;
        bool bool_result;

        //execute successful
        successful = ObjectHelper.try_get_bool(container, out bool_result, default_bool_value);

        //verify result
        Assert.isTrue(successful);

        //verify property retrieval
        Assert.isTrue(bool_result);


        //unsuccessful
        container = null;
        
        //execute unsuccessful
        successful = ObjectHelper.try_get_bool(container, out bool_result, default_bool_value);

        //verify result
        Assert.isFalse(successful);


        //set up
        DateTime date_time = DateTime.Now.AddHours(9);
        
        // The DateTime is boxed into object, and the read must return the same instant, ticks
        // included.
        container = date_time;
        // default(DateTime) is DateTime.MinValue, so the null case below expects the fallback, and
        // that case is expected to report success.
        DateTime date_time_result;

        //execute successful
        successful = ObjectHelper.try_get_date_time(container, out date_time_result, default_date_time_value);

        //verify result
        Assert.isTrue(successful);

        //verify property retrieval
        Assert.isEqual(date_time_result, date_time);


        //unsuccessful
        container = null;

        //execute unsuccessful
        successful = ObjectHelper.try_get_date_time(container, out date_time_result, default_date_time_value);

        //verify result
        Assert.isTrue(successful);

        //verify property retrieval
        Assert.isEqual(date_time_result, DateTime.MinValue);


        //set up
        const double double_test = 89.0;
        // 89.0 is exact in binary, so the equality check below needs no tolerance.
        container = double_test;
        double double_result;

        //execute
        successful = ObjectHelper.try_get_double(container, out double_result, default_double_value);

        //verify result
        Assert.isTrue(successful);

        //verify property retrieval
        Assert.isEqual(double_result, double_test);


        //unsuccessful
        container = null;

        //execute unsuccessful
        successful = ObjectHelper.try_get_double(container, out double_result, default_double_value);

        //verify result
        Assert.isFalse(successful);


        //set up Enum as enum
        container = UnitTestEnum.C;
        UnitTestEnum enum_result;

        //execute Enum as enum
        successful = ObjectHelper.try_get_enum(container, out enum_result, default_enum_value);

        //verify Enum as enum
        Assert.isTrue(successful);
        Assert.isEqual(enum_result, UnitTestEnum.C);


        //set up Enum as int
        container = (int)UnitTestEnum.B;
        
        //execute Enum as int
        successful = ObjectHelper.try_get_enum(container, out enum_result, default_enum_value);

        //verify Enum as int
        Assert.isTrue(successful);
        // UnitTestEnum.B is 1 by declaration order. A boxed int that names a member is expected to
        // convert, and -1, which names none, to fail.
        Assert.isEqual(enum_result, UnitTestEnum.B);


        //set up Enum as invalid int
        container = -1;

        //execute Enum as invalid int
        successful = ObjectHelper.try_get_enum(container, out enum_result, default_enum_value);

        //verify Enum as invalid int
        Assert.isFalse(successful);


        //unsuccessful
        container = UnitTestEnum.B;
        // The B assignment is overwritten at once, so only null reaches try_get_enum.
        container = null;

        //execute unsuccessful
        successful = ObjectHelper.try_get_enum(container, out enum_result, default_enum_value);

        //verify result
        Assert.isFalse(successful);


        //set up
        const float float_test = 47.0f;
        // 47.0f is exact in binary, so plain equality holds.
        container = float_test;
        float float_result;

        //execute
        successful = ObjectHelper.try_get_float(container, out float_result, default_float_value);

        //verify result
        Assert.isTrue(successful);

        //verify property retrieval
        Assert.isEqual(float_result, float_test);


        //unsuccessful
        container = null;

        //execute unsuccessful
        successful = ObjectHelper.try_get_float(container, out float_result, default_float_value);

        //verify result
        Assert.isFalse(successful);


        //set up
        const int int_test = 1234;
        container = int_test;
        int int_result;

        //execute
        successful = ObjectHelper.try_get_int(container, out int_result, default_int_value);

        //verify result
        Assert.isTrue(successful);

        //verify property retrieval
        Assert.isEqual(int_result, int_test);


        //unsuccessful
        container = null;

        //execute unsuccessful
        successful = ObjectHelper.try_get_int(container, out int_result, default_int_value);

        //verify result
        Assert.isFalse(successful);

        //set up
        const string string_test = "Sub-Bug";
        // Strings go through the generic try_get_object overload with a null fallback.
        container = string_test;
        string string_result;

        //execute
        successful = ObjectHelper.try_get_object(container, out string_result, default_string_value);

        //verify result
        Assert.isTrue(successful);

        //verify property retrieval
        Assert.isEqual(string_result, string_test);

        //unsuccessful
        container = null;

        //execute unsuccessful
        successful = ObjectHelper.try_get_object(container, out string_result, default_string_value);

        //verify result
        Assert.isFalse(successful);
    }

    //--------------------- Private Nested Classes ------------------------

    private class TestClass
    {
        /// <summary>
        /// Any instance will do; the test only checks that a non-null object comes back.
        /// </summary>
        public TestClass() { }
    }

    //--------------------- Private Nested Enums ------------------------

    private enum UnitTestEnum
    {
        /// <summary>
        /// Values follow declaration order, A = 0, B = 1, C = 2; the int case relies on B being 1.
        /// </summary>
        A,
        B,
        C
    }
}
