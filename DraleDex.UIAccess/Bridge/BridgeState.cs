/*
 * Bridge read outcomes and session-end reasons; two failure kinds appear in both.
 */
namespace DraleDex.UIAccess.Bridge;

internal enum BridgeReadStatus
{
    NotReady = 0,
    Success = 1,
    ParseFailed = 2,
    UiaReadError = 3
}

public enum BridgeSessionEndReason
{
    Timeout,
    Cancelled,
    WrongSite,
    ParseFailed,
    UiaReadError
}
