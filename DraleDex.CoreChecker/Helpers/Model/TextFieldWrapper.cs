/*
 * Wraps a dynamic script-side text field object and passes checking, rule ignoring, dictionary
 * changes and text updates on to its script methods. Member calls on the wrapped object are
 * resolved at run time, so a missing script member fails only when it is called.
 */
using Microsoft.ClearScript;
using Newtonsoft.Json;
using Exception = System.Exception;

namespace DraleDex.CoreChecker.Helpers.Model;

internal class TextFieldWrapper
{
    private readonly dynamic _textField;

    public object TextField => _textField;

    public TextFieldWrapper(object textField)
    {
        _textField = textField;
    }

    public string GetInstanceId()
    {
        if (!DynamicTool.HasProperty(_textField, "instanceId"))
            throw new Exception("TextField does not have an instanceId property");

        return _textField.instanceId;
    }

    public Task<object> Check()
    {
        return _textField.check();
    }

    /// <summary>
    /// The rule is serialized and then parsed with the engine's own JSON.parse, so the script
    /// receives a native object. sentenceId is always "*".
    /// </summary>
    public void IgnoreRule(string ruleId, string phrase)
    {
        var rule = new {
            ruleId = ruleId,
            sentenceId = "*",
            phrase = phrase
        };

        var json = JsonConvert.SerializeObject(rule);

        _textField.ignoreRule(((ScriptEngine)TextFieldAdapterHelper.GetEngine()).Script.JSON.parse(json));
    }

    public void AddToDictionary(string phrase)
    {
        _textField.addToDictionary(phrase);
    }

    public void IgnoreWord(string phrase)
    {
        _textField.ignoreWord(phrase);
    }

    public void SetText(string phrase)
    {
        ((ScriptEngine)TextFieldAdapterHelper.GetEngine()).Script.setTextFieldText(_textField, phrase);
    }

    public object GetErrors()
    {
        return _textField.getErrors();
    }

    /// <summary>
    /// Returns the CLR type of the wrapped object, not a script-side type.
    /// </summary>
    public Type GetElementType()
    {
        return _textField.GetType();
    }
}
