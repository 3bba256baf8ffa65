using System.Collections.Generic;

// The server's answer to PingRequest: new gifts and bonuses, the statistic level (0 = unchanged) and an optional command (a DuelCommand).
public class PingResponse
{
    public List<GiftResponse> gifts;
    public int sl;
    public List<BonusResponse> bonuses;
    public PingCommand command;

    public override string ToString()
    {
        return string.Format("Gifts: {0}, SL: {1}, Bonuses: {2}, Command: {3}", gifts == null ? 0 : gifts.Count, sl, bonuses == null ? 0 : bonuses.Count, command);
    }
}
