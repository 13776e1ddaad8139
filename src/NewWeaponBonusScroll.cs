using UnityEngine;

/// <summary>
/// On the scroll chest dialog: the end screen that shows once the chest is closed.
/// </summary>
public class NewWeaponBonusScroll : MonoBehaviour
{
    public GameObject endLevelPref;
}
