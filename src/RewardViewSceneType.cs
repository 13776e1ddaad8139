/// <summary>
/// Full video slot keys (Type 4), as SDKManager.Start registers them.
/// </summary>
public enum RewardViewSceneType
{
    RESTART = 2001
}
