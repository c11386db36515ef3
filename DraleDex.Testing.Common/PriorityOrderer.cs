/*
 * xUnit orderer that groups test cases by their TestPriority value, with 0 when absent, and yields
 * the groups from lowest to highest priority, sorting each group by method name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace DraleDex.Testing.Common;

public class PriorityOrderer : ITestCaseOrderer
{
    public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
    {
        // Keys stay ascending, so priorities 2, -1 and 0 are yielded as -1, 0, 2.
        var tests = new SortedDictionary<int, List<TTestCase>>();

        foreach (var t in testCases)
        {
#pragma warning disable IL2026
            var priority = 0;
            // The attribute is found by assembly-qualified name; with AllowMultiple false, at most
            // one match sets the priority.
            foreach (var attr in t.TestMethod.Method.GetCustomAttributes(typeof(TestPriority).AssemblyQualifiedName!))
            {
                priority = attr.GetNamedArgument<int>("Priority");
            }
#pragma warning restore IL2026

            GetTest(tests, priority).Add(t);
        }

        var sortedKeys = tests.Keys;
        var sortedTests = sortedKeys.Select(priority => tests[priority]);
        
        foreach (var test in sortedTests)
        {
            // Ties are broken by name with OrdinalIgnoreCase, so "A" runs before "b".
            test.Sort((case1, case2) => StringComparer.OrdinalIgnoreCase.Compare(case1.TestMethod.Method.Name, case2.TestMethod.Method.Name));
            foreach (TTestCase testCase in test)
                yield return testCase;
        }
    }

    /// <summary>
    /// Returns the value stored for key, first storing a new empty one if there is none.
    /// </summary>
    static TValue GetTest<TKey, TValue>(IDictionary<TKey, TValue> dictionary, TKey key) where TValue : new()
    {
        if (dictionary.TryGetValue(key, out TValue? result))
            return result;

        result = new TValue();
        dictionary[key] = result;

        return result;
    }
}
