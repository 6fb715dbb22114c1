// Stand-in for the game's web service: the HTTP side of the stand-in game server. It answers
// POST <base>{rst,sync,stats,event,invite,promo,link}.ashx on 127.0.0.1 with the project's own
// message framing, signature and encryption.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using MatchSolitaire.Protocol;
using NorreTo.Messaging;
using NorreTo.Serialization.PortableBinary;

namespace MatchSolitaire.GameServer
{
    /// <summary>
    /// Listens on http://127.0.0.1:port/api/ and answers one request at a time from the state it
    /// keeps, saving the state after every request.
    /// </summary>
    public sealed class GameServerHost : IDisposable
    {
        const string SessionInfoHeader = "X-HCP-SessionInfo";

        static readonly HashSet<string> _EncryptedEndpoints = new HashSet<string> { "rst", "promo", "link" };

        readonly GameServerOptions _options;
        readonly ServerState _state;
        readonly TokenService _tokens;
        readonly GameService _service;
        readonly RSA _rsa;
        readonly string _statePath;
        readonly object _lock = new object();
        HttpListener _listener;
        Task _loop;

        public GameServerHost(GameServerOptions options)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
            Directory.CreateDirectory(options.DataDirectory);
            ServerKeys keys = ServerKeys.LoadOrCreate(Path.Combine(options.DataDirectory, "keys.json"));
            _rsa = RSA.Create();
            _rsa.ImportPkcs8PrivateKey(keys.RsaPrivateKey, out _);
            _tokens = new TokenService(keys.TokenKey);
            _statePath = Path.Combine(options.DataDirectory, "state.json");
            _state = ServerState.Load(_statePath);
            _service = new GameService(_state, _tokens, options.EventPhaseLength);
        }

        /// <summary>The address the client is pointed at (GAME_API_URL).</summary>
        public string BaseAddress => string.Format(System.Globalization.CultureInfo.InvariantCulture, "http://127.0.0.1:{0}/api/", _options.Port);

        /// <summary>The public key the client wraps session keys with (GAME_API_PUBLIC_KEY), DER SubjectPublicKeyInfo in Base64.</summary>
        public string PublicKeyBase64 => Convert.ToBase64String(_rsa.ExportSubjectPublicKeyInfo());

        /// <summary>
        /// Picks a free port on 127.0.0.1 (for a port setting of 0).
        /// </summary>
        public static int GetFreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Start()
        {
            if (_options.Port == 0)
            {
                _options.Port = GetFreePort();
            }
            _listener = new HttpListener();
            _listener.Prefixes.Add(BaseAddress);
            _listener.Start();
            _loop = Task.Run(ListenAsync);
        }

        public void Dispose()
        {
            if (_listener != null)
            {
                _listener.Close();
                try { _loop?.Wait(TimeSpan.FromSeconds(5)); } catch (AggregateException) { }
                _listener = null;
            }
            _rsa.Dispose();
        }

        async Task ListenAsync()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }

                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("{0} {1}: {2}", context.Request.HttpMethod, context.Request.Url, ex.Message);
                    try
                    {
                        context.Response.StatusCode = 400;
                        context.Response.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        void Handle(HttpListenerContext context)
        {
            HttpListenerRequest httpRequest = context.Request;
            string path = httpRequest.Url.AbsolutePath;
            string endpoint = path.StartsWith("/api/", StringComparison.Ordinal) && path.EndsWith(".ashx", StringComparison.Ordinal)
                ? path.Substring(5, path.Length - 10) : null;
            if (httpRequest.HttpMethod != "POST" || endpoint == null || !IsKnownEndpoint(endpoint))
            {
                context.Response.StatusCode = 404;
                context.Response.Close();
                return;
            }

            byte[] body;
            using (var buffer = new MemoryStream())
            {
                httpRequest.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }

            byte[] reply;
            string sessionInfo = httpRequest.Headers[SessionInfoHeader];
            if (sessionInfo == null && _EncryptedEndpoints.Contains(endpoint))
            {
                throw new InvalidDataException("Request of " + endpoint + " is not encrypted.");
            }

            lock (_lock)
            {
                EncryptedSession session = (sessionInfo != null) ? OpenSession(sessionInfo) : null;
                try
                {
                    byte[] plain = (session != null) ? Decrypt(session, body) : body;
                    reply = Answer(endpoint, plain, session);
                }
                finally
                {
                    session?.Dispose();
                }
                _state.Save(_statePath);
            }

            context.Response.StatusCode = 200;
            context.Response.ContentType = "application/octet-stream";
            context.Response.ContentLength64 = reply.Length;
            context.Response.OutputStream.Write(reply, 0, reply.Length);
            context.Response.Close();
        }

        static bool IsKnownEndpoint(string endpoint)
        {
            switch (endpoint)
            {
                case "rst": case "sync": case "stats": case "event": case "invite": case "promo": case "link":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The header carries {1: session key wrapped with the public key, 2: IV}.
        /// </summary>
        EncryptedSession OpenSession(string sessionInfo)
        {
            byte[] wrappedKey = null, iv = null;
            var reader = new PortableBinaryObjectReader(new MemoryStream(Convert.FromBase64String(sessionInfo)));
            if (reader.ReadStartObject())
            {
                while (reader.MoveToNextMember())
                {
                    if (reader.MemberKey == 1)
                        wrappedKey = reader.ReadValueAsBytes(4096);
                    else if (reader.MemberKey == 2)
                        iv = reader.ReadValueAsBytes(64);
                }
                reader.ReadEndObject();
            }

            EncryptedSession session = EncryptedSession.CreateWithPrivateKey(_rsa);
            try
            {
                session.DecryptSessionKey(wrappedKey);
                session.IV = iv;
            }
            catch
            {
                session.Dispose();
                throw;
            }
            return session;
        }

        static byte[] Decrypt(EncryptedSession session, byte[] body)
        {
            using (var output = new MemoryStream())
            {
                using (Stream input = session.CreateStreamForRead(new MemoryStream(body)))
                {
                    input.CopyTo(output);
                }
                return output.ToArray();
            }
        }

        byte[] Answer(string endpoint, byte[] message, EncryptedSession session)
        {
            // The header is read once on its own to find the credential whose proof key signed the
            // message; then the whole message is read again under that key.
            var peekHeader = new RequestHeader();
            peekHeader.ReadFrom(new PortableBinaryObjectReader(new MemoryStream(message)));

            IMessageSignerFactory signer;
            Credential credential = null;
            if (endpoint == "rst")
            {
                signer = MessageSignerService.Default.Create(_options.AppSecret);
            }
            else
            {
                if (peekHeader.Authorization == null || !_tokens.TryReadToken(peekHeader.Authorization.GetBytes(), out long credentialId))
                {
                    throw new InvalidDataException("Request of " + endpoint + " has no valid token.");
                }
                signer = MessageSignerService.Default.Create(_options.AppSecret, _tokens.GetProofKey(credentialId));
                // A credential the server no longer knows is still answered (signed with its
                // derived proof key), so the client learns it must register again.
                _state.Credentials.TryGetValue(credentialId, out credential);
            }

            MessageBody request = CreateRequest(endpoint);
            var header = new RequestHeader();
            new MessageReader(new PortableBinaryObjectReader(new MemoryStream(message)), signer).Read(header, request);

            var responseHeader = new ResponseHeader();
            MessageBody response;
            if (header.ProtocolVersion < _options.MinimumProtocolVersion)
            {
                responseHeader.ErrorCode = ResponseErrorCode.UpdateRequired;
                response = new MessageBody();
            }
            else
            {
                response = Dispatch(endpoint, credential, request);
            }

            Console.WriteLine("{0:u} {1} credential {2}", DateTime.UtcNow, endpoint, credential?.Id.ToString() ?? "-");

            using (var output = new MemoryStream())
            {
                Stream stream = (session != null) ? session.CreateStreamForWrite(output) : output;
                try
                {
                    new MessageWriter(new PortableBinaryObjectWriter(stream), signer).Write(responseHeader, response);
                }
                finally
                {
                    // Disposing the encrypting stream writes the final block.
                    if (session != null)
                    {
                        stream.Dispose();
                    }
                }
                return output.ToArray();
            }
        }

        static MessageBody CreateRequest(string endpoint)
        {
            switch (endpoint)
            {
                case "rst": return new RequestSecurityTokenRequestMessage();
                case "sync": return new SyncProgressRequestMessage();
                case "stats": return new StatsRequestMessage();
                case "event": return new EventRequestMessage();
                case "invite": return new InvitationRequestMessage();
                case "promo": return new PromoRequestMessage();
                default: return new LinkRequestMessage();
            }
        }

        MessageBody Dispatch(string endpoint, Credential credential, MessageBody request)
        {
            switch (endpoint)
            {
                case "rst": return _service.RequestSecurityToken((RequestSecurityTokenRequestMessage)request);
                case "sync": return _service.SyncProgress(credential, (SyncProgressRequestMessage)request);
                case "stats":
                    if (credential == null)
                    {
                        throw new InvalidDataException("Unknown credential.");
                    }
                    return _service.GetStats(credential, (StatsRequestMessage)request);
                case "event": return _service.HandleEvent(credential, (EventRequestMessage)request);
                case "invite": return _service.HandleInvitation(credential, (InvitationRequestMessage)request);
                case "promo": return _service.HandlePromo(credential, (PromoRequestMessage)request);
                default: return _service.HandleLink(credential, (LinkRequestMessage)request);
            }
        }
    }
}
