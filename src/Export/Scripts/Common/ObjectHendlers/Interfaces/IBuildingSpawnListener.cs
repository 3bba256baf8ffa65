/// <summary>
/// Listener for building upgrade start, upgrade finish and building-ready events.
/// </summary>
public interface IBuildingSpawnListener
{
	void OnUpgradeFinish();

    void OnUpgradeStart();

	void OnBuildingReady();
}
