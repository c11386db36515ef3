/*
 * Two browser identifiers; Chrome is value zero and so the default.
 */
namespace DraleDex.Common;

public enum BrowserName
{
    Chrome,
    Edge
}
