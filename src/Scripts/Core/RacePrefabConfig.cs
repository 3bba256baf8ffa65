/*
 * Serializable per-race set of advisor sound pools, one per game event. SetLanguages forwards the
 * same language list to all seven pools, so each pool must be assigned before it is called.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class RacePrefabConfig
{
	public Race race;

	public SoundPool ConstructionComplete;
	public SoundPool UpgradeComplete;
	public SoundPool BuildingDestroyed;
	public SoundPool CrystalDepleted;
	public SoundPool WoodDepleted;
	public SoundPool UnderAttack;

	public SoundPool ResearchComplete;

	public void SetLanguages(List<Language> languages)
	{
		ConstructionComplete.SetLanguages(languages);
		UpgradeComplete.SetLanguages(languages);
		BuildingDestroyed.SetLanguages(languages);
		CrystalDepleted.SetLanguages(languages);
		WoodDepleted.SetLanguages(languages);
		UnderAttack.SetLanguages(languages);
		ResearchComplete.SetLanguages(languages);
	}
}
