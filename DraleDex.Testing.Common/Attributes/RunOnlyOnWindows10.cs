/*
 * Fact attribute that skips its test unless the OS build number is below 22000, the first Windows
 * 11 build.
 */
using System;
using Xunit;

namespace DraleDex.Testing.Common.Attributes;

public sealed class RunOnlyOnWindows10 : FactAttribute
{
    public RunOnlyOnWindows10()
    {
        if (!IsWindows10())
        {
            Skip = "Only runs on windows 10";
        }
    }

    private static bool IsWindows10()
    {
        return Environment.OSVersion.Version.Build < 22000;
    }
}
