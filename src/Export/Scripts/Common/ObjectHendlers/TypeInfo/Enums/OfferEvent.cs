/// <summary>
/// Offer events: None 0 (the default), GameStart 1, LevelLose 2.
/// </summary>
public enum OfferEvent
{
    None,
    GameStart,
    LevelLose
}
