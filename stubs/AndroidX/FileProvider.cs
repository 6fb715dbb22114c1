// Stand-in for AndroidX.Core.Content.FileProvider (Xamarin.AndroidX.Core): content URIs for the app's files.
using System;
using Android.Content;

namespace AndroidX.Core.Content
{
    public class FileProvider : Java.Lang.Object
    {
        /// <summary>Files under the app's data folder only, as the provider's paths configuration allows.</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            string root = System.IO.Path.GetFullPath(Context.DataDirectory) + System.IO.Path.DirectorySeparatorChar;
            if (!file.AbsolutePath.StartsWith(root, StringComparison.Ordinal))
            {
                throw new ArgumentException($"Failed to find configured root that contains {file.AbsolutePath}");
            }
            string relative = file.AbsolutePath.Substring(root.Length).Replace(System.IO.Path.DirectorySeparatorChar, '/');
            return Android.Net.Uri.Parse($"content://{authority}/{Uri.EscapeDataString(relative).Replace("%2F", "/")}");
        }
    }
}
