/*
 * Runs a browser login against the platform through a local callback server. AuthenticateAsync
 * starts an HttpListener on the redirect URL, opens the login page with a fresh random code, and
 * waits for one callback request. It hands that request to ExtractTokens, which decrypts cookie
 * tokens from the query string with a key built from that code. The cookies are stored on the
 * client and the browser is redirected to a success page. The listener, the per-attempt code and
 * the log are static fields shared by every call. Timeouts and padding errors are retried up to
 * maxRetry times, and Logs exposes the text written during the latest call.
 */
using AlnoVel.Core.Extensions;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Security;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace AlnoVel.Core.Infrastructure
{
    /// <summary>
    /// Class for handling authentication with AlnoVel platform
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Base API methods use Pascal casing")]
    internal static class Authentication
    {
        /// <summary>
        /// Replaced by each StartListener call and closed in the finally block of every
        /// AuthenticateAsync attempt.
        /// </summary>
        private static HttpListener _listener;
        private static StringBuilder _log = new StringBuilder();
        /// <summary>
        /// Regenerated for each attempt before the browser opens. ExtractTokens prefixes it to the
        /// callback's authorization code to form the decryption key, so the key depends on the
        /// attempt that is waiting.
        /// </summary>
        private static string _pluginCode = string.Empty;

        public static string Logs
        {
            get
            {
                // Returns a copy of the accumulated text, which keeps growing until
                // AuthenticateAsync clears it.
                return _log.ToString();
            }
        }

        #region private methods

        /// <summary>
        /// Starts a http server
        /// </summary>
        private static bool StartListener(string listenerUrl)
        {
            // The URL is parsed before the try block, so a malformed URL throws UriFormatException
            // to the caller instead of being logged.
            var port = new Uri(listenerUrl).Port.ToString();
            try
            {
                _listener = new HttpListener();
                // HttpListener requires the prefix to end with a slash. A prefix without one
                // throws ArgumentException with a different message, which the general handler
                // below logs.
                _listener.Prefixes.Add(listenerUrl);
                _log.AppendLine($"Listener Initialized.");

                _listener.Start();
                _log.AppendLine($"Listener started. Listening on: {listenerUrl}...");
                return true;
            }
            catch (ArgumentException exception) when (exception.Message.Contains("Only Uri prefixes starting with 'http://' or 'https://' are supported"))
            {
                _log.AppendLine($"Error: Invalid URI provided. {exception.Message}");
            }
            catch (HttpListenerException httpListenerExeption) when (httpListenerExeption.ErrorCode == 5)
            {
                // Error code 5 is mapped to a permissions message, and codes 32 and 183 below are
                // mapped to a port-in-use message.
                _log.AppendLine($"Error: Insufficient permissions to bind to {listenerUrl}. Run application as administrator and try again.");
            }
            catch (HttpListenerException httpListenerExeption) when (httpListenerExeption.ErrorCode == 32 || httpListenerExeption.ErrorCode == 183)
            {
                _log.AppendLine($"Error : Port {port} already in use. Close application / service using port {port} and try again.");
            }
            catch (Exception exception)
            {
                _log.AppendLine($"Error: An Unexpected error has occured.\n\n{exception.ToString()}");
            }

            // A failure to start is logged rather than thrown; the caller then returns false
            // without opening the browser.
            return false;
        }

        /// <summary>
        /// Decrypts cookies returned by AlnoVel platform during authentication
        /// </summary>
        private static Cookie[] ExtractTokens(HttpListenerContext context)
        {
            var vector = context.Request.QueryString["vector"];
            var encrypted = context.Request.QueryString["cookies"];
            var authorizationCode = context.Request.QueryString["code"];

            // All three query values are needed to decrypt; if any is missing, null is returned
            // and the login fails.
            if (string.IsNullOrEmpty(vector) || string.IsNullOrEmpty(encrypted) || string.IsNullOrEmpty(authorizationCode))
            {
                _log.AppendLine("Error: Tokens not found!");
                return null;
            }

            _log.AppendLine("Decrypting...");

            // The key is the 32-character plugin code followed by the code from the callback, so
            // it changes on every attempt.
            var key = _pluginCode + authorizationCode;
            // A CryptographicException reporting invalid padding thrown from here is caught by
            // AuthenticateAsync and retried.
            var cookies = Security.DecryptSHA256(encrypted, vector, key);
            _log.AppendLine("Success!");

            _log.AppendLine("Deserializing...");
            var cookieList = new List<Cookie>();
            // The decrypted text must be a JSON object whose property values are objects with name
            // and value strings; the property keys are ignored. For example,
            // {"t1":{"name":"sid","value":"x"}} gives one cookie named sid with value x.
            foreach (var token in JObject.Parse(cookies))
            {
                JObject tokenValue = JObject.FromObject(token.Value);
                Cookie cookie = new Cookie()
                {
                    Name = tokenValue["name"].Value<string>(),
                    Value = JObject.FromObject(token.Value)["value"].Value<string>()
                };
                cookieList.Add(cookie);
            }
            _log.AppendLine("Success!");

            return cookieList.ToArray();
        }

        /// <summary>
        /// Redirects to AlnoVel landing page
        /// </summary>
        private static void Redirect(HttpListenerContext context)
        {
            // Called after every received callback, including one without tokens, so the browser
            // is moved off the callback URL. Close sends the response and ends the request.
            context.Response.Redirect(EndpointMap.RedirectSuccess());
            context.Response.Close();
        }
        #endregion

        #region public methods

        /// <summary>
        /// Authenticates the user and stores the returned cookies on the client
        /// </summary>
        public static async Task<bool> AuthenticateAsync(BaseClient client, string redirectUrl = "http://localhost:29365/", int maxRetry = 3, int timeout = 60000)
        {
            // Clearing here makes Logs describe only this call.
            _log.Clear();
            var retry = 0;
            var status = false;

            // The post-increment makes retry count attempts from 1. With maxRetry 3, the body runs
            // with retry 1, 2 and 3, the catch blocks retry while retry < 3, and the third failure
            // throws. A maxRetry of 0 or less skips the loop and returns false.
            while (retry++ < maxRetry)
            {
                try
                {
                    status = StartListener(redirectUrl);
                    // Start failures are not retried.
                    if (!status)
                        break;
                    var source = new CancellationTokenSource();
                    // The timeout is in milliseconds, so the default 60000 gives the user one
                    // minute to finish signing in.
                    source.CancelAfter(TimeSpan.FromMilliseconds(timeout));

                    // The hyphen-free GUID is 32 hex characters. A new one per attempt means each
                    // retry opens a new login page.
                    _pluginCode = Guid.NewGuid().ToString().Replace("-", "");
                    var loginUrl = EndpointMap.Login(client.Name, _pluginCode, redirectUrl);
                    try
                    {
                        // Shell execution opens the URL in the default browser instead of treating
                        // it as an executable.
                        Process.Start(new ProcessStartInfo(loginUrl) { UseShellExecute = true });
                    }
                    catch (System.ComponentModel.Win32Exception)
                    {
                        // Mono on Linux cannot shell-execute a URL, so the page goes to xdg-open itself.
                        Process.Start(new ProcessStartInfo("xdg-open", "\"" + loginUrl + "\"") { UseShellExecute = false });
                    }

                    // One request is awaited per attempt. A cancellation that surfaces as an
                    // OperationCanceledException whose message contains "A task was canceled." is
                    // handled below as a timeout.
                    var context = await _listener.GetContextAsync().AsCancellable(source.Token);

                    // A callback without tokens leaves the client as it was and fails the login.
                    var cookies = ExtractTokens(context);
                    status = cookies != null;
                    if (status)
                        client.Cookies = cookies;

                    // Redirect runs whether or not tokens were found, and the break then ends the
                    // loop, so a callback without tokens is not retried.
                    _log.AppendLine("Redirecting...");
                    Redirect(context);
                    _log.AppendLine("Completed!");
                    break;
                }
                catch (CryptographicException exception) when (exception.Message.Contains("Padding is invalid and cannot be removed"))
                {
                    // Only exceptions whose message mentions invalid padding are caught here;
                    // other CryptographicExceptions propagate after the finally block runs.
                    if (retry < maxRetry)
                    {
                        _log.AppendLine($"Padding Error. Retry {retry}...");
                        continue;
                    }
                    else
                    {
                        _log.AppendLine($"Padding Error. Exiting...");
                        status = false;
                        // The log line is written before throwing, and the finally block still
                        // runs, so Logs keeps the full trace.
                        throw new AuthenticationException("A103: Sorry, there was a problem reading tokens. Please try again.");
                    }
                }
                catch(OperationCanceledException exception) when (exception.Message.Contains("A task was canceled."))
                {
                    // This follows the same rule as the padding case and uses the same counter, so
                    // padding errors and timeouts share one maxRetry budget.
                    if (retry < maxRetry)
                    {
                        _log.AppendLine($"Operation timed out. Retry {retry}...");
                        continue;
                    }
                    else
                    {
                        _log.AppendLine($"Operation timed out. Exiting...");
                        status = false;
                        throw new TaskCanceledException("T101: Operation timed out.");
                    }
                }
                finally
                {
                    // The listener is released on every path, including retries and rethrows, so
                    // the next attempt can bind the same prefix.
                    // A listener that failed to start is not stopped, since Stop would throw.
                    if (_listener.IsListening)
                        _listener.Stop();
                    // Close disposes the listener, and StartListener creates a new one on the next
                    // attempt.
                    _listener.Close();
                    _log.AppendLine("Listener Stopped!");
                }
            }
            // status is true only when the listener started and the callback carried tokens.
            return status;
        }
        #endregion
    }
}
