/*
 * Attaches a string to enum members and reads it back by reflection. GetStringValue looks up the
 * field named by the enum value and returns the first StringValueAttribute's text, or null when
 * the field has none.
 */
namespace DraleDex.UIAccess.Common;

public class StringValueAttribute : Attribute
{
    public string StringValue { get; protected set; }
    public StringValueAttribute(string value) => StringValue = value;
}

#pragma warning disable S2223
// ReSharper disable once InconsistentNaming
public static class StringValue
{
    public static string GetStringValue(this OutlookFieldId value)
    {
        var fi = value.GetType().GetField(value.ToString()!);
        if (fi.GetCustomAttributes(typeof(StringValueAttribute), false) is not StringValueAttribute[] attrs)
        {
            return null;
        }

        return attrs.Length == 0 ? null : attrs[0].StringValue;
    }

    public static bool Is(this OutlookFieldId fieldId, string compareValue)
    {
        // Uses ordinal, case-sensitive comparison, e.g. To.Is("4117") is true and Body.Is("body")
        // is false.
        return fieldId.GetStringValue().Equals(compareValue);
    }
}
