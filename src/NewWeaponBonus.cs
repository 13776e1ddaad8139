using UnityEngine;

/// <summary>
/// On the chest dialog: the end screen that shows once the chest is closed.
/// </summary>
public class NewWeaponBonus : MonoBehaviour
{
    public GameObject endLevelPref;
}
