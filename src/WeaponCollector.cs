using UnityEngine;

/// <summary>
/// The weapon prefabs that MainConfig.ReviveWEA draws from.
/// </summary>
public class WeaponCollector : MonoBehaviour
{
    public GameObject[] Weapons;
}
