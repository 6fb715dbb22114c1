// Stand-in for Android.Net.Uri (Mono.Android).
namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object, OS.IParcelable
    {
        /// <summary>
        /// Accepts null; Android's parse throws on null.
        /// </summary>
        public static Uri Parse(string uriString) => new StringUri(uriString);

        private sealed class StringUri : Uri
        {
            private readonly string _text;

            public StringUri(string text)
            {
                _text = text;
            }

            public override string ToString() => _text;
        }
    }
}
