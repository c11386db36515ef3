/*
 * Holds one shared UETSdk built by Initialize from the Constants values, and TrackGoal forwards
 * goals to it. Both methods log exceptions instead of throwing them.
 */
using System;
using NLog;
using Microsoft.BingAds.UETSdk;

namespace Galvavio.UET;

public static class UET
{
  private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
  /// <summary>
  /// Stays null until Initialize succeeds, and TrackGoal then does nothing rather than fail.
  /// </summary>
  private static UETSdk? _sdk;

  public static void Initialize()
  {
    try
    {
      // Calling Initialize again replaces the existing instance.
      _sdk = new UETSdk(
        Constants.UET_SDK_QB_REGISTRY_NAME,
        Constants.UET_SDK_QB_STORE_ID,
        Constants.UET_SDK_QB_TAG);
    }
    catch (Exception ex)
    {
      Logger.Error(ex, "Failed to initialize UET SDK");
    }
  }

  /// <summary>
  /// Let Bing ads track events
  /// </summary>
  public static void TrackGoal(string action, string label = "", string category = "", double revenue = 0,
    string currencyCode = "USD")
  {
    try
    {
      _sdk?.TrackGoal(action, label, category, revenue, currencyCode);
    }
    catch (Exception ex)
    {
      Logger.Error(ex, "UET - Failed to track goal");
    }
  }
}
