/// <summary>
/// Building-index range in which a triggered spell is cast, with an optional delay before casting.
/// </summary>
public class CBTriggerSpellCurve
{
    public int FromBuildingIndex;
    public int ToBuildingIndex;
    public float Delay;

    public CBTriggerSpellCurve(int fromBuildingIndex, int toBuildingIndex, float delay=0)
    {
        FromBuildingIndex = fromBuildingIndex;
        ToBuildingIndex = toBuildingIndex;
        Delay = delay;
    }
}
