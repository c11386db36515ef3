/*
 * xUnit hook that, before and after each test it marks, sleeps half a second, calls
 * ProcessHelper.KillAll, then sleeps again; placed on a class, it covers all of that class's
 * tests.
 */
using System;
using System.Reflection;
using System.Threading;
using DraleDex.Testing.Common.Helper;
using Xunit.Sdk;

namespace DraleDex.Testing.Common.Attributes;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
public class KillAllBeforeAndAfter : BeforeAfterTestAttribute
{
    const int MillisToWait = 1500;

    public override void Before(MethodInfo methodUnderTest)
    {
        WaitKillAndWait();
    }

    public override void After(MethodInfo methodUnderTest)
    {
        WaitKillAndWait();
    }

    /// <summary>
    /// Both hooks run this same routine, so every test is wrapped in about two seconds of sleep.
    /// </summary>
    private void WaitKillAndWait()
    {
        Thread.Sleep(500);
        ProcessHelper.KillAll();
        Thread.Sleep(500);
    }
}
