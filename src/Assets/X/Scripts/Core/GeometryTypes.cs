/// <summary>
/// Piecewise term for leveled values. Inside the inclusive from..to level range, and for the
/// matching difficulty (a null difficulty matches any), it yields add plus addPerLevel for each
/// level past from; outside that it yields 0, or null in the nullable form, which truncates toward
/// zero. Example: from 5, to 10, add 3, addPerLevel 0.5 at level 8 gives 3 + 3 × 0.5 = 4.5.
/// </summary>
public class Curve
{
	public int from = 0;
	public int to = 40;
	public float add = 0;
	public float addPerLevel = 0;
	public DifficultyLevel? difficultyLevel;

	public Curve(int from, int to, float add, float addPerLevel = 0)
	{
		this.from = from;
		this.to = to;
		this.add = add;
		this.addPerLevel = addPerLevel;
		this.difficultyLevel = null;
	}

	public Curve(DifficultyLevel difficultyLevel, int from, int to, float add, float addPerLevel = 0)
	{
		this.from = from;
		this.to = to;
		this.add = add;
		this.addPerLevel = addPerLevel;
		this.difficultyLevel = difficultyLevel;
	}

	public float GetValue(int level, DifficultyLevel difficultyLevel)
	{
		if (from <= level && level <= to && (this.difficultyLevel == null || this.difficultyLevel.Value == difficultyLevel))
			return add + (level - from) * addPerLevel;
		return 0;
	}

	public int? GetNullableValue(int level, DifficultyLevel difficultyLevel)
	{
		if (from <= level && level <= to && (this.difficultyLevel == null || this.difficultyLevel.Value == difficultyLevel))
			return (int)(add + (level - from) * addPerLevel);
		return null;
	}
}
