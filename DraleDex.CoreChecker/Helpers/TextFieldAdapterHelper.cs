/*
 * Connects cached text fields to script functions in a V8 engine. TextFieldInfo is serialized to a
 * JSON message, and that message is passed to script functions that create or update a JS text
 * field object. The resulting wrappers are cached by text ID in a TextFieldManager. The engine and
 * the QB flag are static, so constructing any instance replaces them for every instance, while
 * each instance keeps its own cache. GetOrCreateTextField is the entry point that creates fields;
 * the other text-ID methods expect the ID to be cached already.
 */
using DraleDex.Common.Models;
using DraleDex.CoreChecker.Helpers.Model;
using Microsoft.ClearScript.V8;
using Newtonsoft.Json;

namespace DraleDex.CoreChecker.Helpers;

internal class TextFieldAdapterHelper
{
    /// <summary>
    /// Static and shared with GetEngine; each constructor call overwrites it.
    /// </summary>
    private static V8ScriptEngine? _engine;
    /// <summary>
    /// Holds at most 10 wrappers; adding an eleventh distinct ID evicts the earliest added one,
    /// after which Get for that ID returns null.
    /// </summary>
    private readonly TextFieldManager _textFieldManager = new(10);
    private static bool _enableQb;

    internal TextFieldAdapterHelper(V8ScriptEngine engine, bool enableQb = false)
    {
        _engine = engine;
        _enableQb = enableQb;
    }

    private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

    internal static V8ScriptEngine GetEngine()
    {
        if (_engine == null)
        {
            throw new Exception("Engine not initialized");
        }

        return _engine;
    }

    internal bool CheckTextFieldExisting(string textId)
    {
        return _textFieldManager.Has(textId);
    }

    private TextFieldWrapper CreateTextField(TextFieldInfo textFieldInfo)
    {
        var message = BuildTextFieldInfoMessage(textFieldInfo);
        // The script must already define parseAndCreateTextField; the JS object it returns is kept
        // inside the wrapper.
        dynamic arg = GetEngine().Script.parseAndCreateTextField(message);
        TextFieldWrapper textFieldWrapper = new TextFieldWrapper(arg);
        // Add replaces any cached wrapper for the same ID without moving that ID in the eviction
        // order.
        _textFieldManager.Add(textFieldInfo.TextId, textFieldWrapper);
        return textFieldWrapper;
    }

    internal TextFieldWrapper? GetTextField(string textId)
    {
        return _textFieldManager.Get(textId);
    }

    internal void UpdateTextField(TextFieldInfo textFieldInfo)
    {
        var message = BuildTextFieldInfoMessage(textFieldInfo);
        try
        {
            var txt = _textFieldManager.Get(textFieldInfo.TextId);
            // A missing cache entry and a wrapper whose TextField is null are both treated as not
            // found, and nothing is created.
            if (txt?.TextField == null)
            {
                Logger.Error("Failed to update text field: " + textFieldInfo.TextId + " - TextField not found");
                return;
            }

            // This will NOT create a new object; it updates the existing JS one
            GetEngine().Script.updateTextField(txt.TextField, message);
        }
        catch (Exception e)
        {
            Logger.Error(e, "Error updating text field: " + textFieldInfo.TextId);
        }
    }

    /// <summary>
    /// If the text field already exists - update it, if not - create it new
    /// </summary>
    /// <param name="textFieldInfo">NewText</param>
    /// <returns>Updated or newly added TextField</returns>
    internal TextFieldWrapper GetOrCreateTextField(TextFieldInfo textFieldInfo)
    {
        // Lookup or update exceptions are only logged at debug level and fall through to creation,
        // so a failed update leaves a new wrapper replacing the cached one.
        try
        {
            var existingTextField = _textFieldManager.Get(textFieldInfo.TextId);
            if (existingTextField?.TextField != null)
            {
                GetEngine().Script.updateTextField(
                    existingTextField.TextField,
                    BuildTextFieldInfoMessage(textFieldInfo));
                return existingTextField;
            }

            Logger.Debug($"TextField not found or null for ID: {textFieldInfo.TextId}, creating new");
        }
        catch (Exception e)
        {
            Logger.Debug(e, "Error accessing text field: " + textFieldInfo.TextId);
        }

        return CreateTextField(textFieldInfo);
    }

    internal int GetTextFieldCount()
    {
        return _textFieldManager.Count;
    }

    internal void SetIgnoreRule(string textId, string ruleId, string phrase)
    {
        // GetTextField returns null for an evicted or unknown ID, and then this call throws.
        GetTextField(textId)!.IgnoreRule(ruleId, phrase);
    }

    internal void AddToDictionary(string textId, string phrase)
    {
        GetTextField(textId)!.AddToDictionary(phrase);
    }

    internal void IgnoreWord(string textId, string phrase)
    {
        GetTextField(textId)!.IgnoreWord(phrase);
    }

    internal static string BuildTextFieldInfoMessage(TextFieldInfo textFieldInfo)
    {
        // textId falls back to an empty string while TextField carries the raw ID; for example,
        // IsPickyMode false sends pickyMode as "hidden-picky".
        var data = new
        {
            textId = textFieldInfo.TextId ?? string.Empty,
            TextField = textFieldInfo.TextId,
            textFieldInfo.User,
            textFieldInfo.IsPremium,
            textFieldInfo.PreferredLanguages,
            motherTongue = textFieldInfo.MotherTongue.Code,
            pickyMode = textFieldInfo.IsPickyMode ? "picky" : "hidden-picky",
            languageVariant =
                TransformLanguageVariants(textFieldInfo.LanguageVariantEnglish, textFieldInfo.LanguageVariantGerman,
                    textFieldInfo.LanguageVariantCatalan, textFieldInfo.LanguageVariantPortuguese),
            textFieldInfo.IsLanguageForced
        };
        return JsonConvert.SerializeObject(data);
    }

    internal static CoreLanguageVariants TransformLanguageVariants(string en, string de, string ca, string pt)
    {
        return new CoreLanguageVariants
        {
            en = en,
            de = de,
            ca = ca,
            pt = pt
        };
    }

    /// <summary>
    /// Clears entries and eviction order together, so the next GetOrCreateTextField for any ID
    /// creates a new object.
    /// </summary>
    internal void ResetTextFields()
    {
        _textFieldManager.Reset();
    }
}
