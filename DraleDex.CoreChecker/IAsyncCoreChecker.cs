using DraleDex.Common.Models.Controller;
using DraleDex.Common.Models.CoreChecker;
using DraleDex.CoreChecker.Helpers.Model;

namespace DraleDex.CoreChecker;

/// <summary>
/// The grammar core's jobs: check a text field's text, ignore and dictionary, paraphrase, paid subscription
/// </summary>
public interface IAsyncCoreChecker
{
    /// <summary>
    /// Checks the text of a text field (created in the core on first use, updated afterwards)
    /// </summary>
    /// <returns>The errors and recommendations to show, the sentence ranges and the detected language; not successful when the check failed</returns>
    Task<TextCoreCheckResult> CheckTextAsync(TextFieldInfo textFieldInfo, string text);

    void IgnoreRule(string textId, string ruleId, string phrase);

    void AddToDictionary(string textId, string phrase);

    /// <exception cref="Common.Models.CoreChecker.Exception.RejectedException">The core rejected the request</exception>
    Task<ParaphrasingResult> ParaphraseAsync(string text, string language, ParaphrasingCommand command);

    /// <exception cref="Common.Models.CoreChecker.Exception.RejectedException">The user's credentials were not accepted</exception>
    Task<bool> CheckForPaidSubscriptionAsync();
}
