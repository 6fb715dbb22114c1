/*
 * Checks a billing purchase by verifying its RSA signature over the purchase's original JSON
 * against an embedded public key. The Base64 key is parsed with ASN1Reader from its DER structure
 * into a modulus and an exponent. A SHA-1 digest of those values plus a fixed integer must equal a
 * stored Base64 digest before the signature is checked with SHA-1 and PKCS#1 v1.5 padding. The
 * result is true only when both checks pass.
 */
using Core = Android.OS;
using BillingClient = Android.BillingClient;
using NorreTo.Library;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Text;

namespace NorreTo.Store
{
    static class GoogleReceiptValidator
    {
        private const string ReceiptSignerPublicKey = "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAt0l+ymA6TMznDfhSjJPxfzds3D3qlnvlicgg445hzShLqCDrljZ55msJaaQDkGvjNB1hC8fLti9I5fTk3zNSRJuHUUpHXQ9qZRvrgFhjcU/oEidn/GDkRkFi/vkejoJjoYxlMLkEaweq37R0c+KJlw3NPDatwVl8xhmTPzvNjEcejLPmmoC3Y8nmktb76S5TPH61O8OzHQqhvMd0u7enLFoxMTg+bfkyXi17Qr7BuEuqFbZzHt+86qVGZ6o9xVnA3BUU6Ent5aJxPgXQ7Kvxo8w3cILQUJIxhxjKsgSch8G39zDdmX2wy1LJU9TBTFXNvEzbOcjNIEx9ECcyp24M+QIDAQAB";
        private const string VerifyHash = "n/8tPR2FJu1WhdftRH/caAX30B0=";

        internal static bool TryValidateReceipt(BillingClient.Api.Purchase purchase)
        {
            if (purchase == null) throw new ArgumentNullException(nameof(purchase));

            // The signature covers the UTF-8 bytes of the JSON exactly as received, so the string
            // must not be re-serialized before this point.
            var dataBytes = Encoding.UTF8.GetBytes(purchase.OriginalJson);
            // Decoding runs outside the try block, so a signature that is not valid Base64 throws
            // FormatException to the caller instead of returning false.
            var signature = Convert.FromBase64String(purchase.Signature);

            var validated = false;
            // The embedded key is parsed again on every call.
            var publicKeyParameters = ReadKeyParameters(ReceiptSignerPublicKey);
            using (var rsaCsp = new RSACryptoServiceProvider())
            {
                // Validate public key (use SHA-1 + salt 78930737)
                rsaCsp.ImportParameters(publicKeyParameters);
                byte[] hash;
                using (var keyHash = IncrementalHash.CreateHash(HashAlgorithmName.SHA1))
                {
                    // The digest covers the modulus after its sign byte is stripped by ReadKey,
                    // the exponent, and the four bytes of the integer in the platform's byte order
                    // from BitConverter.
                    keyHash.AppendData(publicKeyParameters.Modulus);
                    keyHash.AppendData(publicKeyParameters.Exponent);
                    keyHash.AppendData(BitConverter.GetBytes(78930737));
                    hash = keyHash.GetHashAndReset();
                }

                // Validate signature
                try
                {
                    // && short-circuits, so VerifyData runs only when the key digest matches.
                    validated = ByteArrayComparer.Equals(hash, Convert.FromBase64String(VerifyHash)) &&
                        rsaCsp.VerifyData(dataBytes, signature,
                            HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
                }
                catch
                {
                    // Malformed signature
                }
            }
            // Stays false when either check fails or when verification throws.
            return validated;
        }

        private static RSAParameters ReadKeyParameters(string key) =>
            ReadKey(Convert.FromBase64String(key));

        /// <summary>
        /// Expects the X.509 SubjectPublicKeyInfo layout: an outer sequence holding an algorithm
        /// sequence and a bit string whose content is a second DER sequence of the modulus and
        /// exponent integers.
        /// </summary>
        private static RSAParameters ReadKey(byte[] key)
        {
            byte[] encodedKey, modulus, exponent;
            using (var bufferStream = new MemoryStream(key))
            {
                var reader = new ASN1Reader(bufferStream);

                // Sequence { Sequence { cryptographic algorithm { OID, ... }, ... }, ...
                reader.ReadStartElement(ASN1Reader.Sequence);
                {
                    reader.ReadStartElement(ASN1Reader.Sequence);
                    reader.ReadOid();
                    // Consumes the algorithm OID and its parameters without inspecting them.
                    reader.SkipValue();
                    // The bit string's content, minus its unused-bits byte, is the RSA key in its
                    // own DER encoding, parsed by the second reader below.
                    encodedKey = reader.ReadBitString();
                }
            }

            using (var bufferStream = new MemoryStream(encodedKey))
            {
                var reader = new ASN1Reader(bufferStream);

                // Sequence { Integer (modulus), Integer (exponent) }
                reader.ReadStartElement(ASN1Reader.Sequence);

                // Raw INTEGER content is big-endian, which is the byte order RSAParameters uses.
                modulus = reader.ReadRawValue(ASN1Reader.Integer);
                exponent = reader.ReadRawValue(ASN1Reader.Integer);
            }

            // Remove the leading zero byte from key modulus (sign byte of integer)
            if (modulus[0] == 0)
            {
                // DER prepends 0x00 when the top bit is set, to keep the integer positive.
                // RSAParameters takes the unsigned magnitude, so a 257-byte modulus becomes 256
                // bytes.
                var value = new byte[modulus.Length - 1];
                Array.Copy(modulus, 1, value, 0, value.Length);
                modulus = value;
            }
            return new RSAParameters()
            {
                Modulus = modulus,
                Exponent = exponent,
            };
        }
    }
}
