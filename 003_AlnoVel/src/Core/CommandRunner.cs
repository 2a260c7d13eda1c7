using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace AlnoVel.Core
{
    
    /// <summary>
    /// Process-wide singleton that sends GET, POST, PUT, PATCH and DELETE requests through one
    /// shared HttpClient. Each request carries the same set of optional headers. A failed status
    /// becomes an HttpRequestException that includes the response body. Successful responses are
    /// checked for headers that raise events on Commands.
    /// </summary>
    public class CommandRunner
    {
         
        /// <summary>
        /// Created lazily by the Instance getter and never replaced afterwards, so every caller
        /// shares the same object.
        /// </summary>
        private static CommandRunner _instance = null;

        /// <summary>
        /// Static, but assigned only inside the private constructor. Since the constructor runs
        /// once, all requests reuse a single client and its connection pool.
        /// </summary>
        private static HttpClient _httpClient = null;

        /// <summary>
        /// Guards the first creation of _instance so two threads racing on Instance cannot both run
        /// the constructor.
        /// </summary>
        private static readonly object _lock = new object();

        private CommandRunner()
        {
            InstanceId = Guid.NewGuid();

            // UseCookies is false, so the handler keeps no cookie container. Cookies reach the
            // server only through the Cookie header that the request methods build from their
            // cookies argument.
            _httpClient = new HttpClient(new HttpClientHandler
            {
                UseCookies = false,
            });
        }

        public static CommandRunner Instance  
        {
            get
            {
                // First null check skips the lock on every call after the instance exists. The
                // check inside the lock stops a second thread that waited on the lock from
                // constructing again.
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                            _instance = new CommandRunner();
                    }

                }
                return _instance;
            }
        }
         
        /// <summary>
        /// A new Guid set once in the constructor. Because only one instance is ever built, it
        /// stays the same for the life of the process.
        /// </summary>
        public Guid InstanceId { get; private set; }
          
        /// <summary>
        /// Joins cookies into one header value as name=value pairs, each followed by "; ". For
        /// cookies a=1 and b=2 the result is "a=1; b=2; ", with the trailing separator kept. A null
        /// or empty array gives an empty string.
        /// </summary>
        private static string GetCookieString(Cookie[] cookies)
        {
            if (cookies == null || cookies.Length == 0)
                return string.Empty;

            StringBuilder sb = new StringBuilder();
            foreach (var cookie in cookies)
            {
                sb.Append(cookie.Name + "=" + cookie.Value + "; ");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Sends a GET and returns the response body as text. The timeout is in milliseconds (10000
        /// = 10 s). When it expires, the cancellation token makes SendAsync throw an
        /// OperationCanceledException instead of returning.
        /// </summary>
        public async Task<string> GetAsync(string url, string applicationName, Cookie[] cookies = null, Dictionary<string, string> customHeaders = null, string version = "", string authToken = "", int timeout = 10000)
        {
            string responseBody = string.Empty;

            CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(timeout));

            HttpRequestMessage httpRequest = new HttpRequestMessage(HttpMethod.Get, url);

            // Always sent, even when applicationName is empty. The other optional headers are
            // added only when their arguments are non-empty.
            httpRequest.Headers.Add("x-infrared-application", applicationName);
            
            if(!string.IsNullOrEmpty(authToken))
                httpRequest.Headers.Add("Authorization", authToken);

            if(!string.IsNullOrEmpty(version))
                httpRequest.Headers.Add("x-plugin-version", version);

            // Entries go through Headers.Add on the request headers, which throws if a key is
            // already present or names a content header such as Content-Type.
            if (customHeaders != null)
            {
                foreach (var key in customHeaders.Keys)
                {
                    httpRequest.Headers.Add(key, customHeaders[key]);
                }
            }

            if (cookies !=null && cookies.Length > 0)
            {
                httpRequest.Headers.Add("Cookie", GetCookieString(cookies));
            }

            // The token from cts is passed only to SendAsync, so the timeout covers sending and
            // receiving the response, not the later ReadAsStringAsync call.
            var response = await _httpClient.SendAsync(httpRequest, cts.Token);

            // The body is read before the status check so that a failed request can still report
            // what the server sent back.
            responseBody = await response.Content.ReadAsStringAsync();

            try
            {
                response.EnsureSuccessStatusCode();
            }
            catch(HttpRequestException hre)
            {
                // Rethrows with a brace-wrapped text that contains both the original message and
                // the body. Callers catching HttpRequestException get the server's error payload
                // in Message.
                throw new HttpRequestException("{message:" + hre.Message + ", responseBody: "+responseBody+"}");
            }

        
            // TokensRefreshed is raised with the response as sender, so handlers can read the
            // updated credentials from its headers. It fires only on success, because a failed
            // status has already thrown above.
            if(response.Headers.Contains("x-infrared-auth-updated"))
            {
                var X_INFRARED_AUTH_UPDATED_HEADERS = response.Headers.GetValues("x-infrared-auth-updated");
                if(X_INFRARED_AUTH_UPDATED_HEADERS!=null)
                    Commands.TokensRefreshed?.Invoke(response, EventArgs.Empty);
            }
        
            // Any Warning header on a successful response raises PluginUpdateAvailable with this
            // runner as sender. The header's content is not inspected.
            if (response.Headers.Contains("Warning") || response.Headers.Contains("warning"))
                Commands.PluginUpdateAvailable?.Invoke(this, EventArgs.Empty);

            return responseBody;
        }

        /// <summary>
        /// Collects name/value cookies from every value of headerKey in the response headers. It
        /// returns false, with cookies left null, when the header is absent, and true otherwise,
        /// even if no cookie was added.
        /// </summary>
        public static bool TryGetCookies(HttpResponseMessage response, string headerKey, out List<Cookie> cookies)
        {
            cookies = null;

            if (response.Headers.Contains(headerKey))
            {
                var COOKIES_HEADERS = response.Headers.GetValues(headerKey);
                if (COOKIES_HEADERS != null)
                {
                    cookies = new List<Cookie>();
                    foreach (var header in COOKIES_HEADERS)
                    {
                        // Set-Cookie: session_id=<value>; Expires=<date>; Path=/
                        // split, only care for first element which is the cookie

                        var cookieKeyPair = header.Split(';')[0].Split(new[] { '=' }, 2);
                        // Attributes after the first ';' are dropped, and the split on '=' stops
                        // at two parts, so a value may itself contain '='. For example, "sid=ab=c;
                        // Path=/" gives name "sid" and value "ab=c". A header part with no '=' has
                        // no second element, so indexing [1] throws IndexOutOfRangeException.
                        Cookie cookie = new Cookie(cookieKeyPair[0], cookieKeyPair[1]);
                        cookies.Add(cookie);
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same flow as GetAsync, but the request carries a body. The body string is UTF-8 encoded
        /// with the given content type, which defaults to application/json.
        /// </summary>
        public async Task<string> PostAsync(string url, string applicationName, string body, Cookie[] cookies = null, Dictionary<string, string> customHeaders = null, string version = "", string authToken = "", string contentType = "application/json", int timeout = 10000)
        {
            string responseBody = string.Empty;

            CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(timeout));

            HttpRequestMessage httpRequest = new HttpRequestMessage(HttpMethod.Post, url);

            // The content type is set on the StringContent, not in customHeaders, because the
            // request header collection rejects content headers.
            httpRequest.Content = new StringContent(body, Encoding.UTF8, contentType);

            httpRequest.Headers.Add("x-infrared-application", applicationName);

            if (!string.IsNullOrEmpty(authToken))
                httpRequest.Headers.Add("Authorization", authToken);

            if (!string.IsNullOrEmpty(version))
                httpRequest.Headers.Add("x-plugin-version", version);

            if (customHeaders != null)
            {
                foreach (var key in customHeaders.Keys)
                {
                    httpRequest.Headers.Add(key, customHeaders[key]);
                }
            }

            if (cookies != null && cookies.Length > 0)
            {
                httpRequest.Headers.Add("Cookie", GetCookieString(cookies));
            }
 

            // The cancellation token from cts bounds this call to the timeout passed in, 10 s by
            // default.
            var response = await _httpClient.SendAsync(httpRequest, cts.Token);

            responseBody = await response.Content.ReadAsStringAsync();

            try
            {
                response.EnsureSuccessStatusCode();
            }
            catch(HttpRequestException hre)
            {
                // Non-2xx responses end here with the server body embedded in the exception
                // message. Neither event below is raised for them.
                throw new HttpRequestException("{message:" + hre.Message + ", responseBody: " + responseBody + "}");
            }
            

            // Token refresh detection matches GetAsync: the response is passed as sender so
            // handlers can read the new values.
            if (response.Headers.Contains("x-infrared-auth-updated"))
            {
                var X_INFRARED_AUTH_UPDATED_HEADERS = response.Headers.GetValues("x-infrared-auth-updated");
                if (X_INFRARED_AUTH_UPDATED_HEADERS != null)
                    Commands.TokensRefreshed?.Invoke(response, EventArgs.Empty);
            }

            if (response.Headers.Contains("Warning") || response.Headers.Contains("warning"))
                Commands.PluginUpdateAvailable?.Invoke(this, EventArgs.Empty);

            return responseBody;
        }

        /// <summary>
        /// PUT variant with the same header rules, timeout and error wrapping as PostAsync. The
        /// method object is built from the literal name "PUT".
        /// </summary>
        public async Task<string> PutAsync(string url, string applicationName, string body, Cookie[] cookies = null, Dictionary<string, string> customHeaders = null, string version = "", string authToken = "", string contentType= "application/json", int timeout = 10000)
        { 
            string responseBody = string.Empty;

            CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(timeout));

            HttpRequestMessage httpRequest = new HttpRequestMessage(new HttpMethod("PUT"), url);

            // A null body makes the StringContent constructor throw ArgumentNullException before
            // any request is sent.
            httpRequest.Content = new StringContent(body, Encoding.UTF8, contentType);

            httpRequest.Headers.Add("x-infrared-application", applicationName);


            if (!string.IsNullOrEmpty(authToken))
                httpRequest.Headers.Add("Authorization", authToken);

            if (!string.IsNullOrEmpty(version))
                httpRequest.Headers.Add("x-plugin-version", version);

            if (customHeaders != null)
            {
                foreach (var key in customHeaders.Keys)
                {
                    httpRequest.Headers.Add(key, customHeaders[key]);
                }
            }

            if (cookies != null && cookies.Length > 0)
            {
                httpRequest.Headers.Add("Cookie", GetCookieString(cookies));
            }

            // The runner adds no retry, so a timeout or network failure surfaces directly to the
            // caller as an exception from this await.
            var response = await _httpClient.SendAsync(httpRequest, cts.Token);
            
            responseBody = await response.Content.ReadAsStringAsync();

            try
            {
                response.EnsureSuccessStatusCode();
            }
            catch (HttpRequestException hre)
            {
                throw new HttpRequestException("{message:" + hre.Message + ", responseBody: " + responseBody + "}");
            }

            // This check and the Warning check run only after the status check has passed.
            if (response.Headers.Contains("x-infrared-auth-updated"))
            {
                var X_INFRARED_AUTH_UPDATED_HEADERS = response.Headers.GetValues("x-infrared-auth-updated");
                if (X_INFRARED_AUTH_UPDATED_HEADERS != null)
                    Commands.TokensRefreshed?.Invoke(response, EventArgs.Empty);
            }

            if (response.Headers.Contains("Warning") || response.Headers.Contains("warning"))
                Commands.PluginUpdateAvailable?.Invoke(this, EventArgs.Empty);

            responseBody = await response.Content.ReadAsStringAsync();

            return responseBody;
        }

        /// <summary>
        /// PATCH variant that mirrors PutAsync step for step. The method object is built from the
        /// literal name "PATCH".
        /// </summary>
        public async Task<string> PatchAsync(string url, string applicationName, string body, Cookie[] cookies = null, Dictionary<string, string> customHeaders = null, string version = "", string authToken = "", string contentType = "application/json", int timeout = 10000)
        {
            string responseBody = string.Empty;

            CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(timeout));

            HttpRequestMessage httpRequest = new HttpRequestMessage(new HttpMethod("PATCH"), url);

            httpRequest.Content = new StringContent(body, Encoding.UTF8, contentType);

            httpRequest.Headers.Add("x-infrared-application", applicationName);


            if (!string.IsNullOrEmpty(authToken))
                httpRequest.Headers.Add("Authorization", authToken);

            if (!string.IsNullOrEmpty(version))
                httpRequest.Headers.Add("x-plugin-version", version);

            // Custom headers are added after the standard ones, so repeating a name already set,
            // such as Authorization, makes Headers.Add throw.
            if (customHeaders != null)
            {
                foreach (var key in customHeaders.Keys)
                {
                    httpRequest.Headers.Add(key, customHeaders[key]);
                }
            }
                
            if (cookies != null && cookies.Length > 0)
            {
                httpRequest.Headers.Add("Cookie", GetCookieString(cookies));
            }

            var response = await _httpClient.SendAsync(httpRequest, cts.Token);
     
          
            responseBody = await response.Content.ReadAsStringAsync();

            try
            {
                // EnsureSuccessStatusCode throws for any status outside 200–299. The catch block
                // turns that into the message-plus-body form used by all request methods.
                response.EnsureSuccessStatusCode();
            }
            catch (HttpRequestException hre)
            {
                throw new HttpRequestException("{message:" + hre.Message + ", responseBody: " + responseBody + "}");
            }

            if (response.Headers.Contains("x-infrared-auth-updated"))
            {
                var X_INFRARED_AUTH_UPDATED_HEADERS = response.Headers.GetValues("x-infrared-auth-updated");
                if (X_INFRARED_AUTH_UPDATED_HEADERS != null)
                    Commands.TokensRefreshed?.Invoke(response, EventArgs.Empty);
            }

            if (response.Headers.Contains("Warning") || response.Headers.Contains("warning"))
                Commands.PluginUpdateAvailable?.Invoke(this, EventArgs.Empty);

            responseBody = await response.Content.ReadAsStringAsync();

            return responseBody;
        }

        /// <summary>
        /// DELETE variant with no request body. Headers, cookies, timeout, error wrapping and
        /// events follow the same rules as GetAsync.
        /// </summary>
        public async Task<string> DeleteAsync(string url, string applicationName, Cookie[] cookies = null, Dictionary<string, string> customHeaders = null, string version = "", string authToken = "", int timeout = 10000)
        { 
            string responseBody = string.Empty;

            CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(timeout));

            HttpRequestMessage httpRequest = new HttpRequestMessage(HttpMethod.Delete, url);

            httpRequest.Headers.Add("x-infrared-application", applicationName);
            
            if (!string.IsNullOrEmpty(authToken))
                httpRequest.Headers.Add("Authorization", authToken);

            if (!string.IsNullOrEmpty(version))
                httpRequest.Headers.Add("x-plugin-version", version);

            if (customHeaders != null)
            {
                foreach (var key in customHeaders.Keys)
                {
                    httpRequest.Headers.Add(key, customHeaders[key]);
                }
            }

            if (cookies != null && cookies.Length > 0)
            {
                // The Cookie header is added only for a non-empty array, so an empty string is
                // never sent as a cookie value.
                httpRequest.Headers.Add("Cookie", GetCookieString(cookies));
            }

            var response = await _httpClient.SendAsync(httpRequest, cts.Token);

            responseBody = await response.Content.ReadAsStringAsync();

            try
            {
                response.EnsureSuccessStatusCode();
            }
            catch (HttpRequestException hre)
            {
                // The message embeds the full response body unchanged, so its length depends
                // entirely on what the server returned.
                throw new HttpRequestException("{message:" + hre.Message + ", responseBody: " + responseBody + "}");
            }

            if (response.Headers.Contains("x-infrared-auth-updated"))
            {
                var X_INFRARED_AUTH_UPDATED_HEADERS = response.Headers.GetValues("x-infrared-auth-updated");
                if (X_INFRARED_AUTH_UPDATED_HEADERS != null)
                    Commands.TokensRefreshed?.Invoke(response, EventArgs.Empty);
            }

            // The two names differ only in case. Either one being present raises the update
            // notification once.
            if (response.Headers.Contains("Warning") || response.Headers.Contains("warning"))
                Commands.PluginUpdateAvailable?.Invoke(this, EventArgs.Empty);

            responseBody = await response.Content.ReadAsStringAsync();

            return responseBody;
        }
    }
}
