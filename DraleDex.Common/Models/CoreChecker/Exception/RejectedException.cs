/*
 * Exception that carries the content string given to its constructor.
 */
using System;

namespace DraleDex.Common.Models.CoreChecker.Exception;

public class RejectedException(string content) : System.Exception
{
    public string Content { get; init; } = content;
}
