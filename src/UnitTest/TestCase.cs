namespace UnitTest
{
	/// <summary>
	/// Base of the in-game unit tests. UnitTestManager creates a fresh instance for each [UnitTestMethod] and runs
	/// setup, the method and shutdown on it; a test fails when it throws (a failed Assert throws).
	/// </summary>
	public abstract class TestCase
	{
		#region Virtual
		/// <summary>
		/// Prepares what the test methods need; runs before each test method. A test case that needs nothing keeps this.
		/// </summary>
		public virtual void setup()
		{
		}

		/// <summary>
		/// Undoes what setup did; runs after each test method, even a failed one. A test case that needs nothing keeps this.
		/// </summary>
		public virtual void shutdown()
		{
		}
		#endregion
	}
}
