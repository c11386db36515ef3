// Stand-in for the Bing Ads UET SDK (an ad-tracking service that can't be had here).
// It sends nothing anywhere: it only logs the goals the program would report.
using NLog;

namespace Microsoft.BingAds.UETSdk;

public class UETSdk
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private readonly string _registryName;
    private readonly string _storeId;
    private readonly long _tag;

    public UETSdk(string registryName, string storeId, long tag)
    {
        _registryName = registryName;
        _storeId = storeId;
        _tag = tag;
    }

    public void TrackGoal(string action, string label, string category, double revenue, string currencyCode)
    {
        Logger.Info($"UET goal (not sent, stand-in) {_registryName}/{_storeId}/{_tag}: {action} {label} {category} {revenue} {currencyCode}");
    }
}
