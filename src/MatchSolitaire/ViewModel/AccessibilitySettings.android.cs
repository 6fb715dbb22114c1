using NorreTo.Diagnostics;
using AndroidApplication = Android.App.Application;
using AndroidBuild = Android.OS.Build;
using AndroidSettings = Android.Provider.Settings;

namespace MatchSolitaire.ViewModel;

/// <remarks>
/// <para>
/// Exposes the current accessibility settings that have been configured
/// in the operating system.
/// </para>
///
/// <para>
/// The accessibility settings are read on first access and cached
/// until they are reset.
/// </para>
/// </remarks>
public sealed class AccessibilitySettings
{
    public static AccessibilitySettings Instance = new();

    private bool? _prefersReducedMotion;

    private AccessibilitySettings() { }

    internal void Reset() => _prefersReducedMotion = null;

    /// <summary>
    /// Read from the system once, then cached until Reset is called.
    /// </summary>
    public bool PrefersReducedMotion
    {
        get
        {
            if (_prefersReducedMotion is null)
            {
                try
                {
                    var contentResolver = AndroidApplication.Context.ContentResolver!;

                    // SDK 17 and later read Settings.Global. Older versions read Settings.System.
                    if ((int)AndroidBuild.VERSION.SdkInt >= 17)
                    {
                        //Settings.Global only available from API 17 forward
                        const string prefname = AndroidSettings.Global.AnimatorDurationScale;
                        // An animator duration scale below 1.0, such as 0.5 or 0 when animations
                        // are off, counts as reduced motion. A missing setting falls back to 1.0,
                        // which means not reduced.
                        _prefersReducedMotion = AndroidSettings.Global.GetFloat(contentResolver, prefname, 1.0f) < 1.0f;
                    }
                    else
                    {
                        const string prefname = AndroidSettings.System.AnimatorDurationScale;
                        _prefersReducedMotion = AndroidSettings.System.GetFloat(contentResolver, prefname, 1.0f) < 1.0f;
                    }
                }
                catch
                {
                    // Any failure while reading is cached as false until Reset is called.
                    _prefersReducedMotion = false;
                }
            }

            return (bool)_prefersReducedMotion;
        }
    }
}
