/// <summary>
/// Pairs a RewardType with an amount; the empty constructor leaves amount at 0.
/// </summary>
public class Reward
{
    public RewardType rewardType;
    public int amount;

    public Reward()
    {
    }

    public Reward(RewardType rewardType, int amount)
    {
        this.rewardType = rewardType;
        this.amount = amount;
    }
}
