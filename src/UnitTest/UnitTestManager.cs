using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Debug = UnityEngine.Debug;

namespace UnitTest
{
	/// <summary>
	/// Runs the in-game unit tests: every [UnitTestMethod] of every TestCase subclass (or of the given test case types),
	/// each on a fresh instance with setup before and shutdown after. Each result (with the failure's message) and the
	/// total are logged through UnityEngine.Debug. Errors logged while test code runs are whitelisted in ErrorManager.
	/// </summary>
	public static class UnitTestManager
	{
		#region Constants
		private const string LOG_PREFIX = "[UnitTest] ";
		#endregion

		#region Properties
		/// <summary>
		/// Whether the unit tests are running now.
		/// </summary>
		public static bool IsRunning { get; private set; }
		#endregion

		#region Public
		/// <summary>
		/// Runs the tests of the given TestCase types, or of every TestCase subclass when null.
		/// Returns whether every test passed.
		/// </summary>
		public static bool execute_unit_tests(Type[] test_case_types)
		{
			IEnumerable<Type> types = test_case_types ?? find_test_case_types();

			IsRunning = true;
			try
			{
				return run_tests(types);
			}
			finally
			{
				IsRunning = false;
			}
		}
		#endregion

		#region Private
		private static bool run_tests(IEnumerable<Type> types)
		{
			int num_passed = 0;
			int num_failed = 0;
			List<string> failures = new List<string>();

			foreach (Type type in types)
			{
				if (type == null || type.IsAbstract || !typeof(TestCase).IsAssignableFrom(type))
				{
					continue;
				}

				foreach (MethodInfo method in get_test_methods(type))
				{
					string test_name = type.Name + "." + method.Name;
					string failure = run_test(type, method);
					if (failure == null)
					{
						++num_passed;
						Debug.Log(LOG_PREFIX + "PASS " + test_name);
					}
					else
					{
						++num_failed;
						failures.Add(test_name);
						Debug.LogError(LOG_PREFIX + "FAIL " + test_name + ": " + failure);
					}
				}
			}

			string summary = string.Format("{0}{1} passed, {2} failed, {3} total", LOG_PREFIX, num_passed, num_failed, num_passed + num_failed);
			if (num_failed > 0)
			{
				Debug.LogError(summary + " (failed: " + string.Join(", ", failures) + ")");
			}
			else
			{
				Debug.Log(summary);
			}

			return num_failed == 0;
		}

		private static IEnumerable<Type> find_test_case_types()
		{
			Type[] types;
			try
			{
				types = typeof(TestCase).Assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				types = e.Types.Where(x => x != null).ToArray();
			}

			return types.Where(x => x.IsClass && !x.IsAbstract && x.IsSubclassOf(typeof(TestCase)))
				.OrderBy(x => x.FullName, StringComparer.Ordinal);
		}

		private static IEnumerable<MethodInfo> get_test_methods(Type type)
		{
			return type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
				.Where(x => x.IsDefined(typeof(UnitTestMethodAttribute), true) && x.GetParameters().Length == 0)
				.OrderBy(x => x.MetadataToken);
		}

		/// <summary>
		/// Runs one test method on a fresh instance; returns null when it passed, else why it failed.
		/// </summary>
		private static string run_test(Type type, MethodInfo method)
		{
			Exception failure = null;

			ErrorManager.IsWhitelisting = true;
			try
			{
				TestCase test_case;
				try
				{
					test_case = (TestCase)Activator.CreateInstance(type);
				}
				catch (Exception e)
				{
					return "could not create the test case: " + describe(unwrap(e));
				}

				try
				{
					test_case.setup();
					method.Invoke(test_case, null);
				}
				catch (Exception e)
				{
					failure = unwrap(e);
				}
				finally
				{
					try
					{
						test_case.shutdown();
					}
					catch (Exception e)
					{
						if (failure == null)
						{
							failure = unwrap(e);
						}
					}
				}
			}
			finally
			{
				ErrorManager.IsWhitelisting = false;
			}

			return failure == null ? null : describe(failure);
		}

		private static Exception unwrap(Exception exception)
		{
			while (exception is TargetInvocationException && exception.InnerException != null)
			{
				exception = exception.InnerException;
			}

			return exception;
		}

		private static string describe(Exception exception)
		{
			string text = exception is AssertionFailedException
				? exception.Message
				: exception.GetType().Name + ": " + exception.Message;

			string location = find_location(exception);
			return string.IsNullOrEmpty(location) ? text : text + " (at " + location + ")";
		}

		/// <summary>
		/// The innermost frame of the test code where the exception came from (outside Assert).
		/// </summary>
		private static string find_location(Exception exception)
		{
			StackFrame[] frames = new StackTrace(exception, true).GetFrames();
			if (frames == null)
			{
				return null;
			}

			for (int i = 0; i < frames.Length; ++i)
			{
				MethodBase frame_method = frames[i].GetMethod();
				if (frame_method == null || frame_method.DeclaringType == typeof(Assert))
				{
					continue;
				}

				string location = (frame_method.DeclaringType != null ? frame_method.DeclaringType.Name + "." : string.Empty) + frame_method.Name;
				int line = frames[i].GetFileLineNumber();
				return line > 0 ? location + ":" + line : location;
			}

			return null;
		}
		#endregion
	}
}
