/// <summary>
/// Pairs a bonus id with its BonusType; the empty constructor leaves bonusId null.
/// </summary>
public class Bonus
{
    public string bonusId;
    public BonusType bonusType;

    public Bonus()
    {
    }

    public Bonus(string bonusId, BonusType bonusType)
    {
        this.bonusId = bonusId;
        this.bonusType = bonusType;
    }
}
