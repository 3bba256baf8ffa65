/// <summary>
/// For cast numbers From..To, lowers the HP threshold by DeltaHP times the steps into the range.
/// </summary>
public class CMTriggerSpellCurve
{
    public int FromCastIndex;
    public int ToCastIndex;
    public float DeltaHP;

    public CMTriggerSpellCurve(int fromCastIndex, int toCastIndex, float deltaHP)
    {
        FromCastIndex = fromCastIndex;
        ToCastIndex = toCastIndex;
        DeltaHP = deltaHP;
    }
}
