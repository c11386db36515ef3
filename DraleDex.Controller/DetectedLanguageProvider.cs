/*
 * Holds the latest detected language code for readers on any thread; Update stores null as an
 * empty string, using volatile reads and writes.
 */
using DraleDex.Common.Services;

namespace DraleDex.Controller
{
    public sealed class DetectedLanguageProvider : IDetectedLanguageProvider
    {
        private string _languageCode = string.Empty;

        public string LanguageCode => Volatile.Read(ref _languageCode);

        internal void Update(string? languageCode) =>
            Volatile.Write(ref _languageCode, languageCode ?? string.Empty);
    }
}
