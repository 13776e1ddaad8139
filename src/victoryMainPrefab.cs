using UnityEngine;

/// <summary>
/// On an end screen: resurces is the screen's child that carries GetResources.
/// </summary>
public class victoryMainPrefab : MonoBehaviour
{
    public GameObject resurces;
}
