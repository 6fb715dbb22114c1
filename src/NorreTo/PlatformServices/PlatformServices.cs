using System;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Util;
using Android.App;
using System.Threading.Tasks;
using System.Collections.Generic;
using Android.Content;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;
using System.Threading;
using System.Security.Cryptography;
using System.Collections.Concurrent;

namespace NorreTo.PlatformServices
{
    /// <summary>
    /// Implementation of the <see cref="IApplicationIdentityService"/> interface for the Android platform.
    /// </summary>
    public sealed class ApplicationIdentityService : IApplicationIdentityService
    {
        /// <summary>
        /// Gets the device description of the Android device.
        /// </summary>
        /// <remarks>
        /// The device description is set to "[Manufacturer] [Model]". Some examples are: “Amazon Kindle”, “Samsung GT-I9000”, 
        /// “Samsung Nexus S”.
        /// </remarks>
        public string DeviceDescription
        {
            // Invariant culture keeps the text the same whatever the device locale.
            get { return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1}", Build.Manufacturer, Build.Model); }
        }

        /// <summary>
        /// Gets the operating system identifier of the Android operating system.
        /// </summary>
        /// <remarks>
        /// The operating system is set to be “Android/[OSVersion]". Typically, this is “Android/3.1”.
        /// </remarks>
        public string OperatingSystem
        {
            get { return string.Format(System.Globalization.CultureInfo.InvariantCulture, "Android/{0}", Build.VERSION.Release); }
        }

        /// <summary>
        /// Gets the build version of the application.
        /// </summary>
        /// <remarks>
        /// For Android applications, the fourth component of the version (build revision) will always be zero since the Android 
        /// implementation does not support that component.
        /// </remarks>
        public Version BuildVersion
        {
            get
            {
                var buildVersion = new Version(0, 0);

                PackageInfo packageInfo;
                // From API 33 the flags are passed as PackageInfoFlags; older versions take the
                // plain int overload. Zero requests no extra package details.
                if (System.OperatingSystem.IsAndroidVersionAtLeast(33))
                {
                    packageInfo = Android.App.Application.Context.ApplicationContext.PackageManager.GetPackageInfo(Android.App.Application.Context.ApplicationContext.PackageName, PackageManager.PackageInfoFlags.Of(0L));
                }
                else
                {
                    packageInfo = Android.App.Application.Context.ApplicationContext.PackageManager.GetPackageInfo(Android.App.Application.Context.ApplicationContext.PackageName, 0);
                }
                if (packageInfo != null)
                {
                    // Version(string) needs "major.minor[.build[.revision]]"; a VersionName in any
                    // other form throws here, and a null one throws ArgumentNullException.
                    buildVersion = new Version(packageInfo.VersionName);
                }
                if (buildVersion.Build < 0)
                {
                    buildVersion = new Version(buildVersion.Major, buildVersion.Minor, 0, 0);
                }
                else if (buildVersion.Revision < 0)
                {
                    buildVersion = new Version(buildVersion.Major, buildVersion.Minor, buildVersion.Build, 0);
                }

                return buildVersion;
            }
        }

        /// <summary>
        /// Gets the device type of the Android device.
        /// </summary>
        public DeviceType DeviceType
        {
            get
            {
                var deviceType = DeviceType.Unknown;
                try
                {
                    var metrics = Application.Context.ApplicationContext.Resources.DisplayMetrics;
                    // Pixels divided by dots per inch gives inches. For example, 1080x1920 at 420
                    // dpi gives 2.57 x 4.57 inches, a diagonal of about 5.24, so Mobile.
                    var yInches = metrics.HeightPixels / metrics.Ydpi;
                    var xInches = metrics.WidthPixels / metrics.Xdpi;
                    var diagonalInches = Math.Sqrt((xInches * xInches) + (yInches * yInches));

                    // A diagonal of exactly 7.0 inches counts as a tablet.
                    if (diagonalInches < 7.0)
                    {
                        deviceType = DeviceType.Mobile;
                    }
                    else
                    {
                        deviceType = DeviceType.Tablet;
                    }
                }
                catch
                {
                    // Suppress any exceptions being raised in the process of determining the screen size and pixels. It's not critical
                    // to get this information successfully, so we can just return the unknown device type. We don't want 
                    // critical services failing because this method failed.
                }

                return deviceType;
            }
        }

        /// <summary>
        /// Returns a <see cref="String" /> that represents the current <see cref="ApplicationIdentityService" />.
        /// </summary>
        /// <returns>A <see cref="String" /> that represents the current <see cref="ApplicationIdentityService" />.</returns>
        public override string ToString()
        {
            var buildVersion = this.BuildVersion;
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "Build: {1}.{2}.{3}.{4} {0} Device: {5} ({6})", OperatingSystem,
                                 buildVersion.Major, buildVersion.Minor, buildVersion.Build, buildVersion.Revision, DeviceDescription, DeviceType);
        }
    }

    internal static class ClipboardService
    {
        #region Public Methods

        internal static async Task<string> GetTextAsync()
        {
            return await RunOnUiThreadAsync(GetText);
        }

        internal static async Task CopyTextAsync(string text)
        {
            await RunOnUiThreadAsync(() =>
            {
                CopyText(text);
                // The true only fits the Func shape and is discarded.
                return true;
            });
        }

        #endregion

        #region Private Methods

        private static string GetText()
        {
            string text = null;

            var clipboard = (ClipboardManager)Microsoft.Xna.Framework.Game.Activity.GetSystemService(Context.ClipboardService);
            // Null is returned when there is no clip, the clip has no items, or the first item
            // carries no text.
            if (clipboard.HasPrimaryClip)
            {
                var clip = clipboard.PrimaryClip;
                if (clip != null && clip.ItemCount > 0)
                {
                    // Only the first item of the clip is read.
                    text = clip.GetItemAt(0)?.Text;
                }
            }

            return text;
        }

        private static void CopyText(string text)
        {
            var clipboard = (ClipboardManager)Microsoft.Xna.Framework.Game.Activity.GetSystemService(Context.ClipboardService);
            // "text" is the clip's label, not its content.
            var clip = ClipData.NewPlainText("text", text);
            clipboard.PrimaryClip = clip;
        }

        private static Task<TResult> RunOnUiThreadAsync<TResult>(Func<TResult> function)
        {
            // Looper.IsCurrentThread exists only from API 23, so older versions always post, even
            // from the main thread. Here an exception from function is thrown directly; the async
            // callers turn it into a faulted task.
            if (OperatingSystem.IsAndroidVersionAtLeast(23) && Looper.MainLooper.IsCurrentThread)
            {
                // We're already on the UI thread, so just set the task completion source synchronously.
                return Task.FromResult(function());
            }

            // Not on the UI thread, so switch over to the UI thread and set the task completion source there.
            var context = SynchronizationContext.Current;
            // With a caller SynchronizationContext, the task is completed on that context.
            // Continuations that run synchronously on completion therefore run there, not on the
            // UI thread.
            var tcs = new TaskCompletionSource<TResult>();
            // Before API 23 main-thread callers also come through Post, so waiting synchronously
            // on the task from the main thread would keep this from ever running.
            new Handler(Looper.MainLooper).Post(() =>
            {
                try
                {
                    var result = function();
                    if (context == null)
                    {
                        tcs.TrySetResult(result);
                    }
                    else
                    {
                        context.Post(state => tcs.TrySetResult(result), null);
                    }
                }
                catch (Exception e)
                {
                    if (context == null)
                    {
                        tcs.TrySetException(e);
                    }
                    else
                    {
                        context.Post(state => tcs.TrySetException(e), null);
                    }
                }
            });

            return tcs.Task;
        }

        #endregion
    }

    /// <summary>
    /// Helper class for uniquely identification a given application on a device.
    /// </summary>
    /// <remarks>
    /// This class uses the Android ANDROID_ID setting, which is part of the unique device identification. Specifically the Android 
    /// implementation of the class sets the device ID to a value unique to the combination of the device, app developer and user.
    /// </remarks>
    public static class DeviceIdentification
    {
        /// <summary>
        /// Calculate the unique device identifier for an application on this device.
        /// </summary>
        /// <param name="applicationName">The name of application for which to calculate the device ID.</param>
        /// <returns>the uniquely identifying device ID of the device and application combination; otherwise, <see langword="null"/> 
        /// if the device ID cannot be calculated.</returns>
        public static DeviceIdentifier GetDeviceIdentifierForApplication(string applicationName)
        {
            // Get the unique device identifier. On Android, a user can reset the device ID of a locked boot loader device by flashing
            // a complete OS factory image, see http://source.android.com/devices/tech/security/tokens.html. This will invalidate any 
            // per-user persisted preferences for this app!

            var deviceId = Settings.System.GetString(Application.Context.ContentResolver, Settings.Secure.AndroidId);

            // If the device ID is null, fail.
            if (String.IsNullOrEmpty(deviceId))
            {
                // An empty ID is treated like a missing one. Hashing the application name alone
                // would give every such device the same identifier.
                return null;
            }

            // Combine the application name with the device ID and encode the result as UTF-8.
            var deviceIdBytes = Encoding.UTF8.GetBytes(applicationName + deviceId);

            // A null applicationName concatenates as empty. The same name on the same device
            // always yields the same identifier, and the input here is never empty, so this never
            // returns null.
            return DeviceIdentifier.FromSystemUniqueBytes(deviceIdBytes);
        }
    }

    /// <summary>
    /// Implementation of the <see cref="IDispatcherService"/> interface for the Android platform.
    /// </summary>
    /// <remarks>
    /// Since we assume we're running on the Android main thread - no synchronization is necessary when queuing new actions
    /// and the implementation simply executes any action queued to run on the dispatcher thread via the <see cref="ExecuteOnDispatcherThread"/>
    /// method immediately, since it is being called in the context of the dispatcher thread.
    /// </remarks>
    public sealed class DispatcherService : IDispatcherService
    {
        /// <summary>
        /// Executes an action on the dispatcher thread.
        /// </summary>
        /// <param name="action">The action to execute.</param>
        public void ExecuteOnDispatcherThread(Action action)
        {
            if (action != null)
            {
                // The action runs synchronously on the calling thread, and its exceptions reach
                // the caller. A null action is ignored.
                action();
            }
        }
    }

    /// <summary>
    /// Implementation of the <see cref="ISettingsService" /> interface for the Android platform.
    /// </summary>
    /// <remarks>
    /// The settings are kept in memory and persisted as key/value pairs in a single text file in the legacy settings store, 
    /// one setting per line, with the key and value separated by a tab character. Callers are responsible for choosing 
    /// keys that are unique to their use.
    /// </remarks>
    public sealed class LocalSettingsService : ISettingsService
    {
        #region Fields

        /// <summary>
        /// All fields are static, so every instance shares one dictionary and one file.
        /// </summary>
        private static readonly object _syncObject = new object();
        private static bool _initialized = false;
        private static Dictionary<string, string> _settings;

        #endregion

        #region Constructors

        public LocalSettingsService()
        { }

        #endregion

        #region Public Methods

        /// <summary>
        /// Attempts to get the setting for a given key.
        /// </summary>
        /// <param name="key">The key of the setting.</param>
        /// <param name="value">Outputs the found value if successful.</param>
        /// <returns><see langword="true" /> if a setting for the given key exists; otherwise <see langword="false" />.</returns>
        public bool TryGetValue(string key, out string value)
        {
            // Whitespace-only keys are rejected too, with ArgumentNullException even though they
            // are not null.
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException(nameof(key));
            }

            // Lazily initialize the settings file contents when someone actually checks it so we reduce the amount of I/O being done.
            if (!_initialized)
            {
                // _initialized is read outside the lock. Initialize checks it again under the
                // lock, so the file is read only once even when several threads get here together.
                Initialize();
            }

            bool success;
            lock (_syncObject)
            {
                success = _settings.TryGetValue(key, out value);
            }

            return success;
        }

        /// <summary>
        /// Sets a setting to the value for a given key. If the value is <see langword="null" />, clears the setting.
        /// </summary>
        /// <param name="key">The key of the setting.</param>
        /// <param name="value">The value to set.</param>
        /// <exception cref="System.InvalidOperationException">if the value contains a terminating character.</exception>
        public void SetValue(string key, string value)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException(nameof(key));
            }

            // Lazily initialize the settings file contents when someone actually tries to set data, since the complete
            // dictionary is written back to the file.
            if (!_initialized)
            {
                Initialize();
            }

            lock (_syncObject)
            {
                if (value == null)
                {
                    _settings.Remove(key);
                }
                else
                {
                    // The file holds one setting per line, so a line feed would split the record.
                    // The check runs before the dictionary changes, so a rejected value leaves the
                    // settings untouched.
                    if (value.IndexOf('\x000A') != -1)
                    {
                        throw new InvalidOperationException("Setting value contains a terminating character.");
                    }
                    _settings[key] = value;
                }

                // The whole file is rewritten on every change, inside the lock so concurrent
                // writes cannot interleave. The dictionary is changed first; if the write throws,
                // memory keeps the new value while the file keeps the old contents.
                WriteSettings();
            }
        }

        /// <summary>
        /// Removes a setting with a given key.
        /// </summary>
        /// <param name="key">The key of the setting to remove.</param>
        public void RemoveValue(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException(nameof(key));
            }

            // Lazily initialize the settings file contents when someone actually tries to clear data, since the complete
            // dictionary is written back to the file.
            if (!_initialized)
            {
                Initialize();
            }

            lock (_syncObject)
            {
                // Removing a key that is absent still rewrites the file.
                _settings.Remove(key);
                WriteSettings();
            }
        }

        /// <summary>
        /// Attempts to get the boolean setting for a given key.
        /// </summary>
        /// <param name="key">The key of the setting.</param>
        /// <param name="value">Outputs the found value if successful.</param>
        /// <returns><see langword="true" /> if a boolean setting for the given key exists; otherwise <see langword="false" />.</returns>
        public bool TryGetValue(string key, out bool value)
        {
            string stringValue;
            var success = this.TryGetValue(key, out stringValue);
            if (success)
            {
                // Only "1" reads as true. Any other stored string, such as "true", gives false
                // with success still true.
                value = (stringValue == "1");
                return success;
            }

            value = false;
            return success;
        }

        /// <summary>
        /// Sets a boolean setting to the value for a given key.
        /// </summary>
        /// <param name="key">The key of the setting.</param>
        /// <param name="value">The value to set.</param>
        /// <exception cref="System.InvalidOperationException">if the value contains a terminating character.</exception>
        public void SetValue(string key, bool value)
        {
            if (value)
            {
                this.SetValue(key, "1");
            }
            else
            {
                this.SetValue(key, "0");
            }
        }

        /// <summary>
        /// Attempts to get the integer setting for a given key.
        /// </summary>
        /// <param name="key">The key of the setting.</param>
        /// <param name="value">Outputs the found value if successful.</param>
        /// <returns><see langword="true" /> if a integer setting for the given key exists; otherwise <see langword="false" />.</returns>
        public bool TryGetValue(string key, out int value)
        {
            value = 0;
            string stringValue;
            var success = this.TryGetValue(key, out stringValue);
            if (success)
            {
                // A stored string that does not parse yields false with value 0.
                // NumberStyles.Integer allows surrounding whitespace and a leading sign.
                success = Int32.TryParse(stringValue, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out value);
            }

            return success;
        }

        /// <summary>
        /// Sets an integer setting to the value for a given key.
        /// </summary>
        /// <param name="key">The key of the setting.</param>
        /// <param name="value">The value to set.</param>
        /// <exception cref="System.InvalidOperationException">if the value contains a terminating character.</exception>
        public void SetValue(string key, int value)
        {
            // Invariant formatting matches the invariant parse in TryGetValue, so "-5" round-trips
            // under any locale.
            this.SetValue(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Clears all values from the settings and storage and reinitializes it. This is the nuclear option!
        /// </summary>
        /// <remarks>
        /// This is purpose built for unit tests that need to clear the application service setting keys and basically
        /// not have anything around so that the functionality is testable from a clean state perspective.
        /// </remarks>
        public void ClearAllValues()
        {
            // The file is deleted first and the flag cleared afterwards. The next access rereads
            // the store, finds no file and starts empty.
            using (var settingsStore = FileStorage.GetLegacySettingsStore())
            {
                if (settingsStore.FileExists("settings"))
                {
                    settingsStore.DeleteFile("settings");
                }
            }
            lock (_syncObject)
            {
                _initialized = false;
            }
        }

        #endregion

        #region Private Methods

        private static void Initialize()
        {
            lock (_syncObject)
            {
                if (!_initialized)
                {
                    // ReadSettings must assign _settings before the flag is set, so a caller that
                    // sees _initialized true always finds a dictionary.
                    ReadSettings();
                    _initialized = true;
                }
            }
        }

        private static void ReadSettings()
        {
            var settings = new Dictionary<string, string>();
            using (var settingsStore = FileStorage.GetLegacySettingsStore())
            {
                if (settingsStore.FileExists("settings"))
                {
                    using (var stream = settingsStore.OpenFile("settings", FileMode.Open))
                    {
                        using (var streamReader = new StreamReader(stream, Encoding.UTF8))
                        {
                            while (!streamReader.EndOfStream)
                            {
                                var line = streamReader.ReadLine();
                                // Blank lines are skipped. A line that does not split into exactly
                                // two parts, such as one with a second tab, is dropped silently.
                                // For duplicate keys the last line wins.
                                if (!string.IsNullOrWhiteSpace(line))
                                {
                                    var keyValue = line.Split('\x0009');
                                    if (keyValue != null && keyValue.Length == 2)
                                    {
                                        settings[keyValue[0]] = keyValue[1];
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The dictionary is replaced whole. A missing file gives empty settings.
            _settings = settings;
        }

        private static void WriteSettings()
        {
            using (var settingsStore = FileStorage.GetLegacySettingsStore())
            {
                // FileMode.Create truncates, so keys removed from the dictionary also disappear
                // from the file.
                using (var stream = settingsStore.OpenFile("settings", FileMode.Create))
                {
                    using (var streamWriter = new StreamWriter(stream, Encoding.UTF8))
                    {
                        foreach (var keyValue in _settings)
                        {
                            if (keyValue.Value != null)
                            {
                                if (keyValue.Value.IndexOf('\x000A') != -1)
                                {
                                    throw new InvalidOperationException("Setting value contains a terminating character.");
                                }
                                streamWriter.WriteLine(keyValue.Key + "\x0009" + keyValue.Value);
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Implementation of the <see cref="IRandomSequence"/> interface.
    /// </summary>
    /// <remarks>
    /// This implementation is platform-independent. This generator is not cryptographically strong – don’t use it to 
    /// generate passwords - but should generate decent random sequences and supports seeding the sequence with 
    /// a hashed form of the given seed.
    /// </remarks>
    public sealed class RandomSequenceGenerator : IRandomSequence
    {
        #region Fields

        /// <summary>
        /// Always 0 to 15 after a draw. It selects the current word in _state.
        /// </summary>
        private uint _index;
        private bool _allowBias;

        // 4 bytes per uint32, index (4 bytes)
        private const int StateSize = (sizeof(uint) * 16) + sizeof(uint);
        /// <summary>
        /// Exactly 16 words: GetNext masks indices with &amp; 15, so the length cannot change
        /// without that arithmetic. State is 16 × 4 + 4 = 68 bytes.
        /// </summary>
        private uint[] _state = new uint[16];

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new sequence generator. If <paramref name="allowBias"/> is true, the generator may produce 
        /// non-uniform distributions that favour lower values.
        /// </summary>
        /// <param name="allowBias">If true, the generator may produce non-uniform distributions 
        /// that favour lower values. False is recommended.</param>
        public RandomSequenceGenerator(bool allowBias = false)
        {
            var stateBytes = new byte[512];
            using (var generator = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                // The operating system's cryptographic generator fills the state, so unseeded
                // generators differ from run to run.
                generator.GetBytes(stateBytes);
            }

            for (int stateIndex = 0; stateIndex < _state.Length; ++stateIndex)
            {
                _state[stateIndex] = ToUInt32(stateBytes, stateIndex * sizeof(uint));
            }
            _index = 0;

            _allowBias = allowBias;
        }

        /// <summary>
        /// Creates a new sequence generator, seeded with the given value's hash.
        /// </summary>
        /// <param name="seed">The base seed value.</param>
        /// <param name="allowBias">If true, the generator may produce non-uniform distributions 
        /// that favour lower values. False is recommended.</param>
        public RandomSequenceGenerator(int seed, bool allowBias = false)
        {
            // SHA-512 yields 64 bytes, exactly 16 words. The same seed always gives the same
            // sequence, and nearby seeds such as 1 and 2 give unrelated states.
            var stateBytes = HashSeed(seed);

            for (int stateIndex = 0; stateIndex < _state.Length; ++stateIndex)
            {
                _state[stateIndex] = ToUInt32(stateBytes, stateIndex * sizeof(uint));
            }

            _index = 0;
            _allowBias = allowBias;
        }

        /// <summary>
        /// Creates a new sequence generator, seeded with the given state bytes.
        /// </summary>
        /// <param name="seed">The base seed value.</param>
        /// <param name="allowBias">If true, the generator may produce non-uniform distributions 
        /// that favour lower values. False is recommended.</param>
        public RandomSequenceGenerator(byte[] seed, bool allowBias = false)
        {
            if (seed == null)
            {
                throw new ArgumentNullException(nameof(seed));
            }
            // The seed must be 64 bytes (16 words), not the 68-byte State. The index starts at 0.
            if (seed.Length != _state.Length * sizeof(uint))
            {
                throw new ArgumentOutOfRangeException(nameof(seed));
            }

            for (int stateIndex = 0; stateIndex < _state.Length; ++stateIndex)
            {
                _state[stateIndex] = ToUInt32(seed, stateIndex * sizeof(uint));
            }

            _index = 0;
            _allowBias = allowBias;
        }
        private static byte[] HashSeed(int seed)
        {
            byte[] bytes;
            using (var sha512 = SHA512.Create())
            {
                // GetBytes fixes the byte order, for example 1 as 01 00 00 00, so the hash input
                // is the same on any platform.
                bytes = sha512.ComputeHash(GetBytes(seed));
            }

            return bytes;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Serializes or restores the state of the random sequence generator.
        /// </summary>
        public byte[] State
        {
            get
            {
                // Layout: 16 little-endian words at offsets 0 to 63, then the index at 64 to 67.
                var bytes = new byte[StateSize];
                for (int stateIndex = 0; stateIndex < _state.Length; ++stateIndex)
                {
                    CopyBytes(_state[stateIndex], bytes, stateIndex * sizeof(uint));
                }
                CopyBytes(_index, bytes, _state.Length * sizeof(uint));
                return bytes;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                // Only the 68-byte form produced by the getter is accepted, so a 64-byte
                // constructor seed is rejected here.
                if (value.Length != StateSize)
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }

                for (int stateIndex = 0; stateIndex < _state.Length; ++stateIndex)
                {
                    _state[stateIndex] = ToUInt32(value, stateIndex * sizeof(uint));
                }
                // The index is restored without masking, and GetNext uses it directly as an array
                // index. It must therefore be below 16, as the getter always writes it.
                _index = ToUInt32(value, _state.Length * sizeof(uint));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a non-negative random integer between <paramref name="minValue"/> (inclusive) and <paramref name="maxValue"/> (exclusive).
        /// </summary>
        /// <param name="minValue">The inclusive lower bound of the random number returned.</param>
        /// <param name="maxValue">The exclusive upper bound of the random number returned. maxValue must be greater than or equal to minValue</param>
        /// <returns>A 32-bit signed integer greater than or equal to minValue and less than maxValue; that is, the range of return values includes minValue but not maxValue. If minValue equals maxValue, minValue is returned.</returns>
        public int Next(int minValue, int maxValue)
        {
            if (maxValue < minValue)
            {
                throw new ArgumentOutOfRangeException(nameof(maxValue), maxValue, string.Format(System.Globalization.CultureInfo.InvariantCulture, "Max value must be greater than or equal to min value ({0}).", minValue));
            }
            else if (maxValue == minValue)
            {
                return minValue;
            }

            var newValue = minValue;
            uint resultValue;
            // Unchecked wrap keeps this exact. For min int.MinValue and max int.MaxValue the int
            // difference wraps to -1, which casts to 4294967295.
            uint difference = (uint)(maxValue - minValue);
            // With bias allowed, 2^32 values are folded by %. For a difference of 3, 2^32 mod 3 is
            // 1, so 0 gets one extra value.
            if (_allowBias)
            {
                // don't try to remove bias
                resultValue = GetNext();
            }
            else
            {
                // Draws at or above the largest multiple of difference are rejected so every
                // remainder is equally likely. For difference 10, maxBias is 4294967290, and the
                // six values from there up are redrawn.
                uint maxBias = UInt32.MaxValue / difference * difference;

                do
                {
                    resultValue = GetNext();
                } while (resultValue >= maxBias);
            }

            // The result r is below difference. Even when (int)r wraps negative, adding minValue
            // in unchecked arithmetic lands back in [minValue, maxValue).
            newValue = ((int)(resultValue % difference)) + minValue;

            return newValue;
        }

        /// <summary>
        /// Returns a random integer.
        /// </summary>
        /// <returns>A 32-bit signed integer formed from the next 32 random bits; it may be negative.</returns>
        public int Next()
        {
            var newValue = GetNext();

            // The 32 bits are reinterpreted, so draws above int.MaxValue come out negative.
            return (int)newValue;
        }

        /// <summary>
        /// Returns a floating-point random number between 0.0 and 1.0.
        /// </summary>
        /// <returns>A double-precision floating point number greater then or equal to 0.0, and less than or equal to 1.0.</returns>
        public double NextDouble()
        {
            var newValue = this.GetNext();

            // Dividing by UInt32.MaxValue makes both 0.0 and 1.0 reachable.
            var newDouble = ((double)newValue) / (double)(UInt32.MaxValue);

            return newDouble;
        }

        /// <summary>
        /// Shuffles a list of items using this random sequence.
        /// </summary>
        /// <typeparam name="T">The type of the item in the list to shuffle.</typeparam>
        /// <param name="items">The list to shuffle.</param>
        public void Shuffle<T>(List<T> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }
            // Empty and single-item lists consume no draws. Otherwise at least n - 1 draws are
            // taken, more when rejection redraws, which shifts later values of the sequence.
            if (items.Count <= 1)
            {
                return;
            }

            T temp;
            int randomIndex;

            // Use the Fisher-Yates algorithm to shuffle the list, walking from the last item down to the second,
            // swapping each item with a randomly chosen item at or below its position.
            for (int index = items.Count - 1; index > 0; index--)
            {
                // Get next random index, note that the range is exclusive of the max value.
                randomIndex = this.Next(0, index + 1);

                // Shuffle the entries by swapping them.
                temp = items[index];
                items[index] = items[randomIndex];
                items[randomIndex] = temp;
            }
        }

        /// <summary>
        /// Shuffles an array of items using this random sequence.
        /// </summary>
        /// <typeparam name="T">The type of the item in the list to shuffle.</typeparam>
        /// <param name="items">The array to shuffle.</param>
        public void Shuffle<T>(T[] items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }
            if (items.Length <= 1)
            {
                return;
            }

            T temp;
            int randomIndex;

            // Use the Fisher-Yates algorithm to shuffle the array, walking from the last item down to the second,
            // swapping each item with a randomly chosen item at or below its position.
            for (int index = items.Length - 1; index > 0; index--)
            {
                // Get next random index, note that the range is exclusive of the max value.
                randomIndex = this.Next(0, index + 1);

                // Shuffle the entries by swapping them.
                temp = items[index];
                items[index] = items[randomIndex];
                items[randomIndex] = temp;
            }
        }

        #endregion

        #region Private Methods

        private uint GetNext()
        {
            // Each draw updates two words. The index then steps down one modulo 16 ((i + 15) & 15,
            // so 0 becomes 15), and the word written there is returned.
            uint a = _state[_index];
            uint c = _state[(_index + 13) & 15];
            uint b = a ^ c ^ (a << 16) ^ (c << 15);
            c = _state[(_index + 9) & 15];
            c = c ^ (c >> 11);
            a = _state[_index] = b ^ c;

            uint d = a ^ ((a << 5) & 0xDA442D24U);
            _index = (_index + 15) & 15;
            a = _state[_index];
            _state[_index] = a ^ b ^ d ^ (a << 2) ^ (b << 18) ^ (c << 28);
            return _state[_index];
        }

        private static byte[] GetBytes(int value)
        {
            return new byte[]
            {
                (byte)value,
                (byte)(value >> 8),
                (byte)(value >> 16),
                (byte)(value >> 24)
            };
        }

        /// <summary>
        /// BitConverter reads in machine byte order. On little-endian platforms the four bytes at
        /// startIndex are read least significant first, matching CopyBytes.
        /// </summary>
        static UInt32 ToUInt32(byte[] bytes, int startIndex)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException(nameof(bytes));
            }

            // We want to store the state in a PLATFORM-INDEPENDENT manner, so we have to reverse the bytes before and after
            // storing them to ensure things reverse back into the same positions they started.
            if (!BitConverter.IsLittleEndian)
            {
                // Ensure what we're going to convert is stored as little-endian.
                var swap = bytes[0];
                bytes[0] = bytes[3];
                bytes[3] = swap;
                swap = bytes[1];
                bytes[1] = bytes[2];
                bytes[2] = swap;
            }

            return BitConverter.ToUInt32(bytes, startIndex);
        }
        /// <summary>
        /// Always little-endian, whatever the platform: 0x01020304 is written as 04 03 02 01.
        /// </summary>
        private static void CopyBytes(uint source, byte[] destination, int destinationIndex)
        {
            destination[destinationIndex] = (byte)(source);
            destination[destinationIndex + 1] = (byte)(source >> 8);
            destination[destinationIndex + 2] = (byte)(source >> 16);
            destination[destinationIndex + 3] = (byte)(source >> 24);
        }

        #endregion
    }

    /// <summary>
    /// Implementation of the <see cref="IRandomSequenceService" /> interface for media platforms.
    /// </summary>
    /// <remarks>
    /// This implementation is just a shim that implements the interface for the media platforms. The service always return a
    /// <see cref="RandomSequenceGenerator" /> with bias disabled.
    /// </remarks>
    public sealed class RandomSequenceService : IRandomSequenceService
    {
        /// <summary>
        /// Creates a random sequence generator for a given seed value.
        /// </summary>
        /// <returns>The random sequence generator.</returns>
        public IRandomSequence Create(int seed)
        {
            // The seed is hashed, so equal seeds always produce equal sequences.
            return new RandomSequenceGenerator(seed, false);
        }
    }

    /// <summary>
    /// Implementation of the <see cref="ITimerService" /> interface for the Android platform.
    /// </summary>
    public sealed class TimerService : ITimerService
    {
        /// <summary>
        /// Creates a periodic repeating timer.
        /// </summary>
        /// <param name="period">The duration of the period.</param>
        /// <param name="callback">The callback to be called within the timer event when the timer expires.</param>
        /// <returns>An <see cref="IDisposable" /> that represents the timer. This timer can be disposed to stop it
        /// from expiring.</returns>
        public IDisposable CreatePeriodicTimer(TimeSpan period, TimerServiceCallback callback)
        {
            return new PeriodicTimer(period, callback);
        }
    }

    /// <summary>
    /// Represents a repeating timer which continues to execute at the given period until it is disposed.
    /// </summary>
    public sealed class PeriodicTimer : IDisposable
    {
        #region Fields

        private System.Threading.Timer _timer;
        private TimerServiceCallback _callback;

        #endregion

        #region Constructors

        public PeriodicTimer(TimeSpan period, TimerServiceCallback callback)
        {
            _callback = callback;
            // The period is both the due time and the interval, so the first call comes one period
            // after creation, not immediately. Callbacks run on thread-pool threads and can
            // overlap when one outlasts the period. A zero period fires once and does not repeat.
            this._timer = new Timer(PeriodicTimer_Callback, null, period, period);
        }

        #endregion

        #region Event Handlers

        private void PeriodicTimer_Callback(object state)
        {
            // The local copy means a Dispose between the check and the call cannot cause a
            // NullReferenceException. A tick already in flight may still run once after Dispose.
            var callback = _callback;
            if (callback != null)
                callback();
        }

        #endregion

        #region Methods

        public void Dispose()
        {
            var timer = this._timer;
            if (timer != null)
            {
                timer.Dispose();
                this._timer = null;
            }
            // Calling Dispose again does nothing further.
            this._callback = null;
        }

        #endregion
    }
}
