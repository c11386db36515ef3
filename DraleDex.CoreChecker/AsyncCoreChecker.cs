using DraleDex.AppSettings;
using DraleDex.Common;
using DraleDex.Common.Models.Controller;
using DraleDex.Common.Models.CoreChecker;
using DraleDex.Common.Models.CoreChecker.Exception;
using DraleDex.CoreChecker.EnvironmentFunctionality;
using DraleDex.CoreChecker.Helpers;
using DraleDex.CoreChecker.Helpers.Model;
using DraleDex.CoreChecker.Scripts;
using Microsoft.ClearScript;
using Microsoft.ClearScript.V8;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;

namespace DraleDex.CoreChecker;

/// <summary>
/// Owns the one V8 engine that runs the grammar core (the Galvavio core for that brand) with the adapters around it
/// </summary>
public class AsyncCoreChecker : IAsyncCoreChecker
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Environment variable that points the core at another API address (e.g. the local stand-in); unset, the core's own address stays
    /// </summary>
    public const string ApiUrlVariable = "DRALEDEX_CORE_API_URL";

    private readonly V8ScriptEngine _engine;
    private readonly TextFieldAdapterHelper _textFieldAdapterHelper;
    private readonly Func<Common.Models.LoginUser> _loginUser;

    public AsyncCoreChecker(FetchService fetchService, IAppSettings appSettings) : this(fetchService, appSettings.GetLoginUser, Flags.IsGalvavio)
    {
    }

    internal AsyncCoreChecker(FetchService fetchService, Func<Common.Models.LoginUser> loginUser, bool enableQb)
    {
        _loginUser = loginUser;
        _engine = new V8ScriptEngine(V8ScriptEngineFlags.EnableTaskPromiseConversion);
        fetchService.Parse = content => _engine.Script.JSON.parse(content);
        fetchService.Stringify = content => _engine.Script.JSON.stringify(content);

        _engine.AddHostObject("FetchService", fetchService);
        _engine.AddHostType("console", typeof(ConsoleHandler));
        _engine.AddHostObject("_setTimeout", new Action<ScriptObject, int>(DelayedExecution.SetTimeout));
        _engine.AddHostType("Catch", typeof(Catch));
        _engine.AddHostType("URLSearchParams", typeof(UrlSearchParams));
        _engine.Execute(DelayedExecution.TimeoutScript);
        _engine.Execute(DelayedExecution.OnError());
        _engine.Execute(DelayedExecution.ErrorToStringOverride());

        _engine.Execute(ScriptProvider.ReadPolyfillsScript());
        _engine.Execute(enableQb ? ScriptProvider.ReadQbGcCore() : ScriptProvider.ReadLtCoreScript());
        _engine.Execute(ScriptProvider.ReadAdapterScript());
        _engine.Execute(ScriptProvider.ReadTextFieldAdapterScript());
        _engine.Execute(ScriptProvider.ReadParaphrasingAdapter());
        var config = enableQb
            ? JsonConvert.SerializeObject(new GalvavioConfig())
            : JsonConvert.SerializeObject(new { apiUrl = Environment.GetEnvironmentVariable(ApiUrlVariable) });
        _engine.Script.initializeCore(config);

        _textFieldAdapterHelper = new TextFieldAdapterHelper(_engine, enableQb);
        Logger.Debug($"Core checker initialized (Galvavio core: {enableQb})");
    }

    public async Task<TextCoreCheckResult> CheckTextAsync(TextFieldInfo textFieldInfo, string text)
    {
        try
        {
            var textField = _textFieldAdapterHelper.GetOrCreateTextField(textFieldInfo);
            textField.SetText(text);
            var result = JObject.Parse((string)_engine.Script.JSON.stringify(await textField.Check()));
            var errors = result.ToObject<ErrorResponse>();
            var shown = errors.Errors.Concat(errors.RecommendationErrors).Select(error => new MainError(error)).ToList();

            return new TextCoreCheckResult
            {
                AllTextFieldErrors = shown,
                TotalCount = shown.Count,
                IsSuccessful = true,
                DetectedLanguage = result["language"]?.ToObject<Language>(),
                SentenceRanges = result["sentenceRanges"]?.ToObject<List<SentenceRange>>() ?? new()
            };
        }
        catch (Exception e)
        {
            Logger.Error(e, "Check failed for text field: " + textFieldInfo.TextId);
            return new TextCoreCheckResult { IsSuccessful = false };
        }
    }

    public void IgnoreRule(string textId, string ruleId, string phrase)
    {
        _textFieldAdapterHelper.SetIgnoreRule(textId, ruleId, phrase);
    }

    public void AddToDictionary(string textId, string phrase)
    {
        _textFieldAdapterHelper.AddToDictionary(textId, phrase);
    }

    public async Task<ParaphrasingResult> ParaphraseAsync(string text, string language, ParaphrasingCommand command)
    {
        var result = await Await((Task<object>)_engine.Script.paraphrase(text, language, command.ToString()));
        return JsonConvert.DeserializeObject<ParaphrasingResult>((string)_engine.Script.JSON.stringify(result));
    }

    public async Task<bool> CheckForPaidSubscriptionAsync()
    {
        var loginUser = _loginUser();
        var user = new User { Email = loginUser.UserName, Token = loginUser.IdToken };
        return await Await((Task<object>)_engine.Script.checkForPaidSubscription(JsonConvert.SerializeObject(user))) is true;
    }

    /// <summary>
    /// A rejection handled by Catch arrives wrapped in script engine exceptions: the caller gets the RejectedException itself
    /// </summary>
    private static async Task<object> Await(Task<object> promise)
    {
        try
        {
            return await promise;
        }
        catch (Exception e)
        {
            for (var inner = e; inner != null; inner = inner.InnerException)
            {
                if (inner is RejectedException rejected)
                {
                    throw rejected;
                }
            }
            throw;
        }
    }
}
