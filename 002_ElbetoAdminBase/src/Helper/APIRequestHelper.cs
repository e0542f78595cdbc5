/*
 * Sends JSON GET and POST requests through one lazily created, process-wide HttpClient, and turns
 * every failure into an HttpResponseMessage instead of throwing. Authenticated calls first run
 * AddHeadersOnce, which copies the stored tokens and an encoded crypto value into the shared
 * client's default headers. From then on those headers go out with every later request, anonymous
 * ones included. Encrypted posts serialize the model, encrypt the JSON and wrap the ciphertext in
 * TrackerEncryptedData before sending. All send paths share the same status handling: 2xx
 * responses are returned as they are, other statuses become a 500, and exceptions become a 408.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Elbeto.Admin.Base.Dtos;
using Elbeto.Admin.Base.Services;

namespace Elbeto.Admin.Base.Helper
{
    public class APIRequestHelper
    {
        // Shared HttpClient (recommended pattern)
        private static readonly Lazy<HttpClient> _httpClientLazy = new(() =>
        {
            HttpClient client = new(new SocketsHttpHandler
            {
                PooledConnectionLifetime = TimeSpan.FromMinutes(10),
                MaxConnectionsPerServer = 10,
                PooledConnectionIdleTimeout = TimeSpan.FromMinutes(5),
                UseProxy = false,
                UseCookies = false,
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
            })
            {
                // This client-wide limit still applies when a request passes its own cancellation
                // token, so a request stops at whichever of the two runs out first.
                Timeout = TimeSpan.FromSeconds(30)
            };
            // Default headers are sent with every request made through this client, whether
            // authenticated or not.
            client.DefaultRequestHeaders.Add("Accept", "application/json");
            client.DefaultRequestHeaders.Add("User-Agent", "DesktopLite/1.0");
            return client;
        });

        private static HttpClient HttpClient => _httpClientLazy.Value;

        // Thread-safe headers storage
        private static readonly ConcurrentDictionary<string, string> _headers = new();

        public static string DesktopAuthToken
        {
            // Reading before any value is set inserts and returns an empty string, which
            // AddHeadersOnce treats as having no token.
            get => _headers.GetOrAdd(nameof(DesktopAuthToken), "");
            // Replaces any stored value and drops the header sent so far; the new value reaches
            // requests when AddHeadersOnce next copies it into the client's headers.
            set
            {
                _headers.AddOrUpdate(nameof(DesktopAuthToken), value, (_, _) => value);
                HttpClient.DefaultRequestHeaders.Remove("VF-API-KEY");
            }
        }

        public static string CompanyToken
        {
            get => _headers.GetOrAdd(nameof(CompanyToken), "");
            set
            {
                _headers.AddOrUpdate(nameof(CompanyToken), value, (_, _) => value);
                HttpClient.DefaultRequestHeaders.Remove("VF-COMPANY-TOKEN");
            }
        }

        /// <summary>
        /// Holds the encoded crypto header per async flow, so a value computed in one call chain is
        /// seen only within that flow.
        /// </summary>
        private static readonly AsyncLocal<string?> _cryptoHeaderCache = new();
        /// <summary>
        /// Makes the crypto header computation in AddHeadersOnce run one caller at a time.
        /// </summary>
        private static readonly object _headerLock = new();

        // ===================================================================================
        // PUBLIC METHODS
        // ===================================================================================

        public static async Task<HttpResponseMessage> PostAnonymousAPI<T>(T model, string apiURL, string message) where T : class
        {
            // A null model or blank URL never reaches the network; the caller gets a locally built
            // 400 whose ReasonPhrase and body hold the message.
            if (model == null || string.IsNullOrWhiteSpace(apiURL))
            {
                return CreateErrorResponse(HttpStatusCode.BadRequest, "Invalid model or URL");
            }

            LoggerService.LogToDesktopAuditFile($"POST anonymous: {apiURL}");

            // With _jsonOptions, null properties are dropped and names are camelCased, so a model
            // with UserName = "a" and Email = null becomes {"userName":"a"}.
            string json = JsonSerializer.Serialize(model, _jsonOptions);
            using StringContent content = new(json, _utf8NoBom, "application/json");

            return await ExecutePostAsync(apiURL, content, message);
        }

        /// <summary>
        /// This overload is chosen by passing a third argument of type T; unlike the first form it
        /// accepts a null model, and then it posts with no body at all.
        /// </summary>
        public static async Task<HttpResponseMessage> PostAnonymousAPI<T>(T model, string apiURL, T dummy, string message) where T : class
        {
            if (string.IsNullOrWhiteSpace(apiURL))
            {
                return CreateErrorResponse(HttpStatusCode.BadRequest, "Invalid URL");
            }

            LoggerService.LogToDesktopAuditFile($"POST anonymous nullable: {apiURL}");

            string? json = model == null ? null : JsonSerializer.Serialize(model, _jsonOptions);
            HttpContent? content = model == null ? null : new StringContent(json!, _utf8NoBom, "application/json");

            return await ExecutePostAsync(apiURL, content, message);
        }

        /// <summary>
        /// Checks input the same way as the anonymous form, but the body is the encrypted JSON
        /// wrapped in TrackerEncryptedData, and the auth headers are ensured before sending.
        /// </summary>
        public static async Task<HttpResponseMessage> PostAPI<T>(T model, string apiURL, string message) where T : class
        {
            if (model == null || string.IsNullOrWhiteSpace(apiURL))
            {
                return CreateErrorResponse(HttpStatusCode.BadRequest, "Invalid model or URL");
            }

            LoggerService.LogToDesktopAuditFile($"POST authenticated: {apiURL}");

            string json = JsonSerializer.Serialize(model, _jsonOptions);
            // The whole camelCase JSON string is encrypted, so the server must decrypt
            // EncryptedData before it can read any field.
            string encrypted = EncryptionDecryptionHelper.Encrypt(json);

            // Wrapping the ciphertext keeps the request body a JSON object, which matches the
            // application/json content type.
            TrackerEncryptedData encryptedModel = new() { EncryptedData = encrypted };
            string finalJson = JsonSerializer.Serialize(encryptedModel, _jsonOptions);

            using StringContent content = new(finalJson, _utf8NoBom, "application/json");

            // This must run before ExecutePostAsync, because the headers are taken from the shared
            // client's defaults at send time.
            AddHeadersOnce();
            return await ExecutePostAsync(apiURL, content, message);
        }

        /// <summary>
        /// Sends an authenticated POST whose body is an empty string labelled application/json.
        /// </summary>
        public static async Task<HttpResponseMessage> PostAPI<T>(T model, string apiURL, T dummy, string message) where T : class
        {
            if (string.IsNullOrWhiteSpace(apiURL))
            {
                return CreateErrorResponse(HttpStatusCode.BadRequest, "Invalid URL");
            }

            LoggerService.LogToDesktopAuditFile($"POST authenticated empty: {apiURL}");

            AddHeadersOnce();

            using StringContent content = new(string.Empty, _utf8NoBom, "application/json");
            return await ExecutePostAsync(apiURL, content, message);
        }

        /// <summary>
        /// Sends an authenticated GET with its own 30-second token; on success the caller receives
        /// the live response and must dispose of it.
        /// </summary>
        public static async Task<HttpResponseMessage> GetAPI(string apiURL, string message)
        {
            if (string.IsNullOrWhiteSpace(apiURL))
            {
                return CreateErrorResponse(HttpStatusCode.BadRequest, "Invalid URL");
            }

            LoggerService.LogToDesktopAuditFile($"GET: {apiURL}");

            AddHeadersOnce();

            try
            {
                using CancellationTokenSource cts = new(TimeSpan.FromSeconds(30));

                HttpResponseMessage response = await HttpClient.GetAsync(apiURL, cts.Token).ConfigureAwait(false);

                if (response.IsSuccessStatusCode)
                {
                    return response;
                }

                // Any non-2xx status, such as a 404, is replaced by a 500 whose ReasonPhrase keeps
                // the caller's message plus the original status and reason.
                return HandleNonSuccessResponse(response, message);
            }
            catch (Exception ex)
            {
                LoggerService.LogToDesktopAuditFile($"GET exception {apiURL}: {ex.Message}");
                ExceptionLoggerService.LogToDesktopAuditFile($"GET API exception for {apiURL}");
                // Every exception, including connection failures and malformed URLs, is reported
                // as 408 with the exception's message in the reason.
                return CreateErrorResponse(HttpStatusCode.RequestTimeout, $"Timeout: {ex.Message}");
            }
        }

        // ===================================================================================
        // PRIVATE HELPERS
        // ===================================================================================

        private static HttpResponseMessage CreateErrorResponse(HttpStatusCode statusCode, string reason)
        {
            // Builds a response without any network call; the reason text serves as both the
            // ReasonPhrase and the body.
            return new HttpResponseMessage(statusCode)
            {
                ReasonPhrase = reason,
                Content = new StringContent(reason, _utf8NoBom, "application/json")
            };
        }

        /// <summary>
        /// This is the shared sender for all POST forms; content may be null, in which case the
        /// request carries no body.
        /// </summary>
        private static async Task<HttpResponseMessage> ExecutePostAsync(
            string apiURL,
            HttpContent? content,
            string message)
        {
            try
            {
                using CancellationTokenSource cts = new(TimeSpan.FromSeconds(45));

                // ConfigureAwait(false) lets the code after the await resume on a pool thread, so
                // nothing after it relies on the caller's synchronization context.
                HttpResponseMessage response = await HttpClient
                    .PostAsync(apiURL, content, cts.Token)
                    .ConfigureAwait(false);

                return response.IsSuccessStatusCode
                    ? response
                    : HandleNonSuccessResponse(response, message);
            }
            catch (Exception ex)
            {
                LoggerService.LogToDesktopAuditFile($"POST exception {apiURL}: {ex.Message}");
                return CreateErrorResponse(HttpStatusCode.RequestTimeout, $"Timeout: {ex.Message}");
            }
        }

        /// <summary>
        /// Logs the caller's message with the server's status, then returns a new 500 with the
        /// combined text as ReasonPhrase; the original response's body is not copied over.
        /// </summary>
        private static HttpResponseMessage HandleNonSuccessResponse(HttpResponseMessage response, string message)
        {
            string errorMessage = $"{message} Status: {response.StatusCode} Reason: {response.ReasonPhrase}";

            LoggerService.LogToDesktopAuditFile(errorMessage);
            return new HttpResponseMessage(HttpStatusCode.InternalServerError)
            {
                ReasonPhrase = errorMessage
            };
        }

        /// <summary>
        /// Runs on every authenticated call and adds each header only when its source value is
        /// non-empty and the header is not yet present, because DefaultRequestHeaders.Add appends a
        /// second value rather than replacing the one already there. Callers run it one at a time,
        /// because the shared header collection is not thread-safe.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private static void AddHeadersOnce()
        {
            if (!string.IsNullOrEmpty(DesktopAuthToken) && !HttpClient.DefaultRequestHeaders.Contains("VF-API-KEY"))
            {
                HttpClient.DefaultRequestHeaders.Add("VF-API-KEY", DesktopAuthToken);
                LoggerService.LogToDesktopAuditFile("VF-API-KEY header added");
            }

            if (!string.IsNullOrEmpty(CompanyToken) && !HttpClient.DefaultRequestHeaders.Contains("VF-COMPANY-TOKEN"))
            {
                HttpClient.DefaultRequestHeaders.Add("VF-COMPANY-TOKEN", CompanyToken);
                LoggerService.LogToDesktopAuditFile("VF-COMPANY-TOKEN header added");
            }

            string? cachedHeader = _cryptoHeaderCache.Value;
            if (string.IsNullOrWhiteSpace(cachedHeader) &&
                !string.IsNullOrWhiteSpace(CommonConsts.X_Log_Crypto_Vector) &&
                !string.IsNullOrWhiteSpace(CommonConsts.X_Log_Crypto_Enc_Key) &&
                !HttpClient.DefaultRequestHeaders.Contains("X-VF-ENC-CRYPTO"))
            {
                // The cache is read again inside the lock before EncodeVectorKey runs, so the
                // value is computed only when it is still missing.
                lock (_headerLock)
                {
                    cachedHeader = _cryptoHeaderCache.Value;
                    if (string.IsNullOrWhiteSpace(cachedHeader))
                    {
                        cachedHeader = EncryptionDecryptionHelper.EncodeVectorKey(CommonConsts.X_Log_Crypto_Vector, CommonConsts.X_Log_Crypto_Enc_Key);
                        _cryptoHeaderCache.Value = cachedHeader;
                    }
                }

                // The header is added outside the lock, and only when it was absent at the earlier
                // Contains check.
                HttpClient.DefaultRequestHeaders.Add("X-VF-ENC-CRYPTO", cachedHeader);
                LoggerService.LogToDesktopAuditFile("X-VF-ENC-CRYPTO header added");
            }
        }

        /// <summary>
        /// These options are used for every request body built here; they do not affect how callers
        /// read responses.
        /// </summary>
        private static readonly JsonSerializerOptions _jsonOptions = new()
        {
            DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            WriteIndented = false,
        };

        /// <summary>
        /// UTF-8 encoding with BOM output switched off; StringContent also uses it to set
        /// charset=utf-8 on the Content-Type.
        /// </summary>
        private static readonly Encoding _utf8NoBom = new UTF8Encoding(false);
    }
}
