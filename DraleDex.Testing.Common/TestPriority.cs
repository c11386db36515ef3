/*
 * Method attribute holding the integer priority that PriorityOrderer reads, lower values running
 * first.
 */
using System;

namespace DraleDex.Testing.Common;

[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
public class TestPriority : Attribute
{
    public TestPriority(int priority)
        => Priority = priority;

    public int Priority { get; private set; }
}
