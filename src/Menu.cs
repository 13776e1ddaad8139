using UnityEngine;

/// <summary>
/// The main menu. SetGoldGem adds to the gold and gems kept in PlayerPrefs "gold" and "gem".
/// </summary>
public class Menu : MonoBehaviour
{
    public void SetGoldGem(int gold, int gem)
    {
        PlayerPrefs.SetInt("gold", PlayerPrefs.GetInt("gold") + gold);
        PlayerPrefs.SetInt("gem", PlayerPrefs.GetInt("gem") + gem);
    }
}
