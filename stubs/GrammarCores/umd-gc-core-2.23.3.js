/*
 * Stand-in for the Galvavio grammar-check core (umd-gc-core 2.23.3), the maker's own script, which can't be had.
 * A UMD module (global GcCore here) offering only what adapter.js calls: createGrammarChecker(config).check(request).
 * config is the program's GalvavioConfig (GALVAVIO_API_URL, USER_ID_TOKEN, QB_DIALECT, ...). It sends the text as
 * JSON through the host's fetch to GALVAVIO_API_URL (the backend stand-in, stubs/BackendStandIn) and maps the answer
 * to the program's error model: offsets, rule ids, fixes and sentence ranges.
 */
(function (root, factory) {
    if (typeof module === "object" && module.exports) {
        module.exports = factory();
    } else {
        root.GcCore = factory();
    }
})(globalThis, function () {
    "use strict";

    function toError(text, answer, match, index) {
        var sentence = answer.sentences.find(function (s) { return s.start <= match.offset && match.offset < s.end; });
        var issueType = match.rule.issueType;
        return {
            id: "gc_" + match.rule.id + "_" + match.offset + "_" + index,
            isParagraphLevelCheck: false,
            rule: { id: match.rule.id, description: match.rule.description, issueType: issueType, category: match.rule.category,
                    isPremium: false, confidence: 1, modelId: "", textDiffs: [], phraseDiff: [] },
            language: answer.language,
            description: match.message,
            shortDescription: match.shortMessage,
            originalPhrase: text.substr(match.offset, match.length),
            contextPhrase: sentence ? text.substring(sentence.start, sentence.end) : text,
            longContextPhrase: text,
            fixes: match.replacements.map(function (value) { return { value: value }; }),
            isCustomError: false,
            isSpellingError: issueType === "misspelling",
            isGrammarError: issueType === "grammar" || issueType === "duplication",
            isPunctuationError: issueType === "punctuation",
            isTypographicalError: issueType === "typographical" || issueType === "whitespace",
            isRecommendation: false,
            contextForSureMatch: 0,
            start: match.offset,
            end: match.offset + match.length,
            length: match.length
        };
    }

    function createGrammarChecker(config) {
        return {
            check: async function (request) {
                var response = await fetch(config.GALVAVIO_API_URL + "v2/check", {
                    method: "POST",
                    body: JSON.stringify({ text: request.text, language: request.language || "auto", dialect: config.QB_DIALECT,
                                           dictionary: (request.dictionary || []).join(",") }),
                    headers: { "X-User-Token": config.USER_ID_TOKEN || "" }
                });
                if (!response.ok) {
                    var error = new Error("Grammar check failed with status " + response.status);
                    error.status = response.status;
                    throw error;
                }
                var answer = response.json();
                var result = { errors: [], pickyErrors: [], premiumErrors: [], premiumPickyErrors: [], recommendationErrors: [] };
                answer.matches.forEach(function (match, index) {
                    (match.picky && !request.picky ? result.pickyErrors : result.errors).push(toError(request.text, answer, match, index));
                });
                result.sentenceRanges = answer.sentences.map(function (s) {
                    return { start: s.start, end: s.end, length: s.end - s.start, detectedLanguages: [{ language: answer.language.code, confidence: 100 }] };
                });
                result.language = answer.language;
                return result;
            }
        };
    }

    return { version: "2.23.3", createGrammarChecker: createGrammarChecker };
});
