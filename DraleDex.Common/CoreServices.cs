/*
 * Three core text services; Paraphrasing is value zero and so the default.
 */
namespace DraleDex.Common;

public enum CoreServices
{
    Paraphrasing,
    Summarization,
    Translation
}
