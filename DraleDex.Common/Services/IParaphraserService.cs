/*
 * Async contract turning a ParaphraseRequest into a ParaphraseResult; cancellation defaults to
 * none when omitted.
 */
using System.Threading;
using System.Threading.Tasks;
using DraleDex.Common.Models.CoreServices.Paraphrasing;

namespace DraleDex.Common.Services;

public interface IParaphraserService
{
    Task<ParaphraseResult> ParaphraseAsync(ParaphraseRequest request, CancellationToken cancellationToken = default);
}
