/// <summary>
/// Empty subclass whose distinct type gets its own pool and resource registration.
/// </summary>
public class FlyoffPopupCurrencySoft00 : FlyoffPlayerResource {}
