using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using NorreTo.Messaging;
using NorreTo.Serialization.PortableBinary;
using NorreTo.Diagnostics;
using MatchSolitaire.Protocol;
using Authorization = MatchSolitaire.Protocol.Authorization;

namespace MatchSolitaire.Client
{
    /// <summary>
    /// Implements a client for communicating with the Web Service.
    /// </summary>
    internal sealed class HttpMessagingClient : IDisposable
    {
        #region Private Members

        // The HTTP client.
        private HttpClient _client;

        // The encrypted session key.
        private byte[] _encryptedSessionKey;

        // The minimum task cancel token.
        private int _cancelBeforeToken;

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpMessagingClient"/> class.
        /// </summary>
        /// <param name="userAgent">The client user agent.</param>
        /// <param name="protocolVersion">The client protocol version.</param>
        /// <param name="encryptedSessionKey">The client's encrypted session key used to encrypt the client's request and provide proof of identity.</param>
        public HttpMessagingClient(string userAgent, int protocolVersion, byte[] encryptedSessionKey)
        {
            if (encryptedSessionKey == null)
            {
                throw new ArgumentNullException("encryptedSessionKey");
            }

            _encryptedSessionKey = encryptedSessionKey;

            // Create message communication client.
            HttpClientHandler httpHandler = new HttpClientHandler();
            // Turned off so a 302 reaches the code in SendMessage, which re-posts the body itself.
            httpHandler.AllowAutoRedirect = false;
            _client = new HttpClient(httpHandler);
            // Sends the body at once rather than waiting for a 100-Continue reply.
            _client.DefaultRequestHeaders.ExpectContinue = false;

            // Set user agent 
            this.UserAgent = userAgent;
            _client.DefaultRequestHeaders.Add("User-Agent", userAgent);

            // Set client protocol version.
            this.ProtocolVersion = protocolVersion;
        }
        #endregion

        #region Public Members

        /// <summary>
        ///  Gets the HTTP user agent string.
        /// </summary>
        public string UserAgent { get; }

        /// <summary>
        /// Gets the protocol version of the Web Service supported by the client.
        /// </summary>
        public int ProtocolVersion { get; }

        /// <summary>
        /// Gets or sets the time to wait before the request times out.
        /// </summary>
        public TimeSpan Timeout
        {
            get { return _client.Timeout; }
            // HttpClient only accepts a new timeout before its first request, so set this right
            // after construction.
            set { _client.Timeout = value; }
        }

        /// <summary>
        /// Creates a request header for use when communicating with the service.
        /// </summary>
        /// <returns>A request header.</returns>
        private RequestHeader CreateRequestHeader()
        {
            return new RequestHeader()
            {
                ProtocolVersion = this.ProtocolVersion,
            };
        }

        private int GetCancelToken()
        {
            return _cancelBeforeToken;
        }

        private bool IsTokenCanceled(int cancelToken)
        {
            // A token is canceled once CancelPendingTokens has run at least once since it was
            // taken; equality means still live.
            return cancelToken < _cancelBeforeToken;
        }

        private void CancelPendingTokens()
        {
            // Bumping the threshold marks every token taken before now as canceled, while requests
            // started afterwards get the new value and are unaffected.
            ++_cancelBeforeToken;
        }

        /// <summary>
        /// Cancels all pending requests on this client instance.
        /// </summary>
        public void CancelPendingRequests()
        {
            Trace.Write("CancelPendingRequests");
            this.CancelPendingTokens();
            // The counter is bumped first so that a request woken by this cancellation sees itself
            // as canceled when it checks its token.
            _client.CancelPendingRequests();
        }

        /// <summary>
        /// Initiates an asynchronous communication with the Web Service.
        /// </summary>
        /// <typeparam name="TResponse">The type of the response message body.</typeparam>
        /// <param name="requestUri">The URI to request.</param>
        /// <param name="credentials">The credentials used for authentication.</param>
        /// <param name="request">The request message body.</param>
        /// <param name="response">The instance to receive the deserialized response.</param>
        /// <param name="encrypt">True if the request should be encrypted; otherwise, false.</param>
        /// <param name="retryCount">The number of times this method will retry in case an error occurs or the server doesn’t respond. The default value is 0.</param>
        /// <returns>A task object representing the communication.</returns>
        public async Task SendMessage<TResponse>(
            Uri requestUri,
            MessageCredentials credentials,
            MessageBody request,
            TResponse response,
            bool encrypt = false,
            int retryCount = /* no retry */ 0) where TResponse : MessageBody
        {
            Trace.Write("SendMessage");
            if (null == requestUri)
            {
                throw new ArgumentNullException(nameof(requestUri));
            }

            // Credentials must not be null; an unauthenticated call passes credentials whose
            // Authorization is null.
            Authorization authorization = credentials.Authorization;
            IMessageSignerFactory signer = credentials.Signer;
            var delayMs = 0;
            // Taken once per call, so a cancel between retries stops the whole retry loop, not
            // only the current attempt.
            var cancelToken = this.GetCancelToken();
            // Delay schedule: no wait on the first attempt, then 250 ms, 500 ms, 1000 ms and so
            // on, doubling before each further retry.
            while (true)
            {
                if (delayMs > 0)
                {
                    // Checked before sleeping so a canceled call does not wait out a delay that
                    // can grow to seconds.
                    if (this.IsTokenCanceled(cancelToken))
                    {
                        throw new TaskCanceledException();
                    }

                    await Task.Delay(delayMs);
                    delayMs *= 2;
                }
                else
                {
                    delayMs = 250;
                }

                // Checked again after the delay, because cancellation may arrive while sleeping.
                if (this.IsTokenCanceled(cancelToken))
                {
                    throw new TaskCanceledException();
                }

                // Encrypt
                EncryptedSession encryptedSession = null;
                try
                {
                    Trace.Write();
                    byte[] encodedEncryptedSessionKey = null;
                    byte[] encodedEncryptedSessionIV = null;
                    if (encrypt)
                    {
                        // A new session, and so a new key and IV, is created for every attempt and
                        // disposed in the outer finally.
                        encryptedSession = EncryptedSession.Create(_encryptedSessionKey);
                        encodedEncryptedSessionKey = encryptedSession.EncryptSessionKey();
                        encodedEncryptedSessionIV = encryptedSession.IV;
                    }

                    // Create request header
                    RequestHeader requestHeader = this.CreateRequestHeader();
                    requestHeader.Authorization = authorization;

                    // Write request message
                    byte[] messageBytes;
                    using (MemoryStream requestMessageStream = new MemoryStream())
                    {
                        Stream writerStream = null;
                        try
                        {
                            if (encrypt)
                            {
                                // Disposing the writer stream in the finally below must happen
                                // before ToArray, so any buffered encrypted bytes are flushed into
                                // the memory stream.
                                writerStream = encryptedSession.CreateStreamForWrite(requestMessageStream);
                            }
                            else
                            {
                                writerStream = requestMessageStream;
                            }

                            MessageWriter writer = new MessageWriter(new PortableBinaryObjectWriter(writerStream), signer);
                            writer.Write(requestHeader, request);
                        }
                        finally
                        {
                            if (writerStream != null)
                            {
                                writerStream.Dispose();
                            }
                        }

                        // Captured as bytes so the same body can be posted again on a redirect
                        // without re-signing or re-encrypting.
                        messageBytes = requestMessageStream.ToArray();
                    }

                    HttpContent content = null;
                    HttpResponseMessage httpResponse = null;
                    Stream readerStream = null;
                    string encodedEncryptedSessionParams = null;
                    try
                    {
                        content = new ByteArrayContent(messageBytes);
                        content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                        if (encrypt)
                        {
                            using (MemoryStream encryptedSessionParamsStream = new MemoryStream())
                            {
                                PortableBinaryObjectWriter sessionParamsWriter = new PortableBinaryObjectWriter(encryptedSessionParamsStream);
                                sessionParamsWriter.WriteStartObject();
                                sessionParamsWriter.WriteMember(1, encodedEncryptedSessionKey);
                                sessionParamsWriter.WriteMember(2, encodedEncryptedSessionIV);
                                sessionParamsWriter.WriteEndObject();
                                encodedEncryptedSessionParams = Convert.ToBase64String(encryptedSessionParamsStream.ToArray());
                            }
                            // The server needs the wrapped key and IV from this header to decrypt
                            // the body; member numbers 1 and 2 fix their order in the encoded
                            // object.
                            content.Headers.Add("X-HCP-SessionInfo", encodedEncryptedSessionParams);
                        }
                        httpResponse = await _client.PostAsync(requestUri, content);
                        Trace.Write();

                        // A response that arrives after cancellation is discarded instead of being
                        // read into the caller's response object.
                        if (this.IsTokenCanceled(cancelToken))
                        {
                            throw new TaskCanceledException();
                        }

                        // Redirects are not followed automatically; a 302 is answered by posting
                        // the same bytes once more to the location it names, relative to the
                        // request URI. This second post carries the same session header, and a
                        // further redirect is treated as an error below.
                        if (httpResponse.StatusCode == HttpStatusCode.Found)
                        {
                            Trace.Write("Redirect");
                            var redirectUri = new Uri(requestUri, httpResponse.Headers.Location);
                            httpResponse.Dispose();
                            content.Dispose();

                            content = new ByteArrayContent(messageBytes);
                            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                            if (encrypt)
                            {
                                content.Headers.Add("X-HCP-SessionInfo", encodedEncryptedSessionParams);
                            }
                            httpResponse = await _client.PostAsync(redirectUri, content);
                        }

                        // Any status other than 200 throws, which the catch below turns into a
                        // retry while retries remain.
                        if (httpResponse.StatusCode != HttpStatusCode.OK)
                        {
                            Trace.Write("HTTP {0}", httpResponse.StatusCode);
                            throw new Exception(String.Format(CultureInfo.InvariantCulture, "Unexpected response status code {0}.", httpResponse.StatusCode));
                        }

                        if (httpResponse.Content == null)
                        {
                            Trace.Write();
                            throw new Exception(String.Format(CultureInfo.InvariantCulture, "Unexpected empty response. ({0})", httpResponse.StatusCode));
                        }
                        using (Stream responseStream = await httpResponse.Content.ReadAsStreamAsync())
                        {
                            Trace.Write();
                            ResponseHeader responseHeader = new ResponseHeader();
                            if (encrypt)
                            {
                                // Decrypt the response message body
                                readerStream = encryptedSession.CreateStreamForRead(responseStream);
                            }
                            else
                            {
                                readerStream = responseStream;
                            }

                            MessageReader reader = new MessageReader(new PortableBinaryObjectReader(readerStream), signer);
                            reader.Read(responseHeader, response);

                            // Raised after the body is read; the exception is thrown inside the
                            // retry loop, so with retries left it is retried like any other
                            // failure.
                            if (responseHeader.ErrorCode == ResponseErrorCode.UpdateRequired)
                            {
                                throw new ProtocolNotSupportedException();
                            }
                            Trace.Write();
                        }
                    } finally
                    {
                        if (httpResponse != null)
                        {
                            httpResponse.Dispose();
                        }

                        if (content != null)
                        {
                            content.Dispose();
                        }

                        // The decrypting stream wraps the response stream, so it is disposed here
                        // even if reading throws partway.
                        if (readerStream != null)
                        {
                            readerStream.Dispose();
                        }
                    }

                    // Success. Do not try again.
                    retryCount = 0;
                }
                catch
                {
                    Trace.Write();
                    // Every exception, including cancellation, is rethrown only when no retries
                    // remain; otherwise it is swallowed and the loop tries again.
                    if (retryCount <= 0)
                    {
                        throw;
                    }
                }
                finally
                {
                    if (encryptedSession != null)
                    {
                        encryptedSession.Dispose();
                    }
                }

                // retryCount counts extra attempts, so a value of 2 allows three posts in total.
                if (--retryCount < 0)
                {
                    break;
                }

                Trace.Write("Retry SendMessage");
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases all resources used by the <see cref="HttpMessagingClient"/>.
        /// </summary>
        void IDisposable.Dispose()
        {
            Trace.Write();
            _client.Dispose();

        }

        #endregion
    }
}
