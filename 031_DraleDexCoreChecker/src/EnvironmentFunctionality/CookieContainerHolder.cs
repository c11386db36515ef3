using System.Net;

namespace DraleDex.CoreChecker.EnvironmentFunctionality
{
    internal static class CookieContainerHolder
    {
        internal static CookieContainer CookieContainer = new CookieContainer();
    }
}
