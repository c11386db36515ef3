using System.Net;
using DraleDex.Common.Models.CoreServices.Paraphrasing;
using DraleDex.Tests.Doubles;
using Galvavio.CoreServices;
using Galvavio.CoreServices.Helpers;
using Galvavio.CoreServices.Paraphrasing;
using static DraleDex.Common.Constants;

namespace DraleDex.Tests.Services;

public class CoreServicesTests
{
    private static readonly ParaphraseRequest Request = new() { Text = "It is big.", ModeId = 1, SourceLanguage = "en", Dialect = "US" };

    [Fact]
    public async Task SidebarParaphrase_PostsToTheModePathAndKeepsEveryDistinctAlternative()
    {
        var handler = new StubHandler(_ => StubHandler.Json(
            "{\"data\":[{\"sent\":\"It is big.\",\"modelID\":\"m1\",\"paras_2\":[{\"alt\":\"It is large.\"},{\"alt\":\"It's big.\"},{\"alt\":\"It is large.\"}]}]}"));
        var factory = new StubHttpClientFactory(handler);

        var result = await new SidebarParaphraserService(new ParaphrasingApiClient(factory)).ParaphraseAsync(Request);

        Assert.Equal(["CoreServices"], factory.Names);
        Assert.Equal("/paraphraser/single-paraphrase/1", handler.Requests[0].Request.RequestUri!.AbsolutePath);
        Assert.Contains("\"text\":\"It is big.\"", handler.Requests[0].Body);
        Assert.True(result.IsSuccess);
        Assert.Equal(["It is large.", "It's big."], result.Alternatives);
        Assert.Equal("It is large.", result.ParaphrasedText);
        Assert.Equal("m1", result.ModelId);
    }

    [Fact]
    public async Task SidebarParaphrase_ReportsTimeoutFor408AndClientTimeout_AndThrowsOnCancel()
    {
        var on408 = new ParaphrasingApiClient(new StubHttpClientFactory(new StubHandler(_ => new HttpResponseMessage(HttpStatusCode.RequestTimeout))));
        var slow = new ParaphrasingApiClient(new StubHttpClientFactory(new StubHandler(_ => throw new TaskCanceledException())));

        Assert.Equal(ApiResults.Timeout, (await new SidebarParaphraserService(on408).ParaphraseAsync(Request)).Status);
        Assert.Equal(ApiResults.Timeout, (await new SidebarParaphraserService(slow).ParaphraseAsync(Request)).Status);
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
            on408.ParaphraseAsync("It is big.", "en", 1, "US", new CancellationToken(canceled: true)));
    }

    [Fact]
    public async Task Translate_ReadsTheReplyIntoTheTranslation_AndAServerTimeOutIsATimeout()
    {
        const string reply = "{\"data\":{\"translatedSentences\":[{\"text\":\"Hallo.\",\"translation\":\"Hello.\"}],\"timedOut\":false}}";
        var handler = new StubHandler(_ => StubHandler.Json(reply));
        var factory = new StubHttpClientFactory(handler);
        var timedOutHandler = new StubHandler(_ => StubHandler.Json(reply.Replace("false", "true")));

        var ok = await new TranslationService(factory).TranslateAsync("Hallo.", "de", "en");
        var timedOut = await new TranslationService(new StubHttpClientFactory(timedOutHandler)).TranslateAsync("Hallo.", "de", "en");

        Assert.Equal(["CoreServices"], factory.Names);
        Assert.Equal("/translator/translate", handler.Requests[0].Request.RequestUri!.AbsolutePath);
        Assert.Equal("{\"text\":\"Hallo.\",\"sourceLang\":\"de\",\"targetLang\":\"en\"}", handler.Requests[0].Body);
        Assert.Equal((ApiResults.Ok, "Hello."), (ok.Result, ok.Data!.TranslatedSentences.Single().Translation));
        Assert.Equal(ApiResults.RequestTimeoutOccurred, timedOut.Result);
        Assert.Null(timedOut.Data);
    }

    [Fact]
    public async Task DetectLanguage_ReadsTheLanguage_AndReports408AndTimeoutAsRequestTimeout()
    {
        var handler = new StubHandler(_ => StubHandler.Json("{\"data\":{\"language\":\"de\",\"score\":0.9},\"status\":200}"));
        var ok = await new LanguageDetectionService(new StubHttpClientFactory(handler)).DetectLanguageAsync("Das ist gut");
        var on408 = await new LanguageDetectionService(new StubHttpClientFactory(new StubHandler(_ => new HttpResponseMessage(HttpStatusCode.RequestTimeout)))).DetectLanguageAsync("x");
        var slow = await new LanguageDetectionService(new StubHttpClientFactory(new StubHandler(_ => throw new TaskCanceledException()))).DetectLanguageAsync("x");

        Assert.Equal(("de", ApiResults.Ok), (ok.Language, ok.Status));
        Assert.Equal("/utils/detect-language", handler.Requests[0].Request.RequestUri!.AbsolutePath);
        Assert.Equal("{\"Text\":\"Das ist gut\"}", handler.Requests[0].Body);
        Assert.Equal(ApiResults.RequestTimeoutOccurred, on408.Status);
        Assert.Equal(ApiResults.RequestTimeoutOccurred, slow.Status);
    }
}
