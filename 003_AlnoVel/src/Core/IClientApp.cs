using System.Net;
using System.Threading.Tasks;

namespace AlnoVel.Core
{
    /// <summary>
    /// Plugin global components.
    /// </summary>
    public interface IClientApp
    {
        /// <summary>
        /// Unique application Id.
        /// </summary>
        string ApplicationId { get; }

        /// <summary>
        /// Get current logged in user.
        /// </summary>
        User CurrentUser { get; }

        /// <summary>
        /// Active access token.
        /// </summary>
        string AccessToken { get; }

        /// <summary>
        /// Check if authentication tokens are present.
        /// </summary>
        bool HasTokens();

        /// <summary>
        /// Authenticate through external dialog.
        /// </summary>
        bool Authenticate();

        /// <summary>
        /// Discard authentication information.
        /// </summary>
        void UserLogout();

        /// <summary>
        /// Update cookies used in server requests.
        /// </summary>
        void UpdateCookies(Cookie[] cookies, bool save = false);

        /// <summary>
        /// Get current user information.
        /// </summary>
        User GetUser();

        /// <summary>
        /// Asynchronous counterpart of GetUser, returning the user once the lookup completes.
        /// </summary>
        Task<User> GetUserAsync();
    }
}
