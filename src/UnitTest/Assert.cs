using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnitTest
{
	/// <summary>
	/// The in-game tests' assertions: a failed one throws AssertionFailedException with a message naming what was
	/// expected and what was got, which fails the running test.
	/// </summary>
	public static class Assert
	{
		#region Assertions
		public static void isTrue(bool condition)
		{
			if (!condition)
			{
				fail("Expected true, got false");
			}
		}

		public static void isFalse(bool condition)
		{
			if (condition)
			{
				fail("Expected false, got true");
			}
		}

		public static void isNull(object value)
		{
			if (!is_null(value))
			{
				fail("Expected null, got " + describe(value));
			}
		}

		public static void isNotNull(object value)
		{
			if (is_null(value))
			{
				fail("Expected a value, got null");
			}
		}

		public static void isEqual<T>(T expected, T actual)
		{
			if (!EqualityComparer<T>.Default.Equals(expected, actual))
			{
				fail("Expected " + describe(expected) + ", got " + describe(actual));
			}
		}
		#endregion

		#region Private
		private static void fail(string message)
		{
			throw new AssertionFailedException(message);
		}

		private static bool is_null(object value)
		{
			// A destroyed engine object counts as null, as Unity's own comparison says.
			UnityEngine.Object unity_object = value as UnityEngine.Object;
			if (!ReferenceEquals(unity_object, null))
			{
				return unity_object == null;
			}

			return value == null;
		}

		private static string describe(object value)
		{
			if (value == null)
			{
				return "null";
			}

			string text = value as string;
			if (text != null)
			{
				return "\"" + text + "\"";
			}

			IFormattable formattable = value as IFormattable;
			if (formattable != null && !(value is Enum))
			{
				return formattable.ToString(null, CultureInfo.InvariantCulture) + " (" + value.GetType().Name + ")";
			}

			return value.ToString();
		}
		#endregion
	}
}
