/*
 * Read-only source of a detected language, exposed as a string code.
 */
namespace DraleDex.Common.Services;

public interface IDetectedLanguageProvider
{
    string LanguageCode { get; }
}
