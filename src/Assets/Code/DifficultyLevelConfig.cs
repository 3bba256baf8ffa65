using System.Collections.Generic;

/// <summary>
/// Конфиг с мультиплаерами(значениями) для разных настроек(полей) DifficultySetting
/// </summary>
internal class DifficultyLevelConfig : Dictionary<DifficultySetting, float>
{
	public DifficultyLevelConfig() : base() { }

	/// <summary>
	/// A missing setting returns 1f, while an explicit 0f entry returns 0.
	/// </summary>
	public float Get(DifficultySetting ds)
	{
		if (ContainsKey(ds))
			return this[ds];
		return 1f;
	}
}
