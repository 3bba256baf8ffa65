/*
 * Serializable random-value setting that yields a float in a range, an integer in an inclusive
 * range, or a weighted pick from chances. Init must run before weighted use, since it builds the
 * cumulative ranges and their total that RandomWeight searches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using RandomLowLevel = UnityEngine.Random;

[Serializable]
public class RandomParam
{
    public const RandomType TYPE_NONE = RandomType.None;
    public RandomType type;
    public string paramName;
	public float from;
	public float to;
	public int fromInt;
	public int toInt;
	public float interval = 10;
	public List<RandomWeight> chances;
	
	private int sum;
	private List<KeyValuePair<RandomWeight, KeyValuePair<int, int>>>weightPairs = new List<KeyValuePair<RandomWeight, KeyValuePair<int, int>>> ();
	
	internal Timer updateTimer = new Timer ();

	public void Init()
	{
		updateTimer = new Timer(interval);
		sum = 0;
		switch (type) {
			case RandomType.Weight:
				weightPairs = new List<KeyValuePair<RandomWeight, KeyValuePair<int, int>>>();
				foreach (RandomWeight weight in chances) {
					// Each weight gets the half-open slice [sum, sum+weight); weights 3 and 5 give
					// [0,3) and [3,8) with a total of 8.
					int nextSum = sum + weight.weight;
					var pair = new KeyValuePair<int, int>(sum, nextSum);
					weightPairs.Add(new KeyValuePair<RandomWeight, KeyValuePair<int, int>>(weight, pair));
					sum = nextSum;
				}
				break;
		}
	}

    public float GetValue()
    {
        switch (type)
        {
            case RandomType.Float: return Random.Range(from, to);
            // The int overload excludes its upper bound, so +1 makes toInt reachable: 1..3 gives
            // 1, 2 or 3.
            case RandomType.Integer: return Random.Range(fromInt, toInt + 1);
            case RandomType.Weight: return RandomWeight().value;
        }
        return 0;
    }

	public string GetStringValue ()
	{
		switch (type) {
			case RandomType.Weight:
				return RandomWeight().stringValue;
		}
		return string.Empty;
	}


	private RandomWeight RandomWeight ()
	{
		RandomWeight randomWeight = new RandomWeight();
		// With weights 3 and 5, a selector of 4 falls in [3,8) and picks the second entry; if no
		// slice matches, as with a zero total, a new default RandomWeight is returned.
		int selector = RandomLowLevel.Range(0, sum);
		foreach (KeyValuePair<RandomWeight, KeyValuePair<int, int>> pair in weightPairs) {
			var range = pair.Value;
			if (selector >= range.Key && selector < range.Value) {
				randomWeight = pair.Key;
			}
		}
		return randomWeight;
	}
	
	public override string ToString()
	{
		return string.Format("Type: {0}, Interval: {1}", type, interval);
	}
}
