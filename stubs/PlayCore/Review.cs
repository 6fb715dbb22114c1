// Stand-in for Play in-app review (Xamarin.Google.Android.Play.Review: Xamarin.Google.Android.Play.Core.Review):
// the request yields a ReviewInfo, the flow completes at once (the user closes the review sheet).
using System;
using Android.Content;

namespace Xamarin.Google.Android.Play.Core.Review
{
    public interface IReviewManager : IDisposable
    {
        global::Android.Gms.Tasks.Task RequestReviewFlow();

        global::Android.Gms.Tasks.Task LaunchReviewFlow(global::Android.App.Activity activity, ReviewInfo reviewInfo);
    }

    public class ReviewInfo : Java.Lang.Object
    {
    }

    public static class ReviewManagerFactory
    {
        /// <summary>
        /// This always gives the fake manager. Play's factory gives a manager that shows the real
        /// review sheet through Google Play.
        /// </summary>
        public static IReviewManager Create(Context context) => new Testing.FakeReviewManager(context);
    }
}

namespace Xamarin.Google.Android.Play.Core.Review.Testing
{
    public class FakeReviewManager : Java.Lang.Object, IReviewManager
    {
        public FakeReviewManager(Context context)
        {
        }

        public global::Android.Gms.Tasks.Task RequestReviewFlow() => global::Android.Gms.Tasks.Task.FromResult(new ReviewInfo());

        public global::Android.Gms.Tasks.Task LaunchReviewFlow(global::Android.App.Activity activity, ReviewInfo reviewInfo)
        {
            Console.WriteLine("[play] in-app review sheet shown and closed");
            return global::Android.Gms.Tasks.Task.FromResult(null);
        }
    }
}
