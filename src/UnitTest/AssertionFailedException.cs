using System;

namespace UnitTest
{
	/// <summary>
	/// Thrown by a failed Assert: fails the running test with its message.
	/// </summary>
	public class AssertionFailedException : Exception
	{
		public AssertionFailedException(string message) : base(message)
		{
		}
	}
}
