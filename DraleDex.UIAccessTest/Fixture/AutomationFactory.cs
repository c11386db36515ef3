using DraleDex.UIAccess;

namespace DraleDex.UIAccessTest.Fixture;

/// <summary>
///     AutomationFactory with the task to return a singleton Automation instance
/// </summary>
internal class AutomationFactory
{
    private static IAutomation? _instance;

    internal static IAutomation GetAutomation()
    {
        return _instance ??= new AutomationV2Impl();
    }

    internal static void Reset()
    {
        _instance = null;
    }
}
