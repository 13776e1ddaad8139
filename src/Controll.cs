using UnityEngine;

/// <summary>
/// The fighter's control. It stays switched off from the scene's start until MainConfig starts the
/// fight.
/// </summary>
public class Controll : MonoBehaviour
{
    void Awake()
    {
        enabled = false;
    }

    public void StartFight()
    {
        enabled = true;
    }
}
