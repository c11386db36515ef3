/*
 * Exception carrying a status from its constructor plus an optional status message.
 */
using System;

namespace DraleDex.Common.Models.CoreChecker.Exception;

public class RequestException(string status) : System.Exception
{
    public string Status { get; init; } = status;
    public string StatusMessage { get; init; } = string.Empty;
}
