/*
 * Runs a browser-based sign-in. A local HttpListener is bound to the redirect URL, and the default
 * browser is opened on the server's login page with a fresh random code. The first request that
 * reaches the listener is read for encrypted cookies. These are decrypted with a key built from
 * that code plus a code sent back, handed to the client, and the browser is redirected to a
 * success or account page. The listener, the code and a text log are static fields that every call
 * shares. StartListener must therefore run before the code is generated and the wait begins.
 * Results surface through Logs, a bool return or coded exceptions.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AlnoVel.Core.Utility;
using Newtonsoft.Json.Linq;

namespace AlnoVel.Core
{
    public static class Authenticator
    {
        /// <summary>
        /// Collects progress and error lines, exposed as one string by Logs. StartListener clears
        /// it at every start, so after retries only the latest attempt's lines remain.
        /// </summary>
        private static StringBuilder _log = new StringBuilder();
        /// <summary>
        /// A single static slot: each StartListener call replaces it, and the callers' finally
        /// blocks close it after every attempt.
        /// </summary>
        private static HttpListener _listener;
        /// <summary>
        /// Holds 32 lowercase hex characters from a GUID without dashes, set before each browser
        /// launch. ExtractTokens puts it in front of the request's code to form the decryption
        /// salt.
        /// </summary>
        private static string _pluginCode = string.Empty;

        public static string Logs
        {
            get { return _log.ToString(); }
        }



        /// <summary>
        /// Creates and starts a new listener on the given prefix. Returns true on success, or false
        /// on any caught exception with the reason in the log. Recognised failures get specific
        /// advice; anything else logs the full exception text.
        /// </summary>
        private static Boolean StartListener(string listenerUrl)
        {
            _log.Clear();       // clear logs from previous run

            // The port is used only in the error message. A string that is not an absolute URI
            // throws here, before the try, so it reaches the caller instead of producing false.
            int port = new Uri(listenerUrl).Port;
            string portString = port.ToString();
            try
            {
                _listener = new HttpListener();
                // HttpListener accepts only prefixes that end in '/', as the default does. A
                // prefix without one is rejected here and logged by the general catch.
                _listener.Prefixes.Add(listenerUrl);
                _log.AppendLine("Listener initialized.");

                _listener.Start();
                _log.AppendLine("Listener started. Listening on: " + listenerUrl + "...");

                return true;
            }
            catch (ArgumentException e) when (e.Message.Contains("Only Uri prefixes starting with 'http://' or 'https://' are supported"))
            {
                _log.AppendLine("Error: Invalid URI provided. " + e.Message);
            }
            catch (HttpListenerException e) when (e.ErrorCode == 5)
            {
                // Binding a prefix can need elevated rights, and error code 5 is mapped to that
                // advice.
                _log.AppendLine("Error: Insufficient permissions to bind to " + listenerUrl + ". Run application as administrator and try again.");
            }
            catch (HttpListenerException e) when (e.ErrorCode == 32 || e.ErrorCode == 183)
            {
                // Codes 32 and 183 are both reported as the port being held by another process.
                _log.AppendLine("Error : Port " + portString + " already in use. Close application / service using port " + portString + " and try again.");
            }
            catch (Exception e)
            {
                _log.AppendLine("Error: An Unexpected error has occured.\n\n" + e.ToString());
            }
            // Reached only from a catch. The field may hold a listener that was created but never
            // started, which the callers still close.
            return false;
        }

        /// <summary>
        /// Reads three query parameters from the callback request, decrypts the cookies value and
        /// turns the JSON into cookies. Returns null when any parameter is missing or empty.
        /// Decryption and JSON errors are not caught here; they reach the caller, which retries on
        /// a padding error.
        /// </summary>
        private static Cookie[] ExtractTokens(HttpListenerContext context)
        {
            string vector = context.Request.QueryString["vector"];
            string ciphertext = context.Request.QueryString["cookies"];
            string salt = context.Request.QueryString["code"];

            if (string.IsNullOrEmpty(vector) || string.IsNullOrEmpty(ciphertext) || string.IsNullOrEmpty(salt))
            {
                _log.AppendLine("Error: Tokens not found!");
                return null;
            }

            _log.AppendLine("Decrypting...");
            // The key depends on the code this process sent to the login page, so a callback
            // produced for an earlier attempt's code decrypts with the wrong key.
            string combinedSalt = _pluginCode + salt;
            string decryptedContent = Security.DecryptSHA256(ciphertext, vector, combinedSalt);
            _log.AppendLine("Success!");

            _log.AppendLine("Deserializing...");
            var cookies = new System.Collections.Generic.List<Cookie>();

            // The plaintext must be a JSON object whose property values are objects with name and
            // value; the property keys themselves are ignored. For example
            // {"a":{"name":"n","value":"v"}} yields one cookie n=v.
            var jObject = JObject.Parse(decryptedContent);
            foreach (var item in jObject)
            {
                JObject jsonObject = JObject.FromObject(item.Value);
                Cookie cookie = new Cookie();
                cookie.Name = jsonObject["name"].Value<String>();
                cookie.Value = JObject.FromObject(item.Value)["value"].Value<String>();
                cookies.Add(cookie);
            }
            _log.AppendLine("Success!");
            return cookies.ToArray();
        }


        /// <summary>
        /// Picks where the browser goes after sign-in: the success page, or the account page when
        /// fetching the user fails with an A102 error. The finally sends and closes the response on
        /// every path, so the browser is redirected even when another exception propagates to the
        /// caller.
        /// </summary>
        private static async Task Redirect(HttpListenerContext context, IClientApp client)
        {
            string redirectUrl = Commands.BaseURI + "/success";
            try
            {
                // The result is not used; the call serves as a check of the tokens just stored.
                var user = await client.GetUserAsync();
            }
            catch (AuthenticationException ex) when (ex.Message.Contains("A102"))
            {
                redirectUrl = Commands.BaseURI + "/account";
            }
            finally
            {
                context.Response.Redirect(redirectUrl);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Public utility method to authenticate a plugin.
        /// </summary>
        public static async Task<bool> AuthenticateAsync2(ClientApp client, string redirectUrl = "http://localhost:29365/", int maxRetry = 3, int timeout = 10000)
        {
            _log.Clear();

            int retry = 0;
            bool status = false;

            // retry is incremented in the test, so maxRetry 3 runs the body with retry 1, 2 and 3.
            // A value of zero or less skips the loop and returns false.
            while (retry++ < maxRetry)
            {
                try
                {
                    // A bind failure is not retried: the loop ends with status false and the
                    // reason in Logs.
                    status = StartListener(redirectUrl);
                    if (!status)
                    {
                        break;
                    }

                    // The timeout is per attempt. Each retry gets a new token and waits up to
                    // timeout milliseconds again (10000 by default).
                    CancellationTokenSource cts = new CancellationTokenSource();
                    cts.CancelAfter(TimeSpan.FromMilliseconds(timeout));

                    // generate a unique plugin code
                    _pluginCode = Guid.NewGuid().ToString().Replace("-", "");

                    // The login URL carries the application id, the new code and the redirect URL
                    // unescaped. UseShellExecute hands it to the OS to open, so each retry opens a
                    // new browser page with a new code.
                    ProcessStartInfo psi = new ProcessStartInfo()
                    {
                        FileName = Commands.BaseURI + "/login?plugin=" + client.ApplicationId + "&infraredCode=" + _pluginCode + "&redirectUrl=" + redirectUrl,
                        UseShellExecute = true
                    };
                    Process.Start(psi);

                    // Takes the first request to any path under the prefix. If the token fires
                    // first, the timeout catch below handles the cancellation.
                    HttpListenerContext context = await _listener.GetContextAsync().AsCancellable(cts.Token);

                    // extract tokens from the request
                    var cookies = ExtractTokens(context);
                    // Missing parameters are not retried; the caller simply gets false.
                    if (cookies == null)
                    {
                        status = false;
                        break;
                    }

                    // update cookies in the client
                    client.UpdateCookies(cookies, true);
                    // Reached after UpdateCookies returns. With save set, it has also written the
                    // cookie file and fetched and saved the settings. An exception there leaves
                    // the loop through the finally and propagates.
                    _log.AppendLine("Tokens for " + client.ApplicationId + " updated successfully!");

                    _log.AppendLine("Redirecting...");
                    // Redirect queries the user with the new tokens before answering, so the
                    // browser waits on that call.
                    await Redirect(context, (IClientApp)client);

                    _log.AppendLine("Completed!");
                    // Success ends the loop with status still holding the true from StartListener.
                    break;
                }

                catch (System.Security.Cryptography.CryptographicException e) when (e.Message.Contains("Padding is invalid and cannot be removed"))
                {
                    // The most common reason of this error is that the user has used a different plugin code, so we will retry.
                    if (retry < maxRetry)
                    {
                        // retry already counts this attempt, so with maxRetry 3 the message shows
                        // 1 or 2. continue runs the finally first, freeing the port for the next
                        // StartListener.
                        _log.AppendLine("Padding Error. Retry " + retry + "...");
                        continue;
                    }
                    _log.AppendLine("Padding Error. Exiting...");
                    status = false;
                    // A padding failure on the last attempt becomes an A103 exception rather than
                    // a false return.
                    throw new AuthenticationException("A103: Sorry, there was a problem reading tokens. Please try again.");
                }
                catch (OperationCanceledException e) when (e.Message.Contains("A task was canceled."))
                {
                    // The most common reason of this error is that the user has not noticed our webpage and spent too long on authenticating before our timeout is reached.
                    if (retry < maxRetry)
                    {
                        _log.AppendLine("Operation timed out. Retry " + retry + "...");
                        continue;
                    }
                    _log.AppendLine("Operation timed out. Exiting...");
                    status = false;
                    // T101 is thrown only when the last attempt times out. Cancellations whose
                    // message lacks the filtered text are not caught and propagate unchanged.
                    throw new TaskCanceledException("T101: Operation timed out.");
                }
                finally
                {
                    // The listener is released on every path so the next attempt can bind the same
                    // port again. One that failed to start cannot be stopped, only closed.
                    if (_listener.IsListening)
                    {
                        _listener.Stop();
                    }
                    _listener.Close();
                    _log.AppendLine("Listener Stopped!");
                }
            }

            // False when the listener could not start or the callback lacked parameters; true
            // after a completed sign-in.
            return status;
        }

        /// <summary>
        /// **[!!DEPRECATED!!]** Public utility method for authenticating a plugin.
        /// It is advised that this method should not be used.
        /// Refer to <see cref="AlnoVel.Core.Authenticator.AuthenticateAsync2"/> for authenticating the client.
        /// </summary>
        public static async Task<bool> AuthenticateAsync(IClientApp client, string redirectUrl = "http://localhost:29365/", int timeout = 10000)
        {
            // The escaped string is both registered as the listener prefix and placed in the login
            // URL.
            redirectUrl = Uri.EscapeUriString(redirectUrl);     // encode the redirect url to avoid issues with special characters

            // Makes a single attempt: timeouts and padding errors end the call instead of
            // retrying.
            bool status = StartListener(redirectUrl);

            if (status)
            {
                CancellationTokenSource cts = new CancellationTokenSource();
                cts.CancelAfter(TimeSpan.FromMilliseconds(timeout));

                // generate a unique plugin code
                _pluginCode = Guid.NewGuid().ToString().Replace("-", "");

                ProcessStartInfo psi = new ProcessStartInfo()
                {
                    FileName = Commands.BaseURI + "/login?plugin=" + client.ApplicationId + "&infraredCode=" + _pluginCode + "&redirectUrl=" + redirectUrl,
                    UseShellExecute = true
                };
                Process.Start(psi);

                try
                {
                    // wait until callback recieves a successful response from authentication server
                    var context = await _listener.GetContextAsync().AsCancellable(cts.Token);

                    // extract tokens from the request
                    var cookies = ExtractTokens(context);
                    // Returning here still runs the finally, which stops and closes the listener.
                    if (cookies == null)
                    {
                        return false;
                    }

                    // update cookies in the client
                    client.UpdateCookies(cookies, true);
                    _log.AppendLine("Tokens for " + client.ApplicationId + " updated successfully!");

                    _log.AppendLine("Redirecting...");
                    await Redirect(context, (IClientApp)client);

                    _log.AppendLine("Completed!");
                }
                catch (System.Security.Cryptography.CryptographicException e) when (e.Message.Contains("Padding is invalid and cannot be removed"))
                {
                    // The most common reason of this error is that the user has used a different plugin code.
                    _log.AppendLine("Padding Error. Exiting...");
                    status = false;
                    throw new AuthenticationException("A103: Sorry, there was a problem reading tokens. Please try again.");
                }
                catch (OperationCanceledException e)
                {
                    // Only a cancellation carrying this message becomes T101; any other is
                    // rethrown with its original stack.
                    if (e.Message.Contains("A task was canceled."))
                    {
                        // The most common reason of this error is that the user has not noticed our webpage and spent too long on authenticating before our timeout is reached.
                        _log.AppendLine("Operation timed out. Exiting...");
                        status = false;
                        throw new TaskCanceledException("T101: Operation timed out.");
                    }
                    throw;
                }
                finally
                {
                    // No IsListening check is needed because this block sits inside the branch
                    // where StartListener returned true.
                    _listener.Stop();
                    _listener.Close();
                    _log.AppendLine("Listener Stopped!");
                }
            }
            else
            {
                _log.AppendLine("Authenticator failed.");
            }
            // True after a completed sign-in; false when the listener failed to start or tokens
            // were missing.
            return status;
        }
    }
}
