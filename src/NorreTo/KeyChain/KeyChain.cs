using Android.App;
using Android.Content;
using System;

namespace NorreTo.KeyChain
{
    /// <summary>
    /// Helper class for storing protected data in the user's settings.
    /// </summary>
    /// <remarks>
    /// The data is stored Base64-encoded in the application's private shared preferences, named after the service.
    /// </remarks>
    public sealed class KeyChain
    {
        //
        // Fields
        //

        private string _resourceName;


        //
        // Constructors
        //

        /// <summary>
        /// Instantiates the <see cref="KeyChain"/> class for the given service name.
        /// </summary>
        /// <param name="serviceName">The name of the service.</param>
        public KeyChain(string serviceName)
        {
            // Each service name selects its own private preferences file, so keys of different
            // services never collide. An empty name is accepted.
            if (serviceName == null)
            {
                throw new ArgumentNullException(nameof(serviceName));
            }
            this._resourceName = serviceName;
        }


        //
        // Private Methods
        //

        private ISharedPreferences GetSharedPreferences()
        {
            return Application.Context.GetSharedPreferences(this._resourceName, FileCreationMode.Private);
        }


        //
        // Methods
        //

        /// <summary>
        /// Stores the given protected data as the value for the given key.
        /// </summary>
        /// <param name="key">The key for which to store the data.</param>
        /// <param name="value">The protected data to store.</param>
        public void SetValue(string key, byte[] value)
        {
            if (value == null)
            {
                // A null value removes the key instead of storing it, so a later TryGetValue
                // reports false.
                RemoveValue(key);
                return;
            }

            var stringValue = GetString(value);

            using (var preferences = GetSharedPreferences())
            {
                using (var editor = preferences.Edit())
                {
                    editor.PutString(key, stringValue);
                    // Commit writes synchronously, so the value has been persisted by the time
                    // SetValue returns.
                    editor.Commit();
                }
            }
        }

        /// <summary>
        /// Returns the protected data stored in the settings under the given key.
        /// </summary>
        /// <param name="key">The key for which the data is stored.</param>
        /// <param name="value">The protected data stored in the settings</param>
        /// <returns>if the value was stored for the given key, <see langword="true"/>; otherwise, <see langword="false"/>.</returns>
        public bool TryGetValue(string key, out byte[] value)
        {
            // Assume failure
            value = null;

            using (var preferences = GetSharedPreferences())
            {
                var stringValue = preferences.GetString(key, null);
                // A missing key yields null and so false. An empty array is stored as an empty
                // string and reads back as true with a zero-length array.
                value = GetBytes(stringValue);
            }

            return (value != null);
        }

        /// <summary>
        /// Removes the protected data stored in the settings for the given key.
        /// </summary>
        /// <param name="key">The key for which to remove the protected data.</param>
        public void RemoveValue(string key)
        {
            using (var preferences = GetSharedPreferences())
            {
                using (var editor = preferences.Edit())
                {
                    editor.Remove(key);
                    editor.Commit();
                }
            }
        }

        private string GetString(byte[] value)
        {
            if (value == null)
            {
                return null;
            }
            return Convert.ToBase64String(value);
        }

        private byte[] GetBytes(string value)
        {
            if (value == null)
            {
                return null;
            }
            // Stored text that is not valid Base64 makes this throw FormatException instead of
            // returning false.
            return Convert.FromBase64String(value);
        }
    }
}
