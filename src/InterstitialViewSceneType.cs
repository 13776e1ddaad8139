/// <summary>
/// Interstitial slot keys, as SDKManager.Start registers them.
/// </summary>
public enum InterstitialViewSceneType
{
    MENU = 1001,
    PASSLEVEL = 1002
}
