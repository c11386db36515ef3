/*
 * Wraps an HTTP status code and a response body as a fetch-style response object for scripts, with
 * text, json, ok and status members.
 */
using NLog;
using System.Net;
using DraleDex.Common;

namespace DraleDex.CoreChecker.EnvironmentFunctionality;

public class FetchResponse
{
    private readonly HttpStatusCode? _statusCode;
    private readonly string _result;
    private readonly JsonParse _parse;
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    public FetchResponse(HttpStatusCode? statusCode, string result, JsonParse parse = null)
    {
        _statusCode = statusCode;
        _result = result;
        _parse = parse;
    }

    public Task<string> text()
    {
        return Task.FromResult(_result ?? string.Empty);
    }

    public object json()
    {
        // A body that starts with "<!", such as an HTML doctype, is treated as non-JSON. Such
        // bodies and empty bodies are logged and parsed as {} instead.
        if (!string.IsNullOrEmpty(_result) && !_result.StartsWith("<!"))
        {
            return _parse?.Invoke(_result) ?? new { };
        }

        Logger.Trace("Fetch result should be parsed, but it is not a valid JSON: [" + _result + "]");

        return _parse?.Invoke("{}") ?? new { };
    }

    /// <summary>
    /// ok is true only for codes 200 to 299, so 404 gives false. status is 0 when no code was set.
    /// </summary>
    public bool ok => _statusCode.HasValue && (int)_statusCode.Value >= 200 && (int)_statusCode.Value <= 299;
    public int status => (int?)_statusCode ?? 0;
}
