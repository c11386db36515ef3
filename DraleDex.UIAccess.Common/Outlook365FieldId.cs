/*
 * Class and element names for a mail body and subject field. These are public static, non-readonly
 * fields, so any code can reassign them.
 */
namespace DraleDex.UIAccess.Common;

public static class Outlook365FieldId
{
    public static String BodyClassName = "dFCbN";
    public static String BodyElementName = "message";
    public static String SubjectClassName = "ms-TextField-field";
    public static String SubjectElementName = "subject";
}
