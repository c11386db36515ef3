using System.Net;

namespace DraleDex.CoreChecker.EnvironmentFunctionality
{
    /// <summary>
    /// One cookie container for every HTTP client that shares the session (core checker, spam check, core services).
    /// The container itself is never replaced, because the client handlers keep the instance they were given.
    /// </summary>
    public class CookieContainerHolder
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        public CookieContainer Instance { get; } = new CookieContainer();

        public CookieContainerHolder(Action<Action<bool>> subscribe)
        {
            subscribe(loggedIn => Logger.Trace($"Login state changed: {loggedIn}, {Instance.Count} cookies held"));
        }

        public void ClearCookies()
        {
            foreach (Cookie cookie in Instance.GetAllCookies())
            {
                cookie.Expired = true;
            }
        }
    }
}
