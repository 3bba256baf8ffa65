/*
 * Contract for player wealth keyed by WealthType: getting, setting, consuming and adding amounts
 * with a transaction type, enchant checks, and the last heart increase time.
 */
using System;

public interface PlayerWealth
{
	DateTime LastHeartIncrease { get; set; }

	int Get(WealthType resourceType);

	void Set(WealthType resourceType, int amount);

	bool HasEnchant(WealthType itemType);

	void GiveEnchant(WealthType itemType);

	bool Consume(WealthType resourceType, int value, TransactionType type);

	void AddLocally(WealthType key, int amount, TransactionType txType);
}
