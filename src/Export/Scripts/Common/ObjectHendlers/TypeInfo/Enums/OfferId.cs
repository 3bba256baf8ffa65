/// <summary>
/// Offer ids from None 0 to Gold 6; MaxOfferCount is 7, one past Gold.
/// </summary>
public enum OfferId
{
    None,
    PremiumAccount,
    SomeSpell,
    SecondUnit,
    Boiler,
    Artifact,
    Gold,
    MaxOfferCount
}
