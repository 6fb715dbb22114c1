/*
 * Opens the game's external feedback paths: a prefilled support email, the Play Store listing, and
 * Google Play's in-app review flow. The email and the store listing each build an Android Intent
 * and start it from Game.Activity. The review runs asynchronously, is started without waiting
 * through SafeAsync, and reports any failure instead of throwing. The product name and the email
 * address are fixed when the single instance is constructed.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;

using NorreTo.Diagnostics;
using NorreTo.Gms.Extensions;
using NorreTo.Library;
using NorreTo.PlatformServices;

using MatchSolitaire.Client;

using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;

using Microsoft.Xna.Framework;

using Trace = NorreTo.Diagnostics.Trace;

namespace MatchSolitaire.ViewModel
{
    public sealed class FeedbackManager
    {
        #region Singleton

        /// <summary>Instance of the FeedbackManager for the current game.</summary>
        public static readonly FeedbackManager Instance = new FeedbackManager(
            "Match Solitaire",
            "support@company.example",
            "APP_STORE_ID");

        #endregion


        private string _productName;
        private string _emailAddress;
        private string _appStoreId;

        private FeedbackManager(string productName, string emailAddress, string appStoreId)
        {
            _productName = productName;
            _emailAddress = emailAddress;
            _appStoreId = appStoreId;
        }


        /// <summary>Sends an email from the app.</summary>
        /// <param name="topic">
        /// The topic that is automatically placed at the beginning of the subject.
        /// </param>
        /// <param name="body">
        /// If specified, the body of the email will be filled in with this text.
        /// </param>
        public void SendEmail(string topic, string body = null)
        {
            var appInfo = new ApplicationIdentityService();
            // The subject carries the product name, the topic, and a bracketed tag with the
            // operating system, all four build version parts and the device description. Invariant
            // culture keeps the numbers formatted the same on every locale.
            var subject = string.Format(
                CultureInfo.InvariantCulture,
                "{0} {1} [{2} {3}.{4}.{5}.{6} ({7})]",
                _productName,
                topic,
                appInfo.OperatingSystem,
                appInfo.BuildVersion.Major,
                appInfo.BuildVersion.Minor,
                appInfo.BuildVersion.Build,
                appInfo.BuildVersion.Revision,
                appInfo.DeviceDescription);
            Intent intent = new Intent(Intent.ActionSend);

            // ExtraEmail takes an array of recipients, hence the one-element array.
            intent.PutExtra(Intent.ExtraEmail, new[] { _emailAddress });
            intent.PutExtra(Intent.ExtraSubject, subject);

            if (!string.IsNullOrEmpty(body))
                intent.PutExtra(Intent.ExtraText, body);

            // Limits the chooser to apps that handle mail messages.
            intent.SetType("message/rfc822"); // MIME type for mail program

            Game.Activity.StartActivity(intent);
        }

        /// <summary>
        /// Launches the Google Play store app to give a rating, or write a review.
        /// </summary>
        public void LaunchAppStoreRating()
        {
            // The URI is built from the running package's name, so the listing opened is always
            // the one for the installed app.
            string fullAppStoreUri = FormattableString.Invariant($"market://details?id={Application.Context.ApplicationContext.PackageName}");
            Intent intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(fullAppStoreUri));
            // NoHistory keeps the store activity out of the back stack once the user leaves it;
            // MultipleTask, combined with a document flag below, opens it as a separate task.
            intent.AddFlags(ActivityFlags.NoHistory);
            intent.AddFlags(ActivityFlags.MultipleTask);

            // NewDocument needs API level 21 or later; older releases get ClearWhenTaskReset
            // instead.
            if ((int)Build.VERSION.SdkInt >= 21)
                intent.AddFlags(ActivityFlags.NewDocument);
            else
#pragma warning disable CA1422 // C# compiler does not respect dynamic platform checks.
                intent.AddFlags(ActivityFlags.ClearWhenTaskReset);
#pragma warning restore CA1422

            Game.Activity.StartActivity(intent);
        }

        /// <summary>
        /// Returns at once; the caller gets no result or error from the review.
        /// </summary>
        public void RequestReview(bool testMode = false) => SafeAsync.Invoke(RequestReviewAsync(testMode));

        private async Task RequestReviewAsync(bool testMode)
        {
            try
            {
                Trace.Write(4271551202u, "RequestReviewAsync");

                // testMode uses the library's fake review manager in place of the real one. Either
                // manager is disposed when the block ends.
                using (var reviewManager = testMode ?
                    new Xamarin.Google.Android.Play.Core.Review.Testing.FakeReviewManager(Application.Context) :
                    Xamarin.Google.Android.Play.Core.Review.ReviewManagerFactory.Create(Application.Context))
                {
                    // Android has an out-dated version of the Task class so we can only "await" these guys.
                    Trace.Write(2981904101u);
                    // The review info must be obtained first, because LaunchReviewFlow takes it as
                    // input.
                    var reviewInfo = await reviewManager.RequestReviewFlow();

                    try
                    {
                        Trace.Write(2930006588u);
                        // The result arrives as a general object and is cast. If the cast fails,
                        // info is null and is passed on as null.
                        var info = reviewInfo as Xamarin.Google.Android.Play.Core.Review.ReviewInfo;

                        Trace.Write(4183589865u, $"{info} [{reviewInfo}]");
                        await reviewManager.LaunchReviewFlow(Game.Activity, info);
                        Trace.Write(452284179u);
                    }
                    finally
                    {
                        // The returned object is disposed even when launching the flow throws.
                        reviewInfo?.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure is reported with its exception and then swallowed, so
                // RequestReview never raises an error.
                CrashReportProvider.ReportException(3135755675u, ex);
            }
        }
    }
}
