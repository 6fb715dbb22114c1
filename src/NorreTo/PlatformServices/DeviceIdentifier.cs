using System;
using System.Security.Cryptography;

namespace NorreTo.PlatformServices
{
    /// <summary>
    /// Defines an opaque value that can be used to uniquely identify a device for a specific application.
    /// </summary>
    public sealed class DeviceIdentifier
    {
        #region Fields

        private readonly byte[] _identifierBytes;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceIdentifier" /> class.
        /// </summary>
        /// <param name="identifierBytes">The byte values of the unique device identifier.</param>
        public DeviceIdentifier(byte[] identifierBytes)
        {
            if (identifierBytes == null)
            {
                throw new ArgumentNullException(nameof(identifierBytes));
            }
            if (identifierBytes.Length != 16)
            {
                throw new ArgumentOutOfRangeException(nameof(identifierBytes));
            }

            // The array is kept by reference, so the caller must not change it afterwards.
            // ToByteArray hands out copies.
            _identifierBytes = identifierBytes;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Creates a random <see cref="DeviceIdentifier"/> instance to represent a given
        /// application on a given device.
        /// </summary>
        /// <returns>the <see cref="DeviceIdentifier"/> instance.</returns>
        public static DeviceIdentifier CreateRandomDeviceIdentifier()
        {
            // Create a 128-bit random identifier
            return new DeviceIdentifier(Guid.NewGuid().ToByteArray());
        }

        /// <summary>
        /// Creates a <see cref="DeviceIdentifier"/> instance to represent a given
        /// application on a given device from the system unique bytes of a given
        /// device.
        /// </summary>
        /// <param name="systemUniqueBytes">the system unique bytes of a device, used to create the
        /// device ID.</param>
        /// <returns>the <see cref="DeviceIdentifier"/> instance.</returns>
        public static DeviceIdentifier FromSystemUniqueBytes(byte[] systemUniqueBytes)
        {
            // Empty input gives null rather than an identifier hashed from nothing.
            if (systemUniqueBytes == null || systemUniqueBytes.Length == 0)
            {
                return null;
            }

            byte[] fullHashedIdentifierBytes;
            using (SHA256 sha256 = SHA256.Create())
            {
                fullHashedIdentifierBytes = sha256.ComputeHash(systemUniqueBytes);
            }

            var hashedIdentifierBytes = new byte[16];
            // SHA-256 yields 32 bytes, and the first 16 are kept to meet the constructor's length
            // rule. The same input always gives the same identifier.
            Array.Copy(fullHashedIdentifierBytes, hashedIdentifierBytes, 16);

            return new DeviceIdentifier(hashedIdentifierBytes);
        }

        /// <summary>
        /// Gets the byte values of a unique device identifier.
        /// </summary>
        /// <returns>the byte values of a unique device identifier.</returns>
        public byte[] ToByteArray()
        {
            var copy = new byte[16];
            Array.Copy(this._identifierBytes, copy, copy.Length);

            return copy;
        }

        /// <summary>
        /// Returns a string representation of the current device identifier.
        /// </summary>
        /// <returns>a string representation of the current device identifier.</returns>
        public override string ToString()
        {
            // This gives hex pairs joined by hyphens: 16 bytes make 47 characters.
            return BitConverter.ToString(this._identifierBytes);
        }

        #endregion
    }
}
