using System;

namespace UnitTest
{
	/// <summary>
	/// Marks a public, parameterless method of a TestCase as a test that UnitTestManager runs.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public sealed class UnitTestMethodAttribute : Attribute
	{
	}
}
