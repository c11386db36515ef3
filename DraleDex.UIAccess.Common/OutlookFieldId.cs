/*
 * Mail form fields, each tagged with a StringValue that GetStringValue reads. MessageBody is an
 * alias that shares Body's value 4.
 */
namespace DraleDex.UIAccess.Common;

public enum OutlookFieldId
{
    [StringValue("")]
    None = 0,
    [StringValue("4117")]
    To = 1,
    [StringValue("4126")]
    CC = 2,
    [StringValue("4104")]
    BCC = 3,
    [StringValue("Body")]
    Body = 4,
    [StringValue("4101")]
    Subject = 5,
    MessageBody = Body,
}
