/*
 * Shared five-minute timeout; the field is public and can be reassigned.
 */
namespace DraleDex.UIAccessTest.Helper;

internal class Static
{
    public static TimeSpan Timeout = TimeSpan.FromMinutes(5);
}
