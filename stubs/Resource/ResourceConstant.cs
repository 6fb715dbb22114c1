// Stand-in for the resource id class the .NET for Android build generates
// (_Microsoft.Android.Resource.Designer.ResourceConstant): the drawable ids the project reads.
namespace _Microsoft.Android.Resource.Designer
{
    public class ResourceConstant
    {
        public class Drawable
        {
            /// <summary>The splash image, a blank placeholder (Android.Content.Context.GetDrawable).</summary>
            public const int splash = 0x7f020001;
        }
    }
}
