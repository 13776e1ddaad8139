/// <summary>
/// Reward video slot keys (Type 5), as SDKManager.Start registers them.
/// </summary>
public enum VideoViewSceneType
{
    WIN_MULTIPLE_GET_RESOURCES = 3001
}
