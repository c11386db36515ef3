using DraleDex.Common.WebView;

namespace DraleDex.Tests.ViewModels;

public class ExternalUrlRouterTests
{
    private const string BaseUrl = "https://writing-assistant.example/";
    private static readonly List<string> AllowedRoutes = ["https://app.writing-assistant.example/ai-chat"];

    private static ExternalUrlDecision Route(string url) =>
        ExternalUrlRouter.Route(url, AllowedRoutes, ExternalUrlMatchMode.Exact, BaseUrl);

    [Fact]
    public void ChatLinks_GoToPremium_Login_OrTheBrowser_TheChatItselfStays_AndUnreadableOnesAreBlocked()
    {
        var premium = Route("https://writing-assistant.example/premium?product=windows-app-active&referrer=chat-limit&coupon=SAVE10");
        Assert.Equal((ExternalUrlAction.OpenPremium, "chat-limit", "SAVE10"), (premium.Action, premium.Referrer, premium.Coupon));

        Assert.Equal(ExternalUrlAction.OpenLogin, Route("https://writing-assistant.example/desktop/login?context=windows").Action);
        Assert.Equal(ExternalUrlAction.AllowNavigation, Route("https://app.writing-assistant.example/ai-chat?theme=dark").Action);

        var external = Route("https://docs.example.org/grammar");
        Assert.Equal((ExternalUrlAction.OpenExternally, "https://docs.example.org/grammar"), (external.Action, external.ExternalUrl));

        var broken = Route("https://[broken");
        Assert.Equal(ExternalUrlAction.Block, broken.Action);
        Assert.NotNull(broken.Error);
    }
}
