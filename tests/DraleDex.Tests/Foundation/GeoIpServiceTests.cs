using System.Net;
using DraleDex.GeoIP;
using DraleDex.Tests.Doubles;

namespace DraleDex.Tests.Foundation;

public class GeoIpServiceTests
{
    [Fact]
    public void GetGeoIp_ReadsCountryAndLanguagesFromTheNamedClient()
    {
        var handler = new StubHandler(_ => StubHandler.Json("{\"geoIpCountry\":\"DE\",\"geoIpLanguages\":[\"de\",\"en\"]}"));
        var factory = new StubHttpClientFactory(handler);

        var info = new GeoIpService(factory).GetGeoIp();

        Assert.Equal(["GeoIp"], factory.Names);
        Assert.NotNull(info);
        Assert.Equal("DE", info.GeoIpCountry);
        Assert.Equal(["de", "en"], info.GeoIpLanguages);
        Assert.Equal("Germany", info.GeoIpCountryName);
        Assert.True(info.IsEUCountry);
    }

    [Fact]
    public void GetGeoIp_GivesNullWhenTheRequestFails()
    {
        var failing = new GeoIpService(new StubHttpClientFactory(new StubHandler(_ => new HttpResponseMessage(HttpStatusCode.BadGateway))));
        var throwing = new GeoIpService(new StubHttpClientFactory(new StubHandler(_ => throw new HttpRequestException("offline"))));

        Assert.Null(failing.GetGeoIp());
        Assert.Null(throwing.GetGeoIp());
    }
}
