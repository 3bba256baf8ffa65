/// <summary>
/// Reply shape for one wealth entry: its type name, balance and seconds until the next one.
/// </summary>
public class W
{
    public string type;
    public int balance;
    public long secondsTillNext;
}
