using System.Net;
using System.Text.Json;
using DraleDex.Common;
using DraleDex.CoreChecker.EnvironmentFunctionality;
using DraleDex.Tests.Doubles;

namespace DraleDex.Tests.CoreChecker;

public class FetchServiceTests
{
    private readonly StubHandler _handler = new(_ => StubHandler.Json("{}"));

    private Task<FetchResponse> Fetch(Dictionary<string, object>? init)
    {
        var service = new FetchService(new StubHttpClientFactory(_handler)) { Stringify = o => JsonSerializer.Serialize(o) };
        return service.FetchAsync("http://127.0.0.1/v2/check", init);
    }

    private static Dictionary<string, object> Init(string method, object? body = null) => new()
    {
        ["method"] = method,
        ["body"] = body!,
        ["headers"] = new Dictionary<string, string> { ["Authorization"] = "Bearer t", ["X-Core-Version"] = "1" }
    };

    [Fact]
    public async Task GetAndOtherVerbsSendTheirVerbAndRequestHeaders()
    {
        await Fetch(Init("get"));
        await Fetch(Init("put"));
        await Fetch(new Dictionary<string, object> { ["headers"] = new Dictionary<string, string> { ["Authorization"] = "Bearer t" } });

        Assert.Equal("Bearer t", _handler.Requests[0].Request.Headers.Authorization!.ToString());
        Assert.Equal(HttpMethod.Put, _handler.Requests[1].Request.Method);
        Assert.Equal("Bearer t", _handler.Requests[1].Request.Headers.Authorization!.ToString());
        Assert.Equal((HttpMethod.Get, "Bearer t"), (_handler.Requests[2].Request.Method, _handler.Requests[2].Request.Headers.Authorization!.ToString()));
    }

    [Fact]
    public async Task PostAndPatchSendAStringBodyAsJsonWithEachHeaderOnceAndSearchParamsAsAForm()
    {
        var form = new UrlSearchParams();
        form.set("text", "a b");

        await Fetch(Init("POST", "{\"text\":\"a\"}"));
        await Fetch(Init("post", form));
        await Fetch(Init("patch", "{}"));

        var (json, jsonBody) = _handler.Requests[0];
        Assert.Equal(("POST", "{\"text\":\"a\"}", "application/json"), (json.Method.Method, jsonBody, json.Content!.Headers.ContentType!.MediaType));
        Assert.Equal("1", json.Content.Headers.GetValues("X-Core-Version").Single());
        Assert.Equal("Bearer t", json.Headers.Authorization!.ToString());
        Assert.False(json.Headers.Contains("X-Core-Version"));
        Assert.Equal(("text=a+b", "application/x-www-form-urlencoded"), (_handler.Requests[1].Body, _handler.Requests[1].Request.Content!.Headers.ContentType!.MediaType));
        Assert.Equal(HttpMethod.Patch, _handler.Requests[2].Request.Method);
    }

    [Fact]
    public void Json_ParsesTheReply_AndFallsBackToAnEmptyObjectForEmptyOrHtmlReplies()
    {
        var parsed = new List<string>();
        JsonParse parse = s => { parsed.Add(s); return s; };

        new FetchResponse(HttpStatusCode.OK, "{\"a\":1}", parse).json();
        new FetchResponse(HttpStatusCode.OK, "", parse).json();
        new FetchResponse(HttpStatusCode.BadGateway, "<!DOCTYPE html>", parse).json();
        Assert.Equal(["{\"a\":1}", "{}", "{}"], parsed);
        Assert.True(new FetchResponse(HttpStatusCode.NoContent, "", parse).ok);
    }
}
