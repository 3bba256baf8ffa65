/*
 * Holds a login reply: a token, a data string, a list of bonuses and a giftAfter number.
 * BonusResponse describes one bonus and is either built empty or built from a Bonus and its
 * Reward.
 */
using System.Collections.Generic;
using UnityEngine;

public class LoginToken
{
    public string loginToken;
    public string data;
    public List<BonusResponse> bonuses;
    public float giftAfter;

    public LoginToken()
    {
    }

    public override string ToString()
    {
        return string.Format("LoginToken: {0}, Data: {1}", loginToken, data);
    }
}

public class BonusResponse
{
    public BonusType bonusType;
    public RewardType rewardType;
    public bool completed;
    public int amount;
    public string name;
    public int day;

    public BonusResponse()
    {
    }

    /// <summary>
    /// Marks the bonus completed and takes its name from bonusId; day stays 0 unless the
    /// three-argument form sets it.
    /// </summary>
    public BonusResponse(Bonus bonus, Reward reward)
    {
        amount = reward.amount;
        bonusType = bonus.bonusType;
        completed = true;
        name = bonus.bonusId;
        rewardType = reward.rewardType;
    }

    public BonusResponse(Bonus bonus, Reward reward, int day) : this(bonus, reward)
    {
        this.day = day;
    }

    public override string ToString()
    {
        return string.Format("BonusType: {0}, RewardType: {1}, Completed: {2}, Amount: {3}, Name: {4}, Day: {5}",
            bonusType, rewardType, completed, amount, name, day);
    }
}
