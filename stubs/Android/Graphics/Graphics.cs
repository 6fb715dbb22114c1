// Stand-in for Android.Graphics and Android.Graphics.Drawables (Mono.Android): Color, Rect and Drawable.
namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb)
        {
            Argb = argb;
        }

        public int Argb { get; }

        public static Color Transparent => new Color(0);
    }

    public class Rect : Java.Lang.Object
    {
    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>A drawable resource; the stand-in's images are blank.</summary>
    public class Drawable : Java.Lang.Object
    {
        public Drawable(int resourceId)
        {
            ResourceId = resourceId;
        }

        public int ResourceId { get; }
    }
}
