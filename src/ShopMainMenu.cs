using UnityEngine;

/// <summary>
/// The shop. Refresh draws a weapon index for each offer slot and keeps it in PlayerPrefs
/// ("shopOffer0" and on), so the shop shows the same offers until the next refresh.
/// </summary>
public class ShopMainMenu : MonoBehaviour
{
    public int offerCount = 3;
    public int weaponCount = 24;

    public void Refresh()
    {
        for (int i = 0; i < offerCount; i++)
        {
            PlayerPrefs.SetInt("shopOffer" + i, Random.Range(0, weaponCount));
        }
    }
}
