/// <summary>
/// Building-index range adjustment: for indices From..To, the wave's duration and monster count
/// grow by these amounts times the steps into the range.
/// </summary>
public class CBTriggerCurve
{
    public int FromBuildingIndex;
    public int ToBuildingIndex;
    public float WaveDuration;
    public float MonsterCoountInWave;

    public CBTriggerCurve(int fromBuildingIndex, int toBuildingIndex, float waveDuration, float monsterCoountInWave)
    {
        FromBuildingIndex = fromBuildingIndex;
        ToBuildingIndex = toBuildingIndex;
        WaveDuration = waveDuration;
        MonsterCoountInWave = monsterCoountInWave;
    }
}
