using UnityEngine;

/// <summary>
/// A fighter's health, on the fighter's parent and on "HERO". An enemy that falls counts toward
/// MainConfig.deathNum and is removed; the hero's fall ends the fight, except that the first fall
/// in story mode brings the revive offer "reviveHero" when the scene holds it.
/// </summary>
public class Stats : MonoBehaviour
{
    public float hp = 100;
    public float maxHp = 100;

    bool fallen = false;
    bool reviveOffered = false;

    // direction is the side the blow comes from.
    public void DoDamage(float damage, int direction)
    {
        if (fallen)
        {
            return;
        }
        hp -= damage;
        if (hp > 0)
        {
            return;
        }
        MainConfig mainConfig = GameObject.Find("_MainConfig").GetComponent<MainConfig>();
        if (gameObject.name != "HERO")
        {
            fallen = true;
            mainConfig.deathNum++;
            Destroy(gameObject);
        }
        else if (mainConfig.StoryMode && !reviveOffered && GameObject.Find("reviveHero"))
        {
            // The offer is brought in front of the camera as PauseStart does with the pause menu.
            reviveOffered = true;
            Time.timeScale = 0;
            GameObject.Find("reviveHero").transform.parent = Camera.main.transform;
            GameObject.Find("reviveHero").transform.localPosition = Vector3.zero;
        }
        else
        {
            fallen = true;
            mainConfig.Defeat();
        }
    }

    public void Revive()
    {
        hp = maxHp;
    }
}
