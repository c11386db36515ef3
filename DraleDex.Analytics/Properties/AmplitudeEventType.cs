/*
 * Defines three const strings, user, system and error, in one static class.
 */
namespace DraleDex.Analytics.Properties;

public static class AmplitudeEventType
{
    public const string USER = "user";
    public const string SYSTEM = "system";
    public const string ERROR = "error";
}
