/*
 * Static economy constants and exchange tables; the static constructor copies the two lists into
 * dictionaries for lookup, and GoldPackConfig works out a pack's bonus gold from
 * RubiesToGoldRatio.
 */
using System.Collections.Generic;

public class GoldPackConfig {
    public GoldPack Pack;
    public int Gold;
    public int Ruby;

    /// <summary>
    /// Gold above the plain rate: Pack50 gives 52500 - 1000 * 50 = 2500, and the first entry gives
    /// 25000 - 25000 = 0.
    /// </summary>
    public int GetBonusGold() {
        return Gold - (RubySetup.RubiesToGoldRatio*Ruby);
    }
}

public static class RubySetup {
    public static int ResurrectPriceRuby = 5;
    public static int StarToRubyRatio = 5;
    public static int LifeToRubyRatio = 5;
    public static int RubiesToGoldRatio = 1000;
    public static int MaxLives = 3;
    public static int LifeIncomeDelay = 1800;
    public static float GiftsInterval = 86400;
    public static int WealthUpdateTimeout = 5;

    /// <summary>
    /// The first entry sets no Pack, so it is stored under the default GoldPack value; two entries
    /// with the same Pack would make the static constructor throw.
    /// </summary>
    public static List<GoldPackConfig> GoldExchangeRates = new List<GoldPackConfig> {
        new GoldPackConfig {Gold = 25000, Ruby = 25},
	    new GoldPackConfig {Pack = GoldPack.Pack50, Gold = 52500, Ruby = 50},
	    new GoldPackConfig {Pack = GoldPack.Pack100, Gold = 110000, Ruby = 100},
	    new GoldPackConfig {Pack = GoldPack.Pack200, Gold = 230000, Ruby = 200},
	    new GoldPackConfig {Pack = GoldPack.Pack500, Gold = 600000, Ruby = 500},
	    new GoldPackConfig {Pack = GoldPack.Pack1000, Gold = 1250000, Ruby = 1000}
	};

    /// <summary>
    /// Each pair's first number becomes its key in StarsExchangeRatesDict, so keys must be
    /// distinct.
    /// </summary>
    public static List<KeyValuePair<int, int>> StarsExchangeRates = new List<KeyValuePair<int, int>> {
        new KeyValuePair<int, int>(2, 10),
	    new KeyValuePair<int, int>(5, 25),
	    new KeyValuePair<int, int>(10, 50),
	    new KeyValuePair<int, int>(20, 100),
	    new KeyValuePair<int, int>(30, 150),
	    new KeyValuePair<int, int>(100, 400)
    };

    public static Dictionary<int, int> StarsExchangeRatesDict = new Dictionary<int, int>();
    public static Dictionary<GoldPack, GoldPackConfig> GoldExchangeRatesDict = new Dictionary<GoldPack, GoldPackConfig>();

    /// <summary>
    /// Runs after all static field initializers, so both lists and both empty dictionaries already
    /// exist when it copies them.
    /// </summary>
    static RubySetup() {
        foreach (var goldPackConfig in GoldExchangeRates) {
            GoldExchangeRatesDict.Add(goldPackConfig.Pack, goldPackConfig);
        }

        foreach (var exchangeRate in StarsExchangeRates) {
            StarsExchangeRatesDict.Add(exchangeRate.Key, exchangeRate.Value);
        }
    }
}
