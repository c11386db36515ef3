/*
 * Turns a paraphrase request into a ParaphraseResult by calling ParaphrasingApiClient and shaping
 * the returned sentence into a list of distinct, non-blank alternatives. Blank text fails at once
 * without calling the client. A client failure or a missing sentence passes the client's status
 * and message straight through.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static DraleDex.Common.Constants;
using DraleDex.Common.Models.CoreServices.Paraphrasing;
using DraleDex.Common.Services;

namespace Galvavio.CoreServices.Paraphrasing
{
    public sealed class SidebarParaphraserService : IParaphraserService
    {
        private readonly ParaphrasingApiClient _paraphrasingApiClient;

        public SidebarParaphraserService(ParaphrasingApiClient paraphrasingApiClient)
        {
            _paraphrasingApiClient = paraphrasingApiClient;
        }

        public async Task<ParaphraseResult> ParaphraseAsync(ParaphraseRequest request,
            CancellationToken cancellationToken = default)
        {
            // A null request throws, while blank text is reported as a failed result.
            ArgumentNullException.ThrowIfNull(request);

            if (string.IsNullOrWhiteSpace(request.Text))
            {
                return ParaphraseResult.Failed(ApiResults.ErrorOccurred, "Nothing to paraphrase.");
            }

            // Checks for cancellation before starting the network call.
            cancellationToken.ThrowIfCancellationRequested();

            var response = await _paraphrasingApiClient
                .ParaphraseAsync(request.Text, request.SourceLanguage, request.ModeId, request.Dialect,
                    cancellationToken).ConfigureAwait(false);

            if (!response.IsSuccess || response.Sentence is null)
            {
                return ParaphraseResult.Failed(response.Status, response.Message);
            }

            var sentence = response.Sentence;
            // Drops blank entries and removes exact, case-sensitive duplicates, keeping the first
            // one seen; for example ["A","a","A"," "] becomes ["A","a"].
            var options = sentence.Alternatives
                .Where(option => !string.IsNullOrWhiteSpace(option))
                .Distinct(StringComparer.Ordinal)
                .ToList();

            // Falls back to the main paraphrase only when no alternative survives the filtering.
            if (options.Count == 0 && !string.IsNullOrWhiteSpace(sentence.ParaphrasedText))
            {
                options.Add(sentence.ParaphrasedText);
            }

            // The first option becomes ParaphrasedText, and SubmissionId is a new GUID created on
            // each call, not taken from the response.
            return new ParaphraseResult
            {
                Status = ApiResults.Ok,
                OriginalText = sentence.OriginalSentence ?? request.Text,
                ParaphrasedText = options.Count > 0 ? options[0] : sentence.ParaphrasedText ?? string.Empty,
                Alternatives = options,
                ModelId = sentence.ModelId ?? string.Empty,
                SubmissionId = Guid.NewGuid().ToString(),
                SourceLanguage = request.SourceLanguage
            };
        }
    }
}
