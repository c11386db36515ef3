/*
 * Fact attribute that skips its test unless the OS build number is 22000 or higher, the Windows 11
 * range.
 */
using System;
using Xunit;

namespace DraleDex.Testing.Common.Attributes;

public sealed class RunOnlyOnWindows11 : FactAttribute
{
    public RunOnlyOnWindows11()
    {
        if (!IsWindows11())
        {
            Skip = "Only runs on windows 11";
        }
    }

    private static bool IsWindows11()
    {
        return Environment.OSVersion.Version.Build >= 22000;
    }
}
