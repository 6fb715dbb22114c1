// Stand-in for Android.Util.DisplayMetrics (Mono.Android): the display of a phone-sized window.
namespace Android.Util
{
    /// <summary>720 x 1280 pixels at 320 dpi (density 2): a 4.6 inch phone.</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; } = 720;
        public int HeightPixels { get; set; } = 1280;
        public float Xdpi { get; set; } = 320f;
        public float Ydpi { get; set; } = 320f;
        public float Density { get; set; } = 2f;
    }
}
