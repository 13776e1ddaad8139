/// <summary>
/// The banner slot key (Type 2), as SDKManager.Start registers it.
/// </summary>
public enum GameCompleteType
{
    COMPLETE = 201
}
