/*
 * Text clean-up helpers: one deletes every match of each regex in a list, the other squeezes each
 * whitespace run into one space.
 */
using System.Text.RegularExpressions;

namespace DraleDex.UIAccess.Common.Helper;

public static class StringHelper
{
    public static string RemoveOriginalMessage(this string message, List<string> regexList)
    {
        return
            regexList
                .Aggregate(message, (current, strRegex) =>
                    Regex.Replace(current, strRegex, "",
                        RegexOptions.Singleline));
    }

    public static string CollapseSpaces(this string input) => Regex.Replace(input, @"\s+", " ");
}
