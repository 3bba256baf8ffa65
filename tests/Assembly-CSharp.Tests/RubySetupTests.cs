/*
 * Pins gold bonuses of 0, 10000 and 250000 that grow with pack size, and the star exchange entry
 * for key 10 as 50.
 */
using Xunit;

public class RubySetupTests
{
    [Fact]
    public void GoldPacksGiveMoreGoldPerRubyTheLargerThePack()
    {
        Assert.Equal(0, RubySetup.GoldExchangeRates[0].GetBonusGold());
        Assert.Equal(10000, RubySetup.GoldExchangeRatesDict[GoldPack.Pack100].GetBonusGold());
        Assert.Equal(250000, RubySetup.GoldExchangeRatesDict[GoldPack.Pack1000].GetBonusGold());
        Assert.Equal(50, RubySetup.StarsExchangeRatesDict[10]);
    }
}
