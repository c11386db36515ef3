/*
 * Reads members of dynamic objects by treating them as string-keyed dictionaries, which
 * ExpandoObject instances are. HasProperty and GetProperty return false or null instead of
 * failing. The listing helpers cast directly and throw on any other object. PropsToString builds
 * its text from GetPropertyNames.
 */
using System.Dynamic;

namespace DraleDex.CoreChecker.Helpers
{
    public class DynamicTool
    {
        public static bool HasProperty(dynamic item, string propertyName)
        {
            if (item == null)
            {
                return false;
            }

            // An object that does not implement the dictionary interface, such as an ordinary
            // class, reports false even if it has a member with that name.
            if (item is IDictionary<string, object> dictionary)
            {
                return dictionary.ContainsKey(propertyName);
            }

            return false;
        }

        public static dynamic GetProperty(dynamic item, string propertyName)
        {
            try
            {
                // A failed cast and a missing key both end in null, so a stored null value cannot
                // be told apart from an absent property.
                return ((IDictionary<string, object>)item)[propertyName];
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static void PrintPropsWithValues(dynamic element)
        {
            var dict = (IDictionary<string, object>)element;

            foreach (var propName in dict.Keys.ToList())
            {
                Console.WriteLine($"propName: {propName} - {dict[propName]?.ToString()}");
            }
        }

        public static List<string> GetPropertyNames(dynamic element)
        {
            var dict = (IDictionary<string, object>)element;
            return dict.Keys.ToList();
        }

        public static string PropsToString(dynamic element)
        {
            var propertyNames = GetPropertyNames(element);
            // Joins the names, then appends their count; for example, keys a and b give "a, b -
            // 2".
            var joinedString = string.Join(", ", propertyNames) +
                               $" - {propertyNames.Count}";

            return joinedString;
        }
    }
}
