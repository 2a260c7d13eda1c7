/*
 * Sends JSON requests to the platform for the active client and turns known HTTP failures into
 * coded exceptions. Each verb helper builds a request with the client's cookies and headers, a
 * JSON content type and a 30000 timeout, then passes it as a deferred command to
 * ExecuteVerboseAsync. That method checks that a client exists and is authenticated before running
 * the command, rejects an empty body, and hands the body to a parser. GetAsync supplies its own
 * parser, while the other helpers return the raw text.
 */
using AlnoVel.Models;
using System;
using System.Net.Http;
using System.Security.Authentication;
using System.Threading.Tasks;

namespace AlnoVel.Core.Infrastructure
{
    internal static class CommandHandler
    {
        public static async Task<T> ExecuteVerboseAsync<T>(Func<Task<string>> command, Func<string, T> postCommand)
        {
            // Read once for the checks; a missing client throws C100 before any request is sent.
            var client = BaseClient.ActiveClient;
            if (client == null)
            {
                throw new Exception("C100: Client not initialized. Please initialize the client before calling this method.");
            }

            if (!client.IsAuthenticated())
            {
                throw new AuthenticationException("A101: Tokens not found. Authenticate and try again to continue.");
            }

            try
            {
                // The command only runs after both checks pass, so no request leaves without
                // tokens.
                string responseBody = await command.Invoke();

                // Null and empty both count as failure. This Exception is not an
                // HttpRequestException, so the filters below let it through unchanged.
                if (string.IsNullOrEmpty(responseBody))
                {
                    throw new Exception("S204: Empty response from server. Try again after sometime.");
                }

                // Exceptions thrown by the parser propagate unchanged.
                return postCommand.Invoke(responseBody);
            }
            catch (HttpRequestException exception) when (exception.Message.StartsWith("Request failed with status code 400") && exception.Message.Contains("There are no changes since last snapshot, nothing to save."))
            {
                throw new Exception("N100: There are no changes since last snapshot, nothing to save.");
            }
            catch (HttpRequestException httpRequestException) when (httpRequestException.Message.StartsWith("Request failed with status code 404"))
            {
                throw new AuthenticationException("S404: Not found.");
            }
            catch (HttpRequestException httpRequestException) when (httpRequestException.Message.StartsWith("Request failed with status code 413"))
            {
                throw new Exception("G101: Geometry too big. Simplify geometry and try again.");
            }
            catch (HttpRequestException httpRequestException) when (httpRequestException.Message.StartsWith("Request failed with status code 502") && httpRequestException.Message.Contains("Internal server error"))
            {
                // Rethrown as a new HttpRequestException, so callers see the same type with a
                // different message.
                throw new HttpRequestException("Too many requests. Try again after sometime.");
            }
            catch (HttpRequestException exception) when (exception.Message.StartsWith("Request failed with status code 505"))
            {
                throw new Exception($"V101: Version ({BaseClient.ActiveClient.Version}) is not supported. Please update to continue.");
            }
        }

        public static async Task<T> GetAsync<T>(string endPointUrl, Func<string, T> responseParser)
        {
            var client = BaseClient.ActiveClient;
            // The client captured here can be null; in that case ExecuteVerboseAsync throws C100
            // before the lambda that dereferences it runs.
            return await ExecuteVerboseAsync(
                async () => await HttpService.Instance.SendRequestAsync(HttpMethod.Get, endPointUrl, null, client.Cookies, client.GetHeaders(), "application/json", 30000),
                responseParser
             );
        }

        public static async Task<string> PostAsync(string endPointUrl, string body)
        {
            var client = BaseClient.ActiveClient;
            return await ExecuteVerboseAsync(
                async () => await HttpService.Instance.SendRequestAsync(HttpMethod.Post, endPointUrl, body, client.Cookies, client.GetHeaders(), "application/json", 30000),
                responseBody => responseBody
            );
        }

        public static async Task<string> PatchAsync(string endPointUrl, string body)
        {
            var client = BaseClient.ActiveClient;
            return await ExecuteVerboseAsync(
                async () => await HttpService.Instance.SendRequestAsync(new HttpMethod("PATCH"), endPointUrl, body, client.Cookies, client.GetHeaders(), "application/json", 30000),
                response => response
            );
        }

        /// <summary>
        /// The body is optional; VegetationService uses it to send the ids to delete.
        /// </summary>
        public static async Task<string> DeleteAsync(string endPointUrl, string body = null)
        {
            var client = BaseClient.ActiveClient;
            return await ExecuteVerboseAsync(
                async () => await HttpService.Instance.SendRequestAsync(HttpMethod.Delete, endPointUrl, body, client.Cookies, client.GetHeaders(), "application/json", 30000),
                response => response
            );
        }

        public static async Task<string> PutAsync(string endPointUrl, string body = null)
        {
            var client = BaseClient.ActiveClient;
            return await ExecuteVerboseAsync(
                async () => await HttpService.Instance.SendRequestAsync(HttpMethod.Put, endPointUrl, body, client.Cookies, client.GetHeaders(), "application/json", 30000),
                response => response
            );
        }
    }
}
