using UnityEngine;

/// <summary>
/// Works out a result's reward, shows it on the object's TextMesh where it has one, and credits
/// it. SetResource credits the same reward again on each call. Gold is kept in PlayerPrefs
/// "gold", gems in "gem".
/// </summary>
public class GetResources : MonoBehaviour
{
    public const int StoryGoldPerLevel = 100;
    public const int StoryGem = 5;
    public const int StoryDefeatGoldPerLevel = 20;
    public const int MultiplayerWinGold = 300;
    public const int MultiplayerWinGem = 3;
    public const int MultiplayerLoseGold = 100;
    public const int SurvivalGoldPerKill = 30;
    public const int DailyRewardGold = 500;
    public const int DailyRewardGem = 10;

    int gold;
    int gem;

    public void StoryModeRes()
    {
        // Victory has already advanced StoryLevel, so the level just beaten is one less.
        Reward(StoryGoldPerLevel * (int.Parse(PlayerPrefs.GetString("StoryLevel")) - 1), StoryGem);
    }

    public void StoryModeResDefeat()
    {
        Reward(StoryDefeatGoldPerLevel * int.Parse(PlayerPrefs.GetString("StoryLevel")), 0);
    }

    // result is 1 for a win and 2 for a loss.
    public void MultiplayerModeRes(int result)
    {
        if (result == 1)
        {
            Reward(MultiplayerWinGold, MultiplayerWinGem);
        }
        else
        {
            Reward(MultiplayerLoseGold, 0);
        }
    }

    public void SurvivalModeRes(int kills)
    {
        Reward(SurvivalGoldPerKill * kills, 0);
    }

    public void DailyReward()
    {
        Reward(DailyRewardGold, DailyRewardGem);
    }

    public void SetResource()
    {
        PlayerPrefs.SetInt("gold", PlayerPrefs.GetInt("gold") + gold);
        PlayerPrefs.SetInt("gem", PlayerPrefs.GetInt("gem") + gem);
    }

    void Reward(int newGold, int newGem)
    {
        gold = newGold;
        gem = newGem;
        if (GetComponent<TextMesh>())
        {
            GetComponent<TextMesh>().text = "+" + gold + "  +" + gem;
        }
        SetResource();
    }
}
