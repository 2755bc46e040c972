/*
 * Opens an authenticated HTTP session to one server and sends it JSON requests. Connect builds the
 * shared HttpClient from the scheme, host, credentials and timeout, then checks the session with a
 * GET of a fixed page. Disconnect drops the client. SyncExecute and CallExecute both POST through
 * ExecuteInternal, which uses that client, so Connect must have succeeded first. SyncExecute
 * parses the reply as a JSON object and turns a nonzero server return code into an exception,
 * while CallExecute treats any non-blank text reply as an error message.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Security;
using System.Security.Authentication;
using System.Text;
using System.Timers;

namespace WorkScheduler.EffortRecorder.Common
{
    internal class EffortRecorderConnection
    {
        private readonly Base.Interface.ILogProvider logProvider_;
        private readonly string schema_ = Uri.UriSchemeHttps;
        private readonly string serverName_ = string.Empty;
        internal readonly string userName_;
        private readonly SecureString password_;

        private const string c_BaseLoginPath = "SitePages/Home.aspx";
        private HttpClient httpClient_;

        public int ConnectionTimeout { get; set; } = 30;

        public EffortRecorderConnection(Base.Interface.ILogProvider logProvider, string serverName, string userName, SecureString password, string schema = null)
        {
            logProvider_ = logProvider ?? throw new ArgumentNullException(nameof(logProvider));
            if (string.IsNullOrWhiteSpace(serverName))
                throw new ArgumentNullException(nameof(serverName));
            serverName_ = serverName;
            if (!string.IsNullOrWhiteSpace(schema)) 
                schema_ = schema;
            userName_ = userName;
            password_ = password;
            // This is a static, process-wide setting, so every instance and every other HTTP user
            // in the process shares it.
            ServicePointManager.DefaultConnectionLimit = 10;
        }

        public bool IgnoreCertificateError { get; set; }

        public bool IsConnected => httpClient_ != null;

        public bool Connect()
        {
            try
            {
                var baseAdress = new Uri(schema_ + "://" + serverName_);
                logProvider_.Trace($"Connect to {baseAdress} with ignore cert: {IgnoreCertificateError}");
                // Both user name forms yield the user last and the domain first: "jo@corp" splits
                // to ["jo","corp"] and is reversed to ["corp","jo"], and "CORP\jo" splits to
                // ["CORP","jo"]. A plain "jo" gives one entry, so the domain is empty.
                string[] userNameSplit = userName_?.Contains('@') == true
                    ? userName_.Split('@').Reverse().ToArray()
                    : userName_?.Split('\\');
                // An empty or null user name falls back to the process's default network
                // credentials, and the password is not used.
                NetworkCredential cred = !string.IsNullOrEmpty(userName_)
                    ? new NetworkCredential(userNameSplit.Last(), password_, userNameSplit.Length > 1 ? userNameSplit.First() : string.Empty)
                    : CredentialCache.DefaultNetworkCredentials;
                var httpClientHandler = new HttpClientHandler {
                    Credentials = cred,
                    PreAuthenticate = true,
                    AllowAutoRedirect = true,
                    SslProtocols = SslProtocols.Tls12 | SslProtocols.Tls13,
                };
                if (IgnoreCertificateError)
                {
                    httpClientHandler.ServerCertificateCustomValidationCallback =
                        (
                            (HttpRequestMessage e, X509Certificate2 s, X509Chain t, System.Net.Security.SslPolicyErrors v) => {
                                return true;
                            });
                }
                // ConnectionTimeout is read only here, so a change made after Connect has no
                // effect until Connect runs again.
                httpClient_ = new HttpClient(httpClientHandler) {
                    BaseAddress = baseAdress,
                    Timeout = TimeSpan.FromSeconds(ConnectionTimeout),
                };
                httpClient_.BaseAddress = baseAdress;
                httpClient_.DefaultRequestHeaders.Accept.Clear();
                httpClient_.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                httpClient_.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("text/plain"));
                httpClient_.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("image/gif"));
                httpClient_.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("image/jpeg"));
                httpClient_.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("image/pjpeg"));
                httpClient_.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/x-ms-application"));
                httpClient_.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/xaml+xml"));
                httpClient_.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/x-ms-xbap"));
                httpClient_.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("*/*"));
                httpClient_.DefaultRequestHeaders.Add("KeepAlive", "true");

                // test-connection
                using var request = new HttpRequestMessage(HttpMethod.Get, c_BaseLoginPath);
                // The test request makes Connect fail early on bad credentials or an unreachable
                // host, instead of failing on the first real call.
                var response = httpClient_.Send(request);
                response.EnsureSuccessStatusCode();
            }
            catch
            {
                // not connect
                httpClient_ = null;
                // Clearing the client before rethrowing keeps IsConnected false after a failed
                // attempt, so Connect never returns false and reports failure only by exception.
                throw;
            }
            return true;
        }

        public void Disconnect()
        {
            // Execute calls made after this have no client to send with.
            httpClient_ = null;
        }

        const string Res_ReturnObj = "ReturnObj";
        const string Res_RetCode = "ReturnCode";
        const string Res_ExcMsg = "ExceptionMessage";

        /// <summary>
        /// The request body is the default Newtonsoft serialization of requestContent, logged and
        /// then POSTed as UTF-8 JSON. A non-success HTTP status throws HttpRequestException here.
        /// The serializer is returned so the caller can parse the reply with the same settings.
        /// </summary>
        private (HttpResponseMessage, JsonSerializer) ExecuteInternal<T>(string urlPart, T requestContent)
        {
            var serializer = JsonSerializer.CreateDefault();
            var request = new HttpRequestMessage(HttpMethod.Post, urlPart);
            using (var strWriter = new StringWriter(new StringBuilder()))
            {
                serializer.Serialize(strWriter, requestContent, typeof(T));
                logProvider_.Trace($"{urlPart} - request - {strWriter}");
                request.Content = new StringContent(strWriter.ToString(), Encoding.UTF8, "application/json");
            }
            var response = httpClient_.Send(request);
            response.EnsureSuccessStatusCode();
            return (response, serializer);
        }

        /// <summary>
        /// Only parsing failures become null. These include an unreadable body and a JSON root that
        /// is not an object, where the cast fails. Send and HTTP status errors from ExecuteInternal
        /// happen outside the try and propagate.
        /// </summary>
        private JObject SyncExecuteInternal<T>(string urlPart, T requestContent)
        {
            var (response, responseParser) = ExecuteInternal(urlPart, requestContent);
            try
            {
                using (var streamContent = new StreamReader(response.Content.ReadAsStream()))
                {
                    using (var jsonContent = new JsonTextReader(streamContent))
                        return (JObject)responseParser.Deserialize(jsonContent);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Alle Fehler (reject und exception) werden als <see cref="Exception"/> weiter geworfen
        /// </summary>
        /// <exception cref="InvalidOperationException"></exception>
        /// <exception cref="Exception"></exception>
        public JObject SyncExecute<T>(string urlPart, T requestContent)
        {
            var jsonResponse = SyncExecuteInternal(urlPart, requestContent) ?? throw new InvalidOperationException();
            // Debug
            logProvider_.Trace($"{urlPart} - response - " + jsonResponse.ToString(Formatting.None));

            // The check applies only when ReturnObj is an object holding both keys. For example,
            // {"ReturnObj":{"ReturnCode":3,"ExceptionMessage":"x"}} throws "Server-Error [3]: x".
            // A code of 0 or a missing key returns the whole response unchanged.
            if (jsonResponse.ContainsKey(Res_ReturnObj))
            {
                dynamic dynResult = jsonResponse[Res_ReturnObj] as JObject;
                if (dynResult != null && dynResult.ContainsKey(Res_RetCode) && dynResult.ContainsKey(Res_ExcMsg))
                {
                    if (Convert.ToInt32(dynResult[Res_RetCode]) != 0)
                    {
                        throw new Exception($"Server-Error [{dynResult[Res_RetCode]}]: {dynResult[Res_ExcMsg]}");
                    }
                }
            }
            return jsonResponse;
        }

        /// <summary>
        /// Alle Fehler (reject und exception) werden als <see cref="Exception"/> weiter geworfen
        /// </summary>
        public void CallExecute<T>(string urlPart, T requestContent, bool throwResult=true)
        {
            // HTTP status errors from ExecuteInternal propagate before the body is read.
            var httpResponse = ExecuteInternal(urlPart, requestContent);
            using (var streamContent = new StreamReader(httpResponse.Item1.Content.ReadAsStream()))
            {
                // The body is read as text with surrounding double quotes trimmed, so a JSON
                // string reply "\"failed\"" becomes failed and is thrown. An empty body or "\"\""
                // counts as success. With throwResult false, any content is ignored.
                var content = streamContent.ReadToEnd().Trim('\"');
                if (throwResult && !string.IsNullOrWhiteSpace(content))
                    throw new Exception(content);
            }
        }
    }
}
