/*
 * Paraphrasing through the core for the program: command is a ParaphrasingCommand ("PPHR_STANDARD", ...).
 * Resolves to { suggestions: [{ text, modelId }], traceId }; a rejection reaches the program as RejectedException.
 */
function paraphrase(text, language, command) {
    return coreAdapter.core.paraphrase(text, language, command)
        .catch(function (e) { return Catch.Handle(String(e)); });
}
