/// <summary>
/// Loaded by the program that a paying test starts (DOTNET_STARTUP_HOOKS, see GameRun.run), before its Main: the test's own calls make the store
/// stand-in pay for the run's first two purchases.
/// </summary>
internal static class StartupHook
{
	public static void Initialize()
	{
		AppStore.pay_next_purchase();
		AppStore.pay_next_purchase();
	}
}
