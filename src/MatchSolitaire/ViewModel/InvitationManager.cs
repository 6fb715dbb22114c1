/*
 * Claims coin rewards from invitation, referral and promo codes, and builds the link a player
 * shares to invite others. Codes arrive either in a URI query parameter or directly as a number,
 * and a zero code is rejected without contacting GameClient. Each successful claim builds a coin
 * reward tagged with its source, queues it for display, collects it through Journey.Main and
 * reports the redemption to analytics. One shared instance is exposed through Instance.
 */
namespace MatchSolitaire.ViewModel
{
    using System;
    using System.Globalization;
    using System.Threading.Tasks;
    using MatchSolitaire.Analytics;
    using MatchSolitaire.Client;
    using MatchSolitaire.Model;
    using NorreTo.PlatformServices;
    using NorreTo.Library;

    public sealed class InvitationManager
    {
        private InvitationManager()
        {
        }

        internal async Task<AsyncResult<Uri>> TryGetRewardedInvitationUrlAsync()
        {
            // Stays failed when no nonzero invitation code can be obtained.
            AsyncResult<Uri> result = AsyncResult<Uri>.Failed;

            const string invitationUriFormat = "https://downloads.example/download?ref={0}";

            // A stored code of 0 means there is none yet. The client is then asked for one and, on
            // success, the code is read again from Settings, since that is the only place this
            // method takes it from.
            ulong invitationCode = Settings.Instance.InvitationCode;
            if (invitationCode == 0 && await GameClient.Instance.TryGetInvitationCodeAsync())
            {
                invitationCode = Settings.Instance.InvitationCode;
            }

            if (invitationCode != 0)
            {
                // The code is written in decimal with invariant culture into the ref query
                // parameter, the same parameter TryClaimInvitationRewardAsync(Uri) reads back.
                var uri = new Uri(string.Format(CultureInfo.InvariantCulture, invitationUriFormat, invitationCode));
                result = AsyncResult<Uri>.Succeeded(uri);
            }

            return result;
        }

        internal async Task<bool> TryClaimInvitationRewardAsync(Uri invitationUri)
        {
            var success = false;
            // Yields false when the query is missing, has no ref value, or the value does not
            // parse as an unsigned 64-bit integer (for example a negative number).
            var queryParameters = UriExtensions.ParseQuery(invitationUri);
            if (queryParameters != null)
            {
                var refValue = queryParameters["ref"];
                if (refValue != null
                    && ulong.TryParse(refValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out ulong invitationCode))
                {
                    success = await TryClaimInvitationRewardAsync(invitationCode);
                }
            }
            return success;
        }

        internal async Task<bool> TryClaimInvitationRewardAsync(ulong invitationCode)
        {
            var success = false;
            // Code 0 is never sent to the server.
            if (invitationCode > 0)
            {
                var result = await GameClient.Instance.TryClaimInvitationRewardAsync(invitationCode);
                // Any success result grants the reward at the amount the server returned; display
                // is queued before the reward is collected.
                if (result.ErrorCode == ErrorCode.Success)
                {
                    var coinReward = Reward.CreateCoinReward(result.CoinReward);
                    coinReward.Source = RewardSource.Invitation;
                    Journey.Main.QueueRewardForDisplay(coinReward);
                    Journey.Main.CollectReward(coinReward);

                    AnalyticsManager.Instance.RedeemInvitation();
                    success = true;
                }
            }
            return success;
        }

        /// <summary>
        /// Grants coins directly, with no server call and no check on coinCount.
        /// </summary>
        internal void ClaimReferralReward(int coinCount)
        {
            var coinReward = Reward.CreateCoinReward(coinCount);
            coinReward.Source = RewardSource.Referral;
            Journey.Main.QueueRewardForDisplay(coinReward);
            Journey.Main.CollectReward(coinReward);

            AnalyticsManager.Instance.RedeemReferral();
        }

        internal async Task<bool> TryClaimPromoRewardAsync(Uri promoUri)
        {
            var success = false;
            var queryParameters = UriExtensions.ParseQuery(promoUri);
            if (queryParameters != null)
            {
                // Read from the code parameter rather than ref, with the same parsing rules as the
                // invitation path.
                var codeValue = queryParameters["code"];
                if (codeValue != null
                    && ulong.TryParse(codeValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out ulong invitationCode))
                {
                    success = await TryClaimPromoRewardAsync(invitationCode);
                }
            }
            return success;
        }

        internal async Task<bool> TryClaimPromoRewardAsync(ulong promoCode)
        {
            var success = false;
            if (promoCode > 0)
            {
                var claimRewardResult = await GameClient.Instance.TryClaimPromoRewardAsync(promoCode);
                // Unlike the invitation claim, a success that carries zero coins counts as failure
                // and grants nothing.
                if (claimRewardResult.ErrorCode == ErrorCode.Success
                    && claimRewardResult.CoinReward > 0)
                {
                    var coinReward = Reward.CreateCoinReward(claimRewardResult.CoinReward);
                    coinReward.Source = RewardSource.Gift;
                    Journey.Main.QueueRewardForDisplay(coinReward);
                    Journey.Main.CollectReward(coinReward);

                    AnalyticsManager.Instance.RedeemGift(claimRewardResult.CoinReward);
                    success = true;
                }
            }
            return success;
        }

        /// <summary>
        /// Single shared instance; the private constructor keeps other code from making more.
        /// </summary>
        public static readonly InvitationManager Instance = new InvitationManager();
    }
}
