/*
 * Fills a format string's {0} placeholder with one of two fixed names, chosen by a substring check
 * on the entry assembly's full name.
 */
using System.Reflection;

namespace DraleDex.Common.Helpers;

public static class BrandNameHelper
{
    private static readonly string? EntryAssemblyFullName = Assembly.GetEntryAssembly()!.FullName;

    public static string InsertBrandName(this string originalString) => string.Format(originalString, EntryAssemblyFullName != null && EntryAssemblyFullName.Contains("DraleDex") ? "DraleDex" : "Galvavio");
}
