/// <summary>
/// Per-wave adjustment over wave numbers From..To. Duration, count and delay grow by these amounts
/// scaled by how far the wave lies into the range, and ForceLevel is multiplied by that same
/// factor.
/// </summary>
public class WaveCurve
{
    public int FromWaveIndex;
    public int ToWaveIndex;
    public float WaveDuration;
    public float MonsterCoountInWave;
    public float DelayBetweenWaves;
    public int? ForceLevel;

    public WaveCurve(int fromWaveIndex, int toWaveIndex, float waveDuration, float monsterCoountInWave, float delayBetweenWaves,
        int? forceLevel = null)
    {
        FromWaveIndex = fromWaveIndex;
        ToWaveIndex = toWaveIndex;
        WaveDuration = waveDuration;
        MonsterCoountInWave = monsterCoountInWave;
        DelayBetweenWaves = delayBetweenWaves;
        ForceLevel = forceLevel;
    }
}
