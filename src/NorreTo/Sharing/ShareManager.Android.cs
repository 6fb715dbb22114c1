/*
 * Shares text, links and PNG images through the Android share chooser, returning a task that the
 * activity starter completes when the chooser reports back. Initialize must run first: every share
 * goes through the stored IStartActivity, and images also need the stored FileProvider authority.
 * Each share method builds a send intent. TryAwaitSendIntentAsync then wraps it in a chooser and
 * launches it on the main looper thread, posting there through a Handler when called from another
 * thread.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.Content;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace NorreTo.Sharing
{
    internal static class ShareManager
    {
        /// <summary>
        /// Both fields stay null until Initialize sets them.
        /// </summary>
        private static IStartActivity _StartActivity;
        private static string _FileProviderAuthority;

        public static void Initialize(IStartActivity startActivity, string fileProviderAuthority)
        {
            _StartActivity = startActivity;
            _FileProviderAuthority = fileProviderAuthority;
        }

        /// <summary>
        /// The title is used as both the subject and the title, and the link is sent as plain text.
        /// </summary>
        public static Task<bool> TryShareUrlAsync(string url, string title)
        {
            Intent intent = new Intent();
            intent.SetAction(Intent.ActionSend);
            intent.PutExtra(Intent.ExtraSubject, title);
            intent.PutExtra(Intent.ExtraTitle, title);
            intent.PutExtra(Intent.ExtraText, url);
            intent.SetType("text/plain");
            return TryAwaitSendIntentAsync(intent);
        }

        public static Task<bool> TryShareTextAsync(string text, string? title)
        {
            Intent intent = new Intent();
            intent.SetAction(Intent.ActionSend);
            // The title is optional. When it is null, only the text is sent.
            if (title != null)
            {
                intent.PutExtra(Intent.ExtraTitle, title);
            }
            intent.PutExtra(Intent.ExtraText, text);
            intent.SetType("text/plain");
            return TryAwaitSendIntentAsync(intent);
        }

        public static Task<bool> TryShareImageAsync(Stream stream, string title, string filename)
        {
            // Rejects a null or empty filename before anything is written.
            ArgumentException.ThrowIfNullOrEmpty(filename);

            global::Android.Content.Context context = Application.Context.ApplicationContext;

            // Write the image to cache storage.
            string filePath = System.IO.Path.GetFullPath(filename + ".png", context.CacheDir.AbsolutePath);
            using (System.IO.FileStream fileStream = System.IO.File.Create(filePath))
            {
                // Copies from the stream's current position. The caller still owns the stream and
                // must close it.
                stream.CopyTo(fileStream);
            }

            // Get the shareable URI for the image.
            global::Android.Net.Uri contentUri;
            using (global::Java.IO.File file = new global::Java.IO.File(filePath))
            {
                // The authority must match a FileProvider declared for the app, and the cache path
                // must be one of its shared paths.
                contentUri = FileProvider.GetUriForFile(context, _FileProviderAuthority, file);
            }

            // Share the image.
            Intent intent = new Intent();
            intent.SetAction(Intent.ActionSend);
            if (!string.IsNullOrEmpty(title))
            {
                intent.PutExtra(Intent.ExtraTitle, title);
            }
            intent.PutExtra(Intent.ExtraStream, contentUri);
            intent.SetDataAndType(contentUri, "image/png");
            // The clip data, together with the read-permission flag, lets the app the user picks
            // read the content URI.
            intent.ClipData = ClipData.NewRawUri((string?)null, contentUri);
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);
            return TryAwaitSendIntentAsync(intent);
        }

        private static Task<bool> TryAwaitSendIntentAsync(Intent sendIntent)
        {
            // The chooser is shown with no title.
            Intent shareIntent = Intent.CreateChooser(sendIntent, (string?)null);
            bool isMainThread;
            // Looper.IsCurrentThread exists only from API 23. Older versions compare the thread
            // objects instead.
            if (OperatingSystem.IsAndroidVersionAtLeast(23))  // M
            {
                isMainThread = Looper.MainLooper.IsCurrentThread;
            }
            else
            {
                isMainThread = Looper.MainLooper.Thread == Java.Lang.Thread.CurrentThread();
            }
            if (isMainThread)
            {
                // Already on the main thread, so the activity starter's task is returned directly.
                return _StartActivity.StartActivityAsync(shareIntent);
            }
            else
            {
                // The caller's context is captured before posting, so the result is delivered back
                // on it. When there is none, the task completes on the main thread.
                SynchronizationContext? synchronizationContext = SynchronizationContext.Current;
                TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
                Handler handler = new Handler(Looper.MainLooper);
                // The activity is always launched from the main looper's thread.
                handler.Post(async () =>
                {
                    bool result = await _StartActivity.StartActivityAsync(shareIntent);
                    if (synchronizationContext == null)
                    {
                        tcs.TrySetResult(result);
                    }
                    else
                    {
                        synchronizationContext.Post((object? state) => tcs.TrySetResult(result), null);
                    }
                });
                // Returned before the chooser is even launched, and it completes only when the
                // posted work finishes.
                return tcs.Task;
            }
        }
    }
}
