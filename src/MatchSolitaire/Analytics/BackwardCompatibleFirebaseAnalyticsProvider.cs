/*
 * Maps each redeem item key to its own separately named Firebase event instead of one generic
 * redeem event. Gift, jackpot and streak also carry their number as a "value" parameter.
 */
using NorreTo.Analytics;

namespace MatchSolitaire.Analytics;

/// <summary>
/// Uses old analytics event names and parameter names for backwards compatibility.
/// </summary>
/// <remarks>
/// More information is available in Google's documentation, e.g. 
/// https://support.google.com/analytics/answer/9267744.
/// </remarks>
sealed class BackwardCompatibleFirebaseAnalyticsProvider : NorreTo.Analytics.FirebaseAnalyticsProvider
{
    public override void RedeemItem(string itemName, int? value)
    {
        // An item key outside these five cases matches no branch, and no event is logged.
        switch (itemName)
        {
            case "invite":
                LogEvent(new FirebaseAnalyticsEvent("redeem_invite"));
                break;
            case "referral":
                LogEvent(new FirebaseAnalyticsEvent("redeem_referral"));
                break;
            case "gift":
                // The value must be present for this case and the two after it, because .Value on
                // a null int? throws. It is widened to long for the event parameter.
                LogEvent(new FirebaseAnalyticsEvent("redeem_gift")
                    .SetParameter("value", (long)value!.Value));
                break;
            case "jackpot":
                LogEvent(new FirebaseAnalyticsEvent("redeem_jackpot")
                    .SetParameter("value", (long)value!.Value));
                break;
            case "streak":
                LogEvent(new FirebaseAnalyticsEvent("restore_streak")
                    .SetParameter("value", (long)value!.Value));
                break;
        }
    }
}
