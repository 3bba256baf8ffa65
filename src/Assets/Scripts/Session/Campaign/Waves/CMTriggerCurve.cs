/// <summary>
/// Main-building wave adjustment for wave numbers From..To: lowers the HP threshold by DeltaHP and
/// raises duration and count, each multiplied by steps into the range.
/// </summary>
public class CMTriggerCurve
{
    public int FromWaveIndex;
    public int ToWaveIndex;
    public float DeltaHP;
    public float WaveDuration;
    public float MonsterCoountInWave;

    public CMTriggerCurve(int fromWaveIndex, int toWaveIndex, float deltaHP, float waveDuration, float monsterCoountInWave)
    {
        FromWaveIndex = fromWaveIndex;
        ToWaveIndex = toWaveIndex;
        DeltaHP = deltaHP;
        WaveDuration = waveDuration;
        MonsterCoountInWave = monsterCoountInWave;
    }
}
