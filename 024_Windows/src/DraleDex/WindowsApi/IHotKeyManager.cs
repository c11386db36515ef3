using DraleDex.Common.Models;

namespace DraleDex.WindowsApi;

/// <summary>
/// The one global hot key of the app (the editor shortcut).
/// </summary>
public interface IHotKeyManager
{
    /// <summary>
    /// Registers the hot key system-wide; a key registered before is replaced.
    /// </summary>
    void EnableHotKey(HotKey hotKey);

    /// <summary>
    /// Unregisters the hot key.
    /// </summary>
    void Remove();
}
