/*
 * Records in save data when a popup-style interstitial is shown, stamping the time only after the
 * base show returns. SecondsSinceLastShown compares that stamp with the current time and clamps at
 * zero, so a saved time later than now reads as 0.
 */
using System;

public abstract class InternalInterstitialPopupBase : InternalInterstitial
{
    private const string SAVE_KEY_TIME_LAST_SHOWN = "InternalInterstitialPopupBase::TimeLastShown";

    public static double TimeLastShown
    {
        get { return SaveSystem.get_double(SAVE_KEY_TIME_LAST_SHOWN); }
        private set { SaveSystem.set_double(SAVE_KEY_TIME_LAST_SHOWN, value); }
    }

    public static double SecondsSinceLastShown
    {
        get { return Math.Max(0.0, Main.CurrentTime - TimeLastShown); }
    }

    public override void show(string placement_alias, string placement_id)
    {
        base.show(placement_alias, placement_id);

        TimeLastShown = Main.CurrentTime;
    }
}
