/*
 * xUnit hook that blocks the running thread before and after each test it marks, on one method or
 * on all tests of a class.
 */
using System;
using System.Reflection;
using System.Threading;
using Xunit.Sdk;

namespace DraleDex.Testing.Common.Attributes;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
public class WaitBeforeAndAfterTest : BeforeAfterTestAttribute
{
    /// <summary>
    /// Both hooks sleep for this long, so each test gains three seconds of delay.
    /// </summary>
    private const int MillisToWait = 1500;
    
    public override void Before(MethodInfo methodUnderTest)
    {
        Thread.Sleep(MillisToWait);
    }

    public override void After(MethodInfo methodUnderTest)
    {
        Thread.Sleep(MillisToWait);
    }
}
