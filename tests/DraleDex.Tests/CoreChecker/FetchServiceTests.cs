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

    [Theory]
    [InlineData("POST", "POST")]
    [InlineData("patch", "PATCH")]
    public async Task TheMethodPicksTheVerbAndOtherVerbsBecomeGet(string method, string verb)
    {
        await Fetch(Init(method, "{}"));

        Assert.Equal(verb, _handler.Requests.Single().Request.Method.Method);
    }

    [Fact]
    public async Task GetSendsRequestHeadersButAPlainGetSendsNone()
    {
        await Fetch(Init("get"));
        await Fetch(Init("put"));
        await Fetch(null);

        Assert.Equal("Bearer t", _handler.Requests[0].Request.Headers.Authorization!.ToString());
        Assert.All(_handler.Requests.Skip(1), r => Assert.Empty(r.Request.Headers));
    }

    [Fact]
    public async Task PostSendsAStringBodyAsJsonWithContentHeadersOnlyAndSearchParamsAsAForm()
    {
        var form = new UrlSearchParams();
        form.set("text", "a b");

        await Fetch(Init("post", "{\"text\":\"a\"}"));
        await Fetch(Init("post", form));

        var (json, jsonBody) = _handler.Requests[0];
        Assert.Equal(("{\"text\":\"a\"}", "application/json"), (jsonBody, json.Content!.Headers.ContentType!.MediaType));
        Assert.Equal("1", json.Content.Headers.GetValues("X-Core-Version").Single());
        Assert.Null(json.Headers.Authorization);
        Assert.Equal(("text=a+b", "application/x-www-form-urlencoded"), (_handler.Requests[1].Body, _handler.Requests[1].Request.Content!.Headers.ContentType!.MediaType));
    }

    [Fact]
    public void ResponseIsOkOnlyFor200AndJsonFallsBackToAnEmptyObject()
    {
        var parsed = new List<string>();
        JsonParse parse = s => { parsed.Add(s); return s; };

        Assert.Equal((false, 201), (new FetchResponse(HttpStatusCode.Created, "").ok, new FetchResponse(HttpStatusCode.Created, "").status));
        Assert.Equal((false, 0), (new FetchResponse(null, "").ok, new FetchResponse(null, "").status));
        Assert.True(new FetchResponse(HttpStatusCode.OK, "").ok);
        new FetchResponse(HttpStatusCode.OK, "{\"a\":1}", parse).json();
        new FetchResponse(HttpStatusCode.OK, "", parse).json();
        new FetchResponse(HttpStatusCode.BadGateway, "<!DOCTYPE html>", parse).json();
        Assert.Equal(["{\"a\":1}", "{}", "{}"], parsed);
    }
}
