/// <summary>
/// Internal contract for showing a spell: cooldown fill and seconds left, in-process and queue
/// visibility, price animation, state and stage changes, and kind upgrades.
/// </summary>
internal interface ISpellListener
{
	void UpdateCooldownPercent(float fillPercent, int secondsLeft);

	void ShowSpellInProcess();

	void HideSpellInProcess();

	void HideQueue();

	void ResetCooldown();

	void ShowQueue();

	void AnimatePrice(GameResources cost);

	void SetState(SpellState newSpellState);

	void SpellStateChanged(SpellState oldState, SpellState newState);

	void SetSpellStage(int stage);

	void UpgradeSpellKind(SpellKind newSpellKind);
}
