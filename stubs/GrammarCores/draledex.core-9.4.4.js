/*
 * Stand-in for the DraleDex grammar core library (draledex.core 9.4.4), the maker's own script, which can't be had.
 * It offers only what the program's adapters call (adapter.js, paraphrasingAdapter.js): a Core with check(),
 * checkSubscription() and paraphrase(). It sends the text through the host's fetch to the check API (the backend
 * stand-in, stubs/BackendStandIn) and maps the answer to the program's error model: offsets, rule ids, fixes and
 * sentence ranges. The API address is the core's own unless the host passes options.apiUrl.
 */
(function (global) {
    "use strict";

    var DEFAULT_API_URL = "https://grammar-service.example/";

    function CoreError(status, body) {
        var error = new Error("Core request failed with status " + status);
        error.name = "CoreError";
        error.status = status;
        error.body = body;
        return error;
    }

    async function post(url, fields) {
        var body = new URLSearchParams();
        Object.keys(fields).forEach(function (key) { body.set(key, fields[key]); });
        var response = await fetch(url, { method: "POST", body: body, headers: { "X-Core-Version": "9.4.4" } });
        if (!response.ok) {
            throw CoreError(response.status, await response.text());
        }
        return response.json();
    }

    function sentenceAround(text, sentences, offset) {
        var sentence = sentences.find(function (s) { return s.start <= offset && offset < s.end; });
        return sentence ? text.substring(sentence.start, sentence.end) : text;
    }

    function toError(text, sentences, language, match, index) {
        var phrase = text.substr(match.offset, match.length);
        var sentence = sentenceAround(text, sentences, match.offset);
        return {
            id: match.rule.id + "_" + match.offset + "_" + index,
            isParagraphLevelCheck: false,
            rule: {
                id: match.rule.id,
                description: match.rule.description,
                issueType: match.rule.issueType,
                category: match.rule.category,
                isPremium: false,
                confidence: 1,
                modelId: "",
                textDiffs: [],
                phraseDiff: []
            },
            language: language,
            description: match.message,
            shortDescription: match.shortMessage,
            originalPhrase: phrase,
            contextPhrase: sentence,
            longContextPhrase: text,
            fixes: match.replacements.map(function (value) { return { value: value }; }),
            isCustomError: false,
            isSpellingError: match.rule.issueType === "misspelling",
            isGrammarError: match.rule.issueType === "grammar" || match.rule.issueType === "duplication",
            isPunctuationError: match.rule.issueType === "punctuation",
            isTypographicalError: match.rule.issueType === "typographical" || match.rule.issueType === "whitespace",
            isRecommendation: false,
            contextForSureMatch: 0,
            start: match.offset,
            end: match.offset + match.length,
            length: match.length
        };
    }

    function Core(options) {
        this.apiUrl = (options && options.apiUrl) || DEFAULT_API_URL;
    }

    /*
     * request: { text, language ("auto" to detect), motherTongue, preferredVariants, picky, dictionary: [words] }
     * Resolves to the error lists, the sentence ranges and the text's language. Picky matches go to pickyErrors
     * unless the request is picky.
     */
    Core.prototype.check = async function (request) {
        var answer = await post(this.apiUrl + "v2/check", {
            text: request.text,
            language: request.language || "auto",
            motherTongue: request.motherTongue || "",
            preferredVariants: request.preferredVariants || "",
            dictionary: (request.dictionary || []).join(",")
        });
        var result = { errors: [], pickyErrors: [], premiumErrors: [], premiumPickyErrors: [], recommendationErrors: [] };
        answer.matches.forEach(function (match, index) {
            var error = toError(request.text, answer.sentences, answer.language, match, index);
            (match.picky && !request.picky ? result.pickyErrors : result.errors).push(error);
        });
        result.sentenceRanges = answer.sentences.map(function (s) {
            return { start: s.start, end: s.end, length: s.end - s.start, detectedLanguages: [{ language: answer.language.code, confidence: 100 }] };
        });
        result.language = answer.language;
        return result;
    };

    // Resolves to true for a paid subscription; rejects when the credentials are not accepted.
    Core.prototype.checkSubscription = async function (user) {
        var answer = await post(this.apiUrl + "v2/subscription", { email: user.email || "", token: user.token || "" });
        return answer.premium === true;
    };

    // Resolves to { suggestions: [{ text, modelId }], traceId }.
    Core.prototype.paraphrase = function (text, language, command) {
        return post(this.apiUrl + "v2/paraphrase", { text: text, language: language || "auto", command: command });
    };

    global.DraleDexCore = { version: "9.4.4", Core: Core };
})(globalThis);
