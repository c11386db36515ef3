/*
 * Immutable snapshot of login and premium state, plus optional named flags that default to empty.
 */
namespace DraleDex.ViewModels.HostApp.Components.TabContent.Banners;

public class UserContext
{
    public bool IsAuthenticated { get; init; }
    public bool IsPremium { get; init; }

    public IReadOnlyDictionary<string, bool> Flags { get; init; } = new Dictionary<string, bool>();
}
