// The core checker's endpoints of the backend stand-in, called by the stand-in grammar cores (stubs/GrammarCores)
// through the program's FetchService: text check, subscription check and paraphrase. The check computes its matches
// from the text with four plain rules (a repeated word, a sentence starting in lower case, a doubled space, a small
// misspelling list); words the user added to the dictionary (the "dictionary" field) are no misspelling. Bodies may be
// form-encoded or JSON. The subscription check is a plain stand-in: a request with an e-mail and a token answers
// unpaid, one without them answers 403 InvalidCredentials.
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using BackendStandIn;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

public static class CoreCheckEndpoints
{
    private static readonly Dictionary<string, string> Misspellings = new(StringComparer.OrdinalIgnoreCase)
    {
        ["teh"] = "the", ["recieve"] = "receive", ["definately"] = "definitely", ["seperate"] = "separate",
        ["occured"] = "occurred", ["wich"] = "which", ["untill"] = "until", ["beleive"] = "believe",
        ["accomodate"] = "accommodate", ["goverment"] = "government", ["tommorow"] = "tomorrow", ["wierd"] = "weird",
    };

    private static readonly string[] ParaphrasingCommands =
    [
        "PPHR_STANDARD", "PPHR_FLUENCY", "PPHR_FORMAL", "PPHR_SIMPLIFY", "PPHR_CREATIVE", "PPHR_EXPAND",
        "PPHR_SHORTEN", "PPHR_ACADEMIC", "PPHR_NATURAL"
    ];

    public static void MapCoreCheck(this WebApplication app)
    {
        app.MapPost("/v2/check", async (HttpRequest request) =>
        {
            var fields = await ReadFields(request);
            var text = fields.GetValueOrDefault("text") ?? "";
            var dictionary = (fields.GetValueOrDefault("dictionary") ?? "")
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var language = fields.GetValueOrDefault("language") is { Length: > 0 } code and not "auto"
                ? code
                : TextRules.DetectLanguage(text).Language;
            return Results.Json(Check(text, language, dictionary));
        });

        app.MapPost("/v2/subscription", async (HttpRequest request) =>
        {
            var fields = await ReadFields(request);
            if (string.IsNullOrEmpty(fields.GetValueOrDefault("email")) || string.IsNullOrEmpty(fields.GetValueOrDefault("token")))
            {
                return Results.Json(new { status = 403, reason = "InvalidCredentials" }, statusCode: 403);
            }
            return Results.Json(new { premium = false });
        });

        app.MapPost("/v2/paraphrase", async (HttpRequest request) =>
        {
            var fields = await ReadFields(request);
            var mode = Math.Max(0, Array.IndexOf(ParaphrasingCommands, fields.GetValueOrDefault("command")));
            var suggestions = TextRules.Paraphrase(fields.GetValueOrDefault("text") ?? "", mode)
                .Select(alt => (JsonNode)new JsonObject { ["text"] = alt, ["modelId"] = "standin-paraphraser" });
            return Results.Json(new JsonObject
            {
                ["suggestions"] = new JsonArray(suggestions.ToArray()), ["traceId"] = Guid.NewGuid().ToString("N")
            });
        });
    }

    public static JsonObject Check(string text, string language, string[] dictionary)
    {
        var matches = new List<JsonObject>();
        var sentences = Regex.Matches(text, @"\S[^.!?]*(?:[.!?]+|$)").ToList();
        foreach (var sentence in sentences.Where(s => char.IsLower(s.Value[0])))
        {
            var word = Regex.Match(sentence.Value, @"^\w+").Value;
            matches.Add(Match(sentence.Index, word.Length, "This sentence does not start with an uppercase letter.",
                "Lowercase sentence start", [char.ToUpperInvariant(word[0]) + word[1..]],
                "SENTENCE_START_CASE", "typographical", "CASING", "Capitalization", picky: false));
        }
        foreach (Match repeat in Regex.Matches(text, @"\b(\w+)\s+\1\b", RegexOptions.IgnoreCase))
        {
            matches.Add(Match(repeat.Index, repeat.Length, "Possible typo: you repeated a word.", "Word repetition",
                [repeat.Groups[1].Value], "REPEATED_WORD", "duplication", "GRAMMAR", "Grammar", picky: false));
        }
        foreach (Match space in Regex.Matches(text, " {2,}"))
        {
            matches.Add(Match(space.Index, space.Length, "Possible typo: you repeated a whitespace.", "Repeated whitespace",
                [" "], "DOUBLE_SPACE", "whitespace", "TYPOGRAPHY", "Typography", picky: true));
        }
        foreach (Match word in Regex.Matches(text, @"\b\p{L}+\b"))
        {
            if (Misspellings.TryGetValue(word.Value, out var fix) && !dictionary.Contains(word.Value, StringComparer.OrdinalIgnoreCase))
            {
                var cased = char.IsUpper(word.Value[0]) ? char.ToUpperInvariant(fix[0]) + fix[1..] : fix;
                matches.Add(Match(word.Index, word.Length, "Possible spelling mistake found.", "Spelling mistake", [cased],
                    "SPELLING_RULE", "misspelling", "TYPOS", "Possible Typo", picky: false));
            }
        }

        return new JsonObject
        {
            ["language"] = new JsonObject { ["code"] = language, ["name"] = CultureInfo.GetCultureInfo(language).EnglishName },
            ["sentences"] = new JsonArray(sentences
                .Select(s => (JsonNode)new JsonObject { ["start"] = s.Index, ["end"] = s.Index + s.Length }).ToArray()),
            ["matches"] = new JsonArray(matches.OrderBy(m => (int)m["offset"]!).ToArray<JsonNode>())
        };
    }

    private static JsonObject Match(int offset, int length, string message, string shortMessage, string[] replacements,
        string ruleId, string issueType, string categoryId, string categoryName, bool picky) => new()
    {
        ["offset"] = offset, ["length"] = length, ["message"] = message, ["shortMessage"] = shortMessage,
        ["replacements"] = new JsonArray(replacements.Select(r => (JsonNode)r).ToArray()),
        ["rule"] = new JsonObject
        {
            ["id"] = ruleId, ["description"] = shortMessage, ["issueType"] = issueType,
            ["category"] = new JsonObject { ["id"] = categoryId, ["name"] = categoryName }
        },
        ["picky"] = picky
    };

    private static async Task<Dictionary<string, string>> ReadFields(HttpRequest request)
    {
        if (request.HasFormContentType)
        {
            var form = await request.ReadFormAsync();
            return form.ToDictionary(kv => kv.Key, kv => kv.Value.ToString());
        }
        try
        {
            var json = await JsonNode.ParseAsync(request.Body) as JsonObject;
            return json?.ToDictionary(kv => kv.Key, kv => kv.Value?.ToString() ?? "") ?? [];
        }
        catch (System.Text.Json.JsonException)
        {
            return [];
        }
    }
}
