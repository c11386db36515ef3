// Plain word-level rules behind the stand-in's answers: stop-word counts for language detection, a small synonym
// table for paraphrases, and a word table for translation. Every answer is
// derived from the request text; none of this is a real language service.
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace BackendStandIn;

public static class TextRules
{
    private static readonly Dictionary<string, string[]> StopWords = new()
    {
        ["en"] = ["the", "and", "is", "are", "of", "to", "in", "it", "that", "this", "with", "for", "was", "you", "not", "have", "be", "on", "a", "an"],
        ["de"] = ["der", "die", "das", "und", "ist", "sind", "nicht", "ein", "eine", "mit", "zu", "von", "ich", "du", "wir", "auf", "für", "es", "den", "dem"],
        ["fr"] = ["le", "la", "les", "et", "est", "sont", "un", "une", "des", "pas", "avec", "pour", "dans", "je", "nous", "vous", "du", "ce", "que", "qui"],
        ["es"] = ["el", "la", "los", "las", "y", "es", "son", "un", "una", "no", "con", "para", "en", "yo", "nosotros", "que", "por", "del", "lo", "muy"],
        ["nl"] = ["de", "het", "een", "en", "is", "zijn", "niet", "met", "voor", "van", "ik", "wij", "jij", "op", "dat", "dit", "te", "ook", "maar", "naar"],
        ["pt"] = ["o", "a", "os", "as", "e", "é", "são", "um", "uma", "não", "com", "para", "em", "eu", "nós", "que", "do", "da", "muito", "isso"],
        ["it"] = ["il", "lo", "gli", "e", "è", "sono", "uno", "una", "non", "con", "per", "in", "io", "noi", "che", "del", "della", "molto", "questo", "di"],
    };

    private static readonly Dictionary<string, string> Synonyms = new(StringComparer.OrdinalIgnoreCase)
    {
        ["big"] = "large", ["large"] = "big", ["small"] = "little", ["little"] = "small", ["quick"] = "fast",
        ["fast"] = "quick", ["good"] = "fine", ["great"] = "excellent", ["bad"] = "poor", ["start"] = "begin",
        ["begin"] = "start", ["help"] = "assist", ["use"] = "employ", ["show"] = "demonstrate", ["buy"] = "purchase",
        ["get"] = "obtain", ["need"] = "require", ["important"] = "essential", ["maybe"] = "perhaps",
        ["often"] = "frequently", ["very"] = "really", ["happy"] = "glad", ["hard"] = "difficult", ["easy"] = "simple",
        ["make"] = "create", ["think"] = "believe", ["end"] = "finish", ["try"] = "attempt", ["answer"] = "reply",
    };

    private static readonly Dictionary<string, string> Contractions = new(StringComparer.OrdinalIgnoreCase)
    {
        ["do not"] = "don't", ["does not"] = "doesn't", ["is not"] = "isn't", ["are not"] = "aren't",
        ["cannot"] = "can't", ["will not"] = "won't", ["it is"] = "it's", ["I am"] = "I'm", ["we are"] = "we're",
    };

    // English word → (de, fr, es); words not in the table pass through unchanged.
    private static readonly Dictionary<string, string[]> Words = new(StringComparer.OrdinalIgnoreCase)
    {
        ["the"] = ["die", "le", "el"], ["a"] = ["ein", "un", "un"], ["is"] = ["ist", "est", "es"],
        ["and"] = ["und", "et", "y"], ["i"] = ["ich", "je", "yo"], ["you"] = ["du", "tu", "tú"],
        ["we"] = ["wir", "nous", "nosotros"], ["hello"] = ["hallo", "bonjour", "hola"], ["good"] = ["gut", "bon", "bueno"],
        ["day"] = ["Tag", "jour", "día"], ["house"] = ["Haus", "maison", "casa"], ["cat"] = ["Katze", "chat", "gato"],
        ["dog"] = ["Hund", "chien", "perro"], ["thank"] = ["danke", "merci", "gracias"], ["yes"] = ["ja", "oui", "sí"],
        ["no"] = ["nein", "non", "no"], ["not"] = ["nicht", "pas", "no"], ["with"] = ["mit", "avec", "con"],
        ["for"] = ["für", "pour", "para"], ["water"] = ["Wasser", "eau", "agua"], ["world"] = ["Welt", "monde", "mundo"],
        ["book"] = ["Buch", "livre", "libro"], ["text"] = ["Text", "texte", "texto"], ["write"] = ["schreiben", "écrire", "escribir"],
    };

    public static (string Language, double Score) DetectLanguage(string text)
    {
        var words = Tokens(text).Select(w => w.ToLowerInvariant()).ToList();
        var counts = StopWords.ToDictionary(kv => kv.Key, kv => words.Count(kv.Value.Contains));
        var best = counts.OrderByDescending(kv => kv.Value).First();
        var total = counts.Values.Sum();
        if (best.Value == 0)
        {
            return ("en", 0.0);
        }
        return (best.Key, Math.Round((double)best.Value / total, 2));
    }

    public static List<string> Paraphrase(string text, int mode)
    {
        var alternatives = new List<string>
        {
            Regex.Replace(text, @"\b\w+\b", m => Synonyms.TryGetValue(m.Value, out var s) ? MatchCase(m.Value, s) : m.Value),
            ToggleContractions(text, contract: mode % 2 == 0),
            SwapClauses(text)
        };
        return alternatives.Where(a => !string.IsNullOrWhiteSpace(a)).Distinct().ToList();
    }

    public static IEnumerable<string> SplitSentences(string text) =>
        Regex.Split(text, @"(?<=[.!?])\s+").Where(s => !string.IsNullOrWhiteSpace(s));

    public static string Translate(string sentence, string sourceLang, string targetLang)
    {
        var column = targetLang[..Math.Min(2, targetLang.Length)].ToLowerInvariant() switch
        {
            "de" => 0, "fr" => 1, "es" => 2, _ => -1
        };
        if (column >= 0 && sourceLang.StartsWith("en", StringComparison.OrdinalIgnoreCase))
        {
            return Regex.Replace(sentence, @"\b\w+\b", m => Words.TryGetValue(m.Value, out var t) ? MatchCase(m.Value, t[column]) : m.Value);
        }
        if (targetLang.StartsWith("en", StringComparison.OrdinalIgnoreCase))
        {
            var source = sourceLang[..Math.Min(2, sourceLang.Length)].ToLowerInvariant() switch
            {
                "de" => 0, "fr" => 1, "es" => 2, _ => -1
            };
            if (source >= 0)
            {
                var back = Words.GroupBy(kv => kv.Value[source], StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(g => g.Key, g => g.First().Key, StringComparer.OrdinalIgnoreCase);
                return Regex.Replace(sentence, @"\b\w+\b", m => back.TryGetValue(m.Value, out var t) ? MatchCase(m.Value, t) : m.Value);
            }
        }
        return sentence;
    }

    public static string[] LanguagesOfCountry(string country) => country switch
    {
        "DE" or "AT" => ["de"],
        "CH" => ["de", "fr", "it"],
        "FR" => ["fr"],
        "BE" => ["nl", "fr"],
        "NL" => ["nl"],
        "ES" => ["es", "ca"],
        "PT" or "BR" => ["pt"],
        "IT" => ["it"],
        _ => ["en"]
    };

    private static List<string> Tokens(string text) => Regex.Matches(text, @"[\p{L}']+").Select(m => m.Value).ToList();

    private static string ToggleContractions(string text, bool contract)
    {
        foreach (var (full, shortForm) in Contractions)
        {
            text = contract
                ? Regex.Replace(text, $@"\b{Regex.Escape(full)}\b", m => MatchCase(m.Value, shortForm), RegexOptions.IgnoreCase)
                : Regex.Replace(text, $@"\b{Regex.Escape(shortForm)}", m => MatchCase(m.Value, full), RegexOptions.IgnoreCase);
        }
        return text;
    }

    private static string SwapClauses(string text)
    {
        var trimmed = text.TrimEnd('.', '!', '?', ' ');
        var end = text[trimmed.Length..];
        var comma = trimmed.IndexOf(", ", StringComparison.Ordinal);
        if (comma <= 0)
        {
            return text;
        }
        var first = trimmed[..comma];
        var second = trimmed[(comma + 2)..];
        return MatchCase(first, second) + ", " + char.ToLowerInvariant(first[0]) + first[1..] + end;
    }

    private static string MatchCase(string original, string replacement) =>
        original.Length > 0 && char.IsUpper(original[0]) && replacement.Length > 0
            ? char.ToUpperInvariant(replacement[0]) + replacement[1..]
            : replacement;
}
