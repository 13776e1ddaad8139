using UnityEngine;

/// <summary>
/// The prize wheel. DoSpin draws one sector and grants its prize through the "Menu" object.
/// </summary>
public class Spin : MonoBehaviour
{
    // Each sector gives the gold or the gems at its index.
    static readonly int[] sectorGold = { 500, 0, 1000, 0, 2000, 0, 5000, 0 };
    static readonly int[] sectorGem = { 0, 10, 0, 20, 0, 50, 0, 100 };

    public void DoSpin()
    {
        int sector = Random.Range(0, sectorGold.Length);
        GameObject.Find("Menu").GetComponent<Menu>().SetGoldGem(sectorGold[sector], sectorGem[sector]);
    }
}
