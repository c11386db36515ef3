/*
 * Holds the registry name, store id and tag passed to the UET SDK.
 */
namespace Galvavio.UET;

public static class Constants
{
  public const string UET_SDK_QB_REGISTRY_NAME = "Galvavio";
  public const string UET_SDK_QB_STORE_ID = "STORE_ID_PLACEHOLDER";
  public const long UET_SDK_QB_TAG = 0;
}
