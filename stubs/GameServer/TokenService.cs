// Stand-in for the game's web service: access tokens and proof keys of the stand-in game server.
using System;
using System.Buffers.Binary;
using System.Security.Cryptography;

namespace MatchSolitaire.GameServer
{
    /// <summary>
    /// A token is version (1 byte), credential id (8), issue time in ticks (8) and the first 16
    /// bytes of HMAC-SHA256 of those under the token key. The proof key of a credential is derived
    /// from its id, so the server can verify and sign for every token it ever issued, even for a
    /// credential it no longer knows.
    /// </summary>
    public sealed class TokenService
    {
        const byte TokenVersion = 1;
        const int PayloadLength = 17;
        const int MacLength = 16;

        readonly byte[] _tokenKey;

        public TokenService(byte[] tokenKey)
        {
            _tokenKey = tokenKey ?? throw new ArgumentNullException(nameof(tokenKey));
        }

        public byte[] IssueToken(long credentialId)
        {
            var token = new byte[PayloadLength + MacLength];
            token[0] = TokenVersion;
            BinaryPrimitives.WriteInt64LittleEndian(token.AsSpan(1), credentialId);
            BinaryPrimitives.WriteInt64LittleEndian(token.AsSpan(9), DateTime.UtcNow.Ticks);
            byte[] mac = HMACSHA256.HashData(_tokenKey, token.AsSpan(0, PayloadLength).ToArray());
            Array.Copy(mac, 0, token, PayloadLength, MacLength);
            return token;
        }

        public bool TryReadToken(byte[] token, out long credentialId)
        {
            credentialId = 0;
            if (token == null || token.Length != PayloadLength + MacLength || token[0] != TokenVersion)
            {
                return false;
            }

            byte[] mac = HMACSHA256.HashData(_tokenKey, token.AsSpan(0, PayloadLength).ToArray());
            if (!CryptographicOperations.FixedTimeEquals(mac.AsSpan(0, MacLength), token.AsSpan(PayloadLength, MacLength)))
            {
                return false;
            }

            credentialId = BinaryPrimitives.ReadInt64LittleEndian(token.AsSpan(1));
            return true;
        }

        public byte[] GetProofKey(long credentialId)
        {
            var input = new byte[13];
            "proof"u8.CopyTo(input);
            BinaryPrimitives.WriteInt64LittleEndian(input.AsSpan(5), credentialId);
            return HMACSHA256.HashData(_tokenKey, input);
        }
    }
}
