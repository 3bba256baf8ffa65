using System;

// The kinds, attributes and small types the configs of Configs.cs name.

// Describes a config field for the people who tune it.
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class InfoAttribute : Attribute
{
	public string Description;
}

// Describes a spell parameter field for the people who tune it.
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class SpellParamInfoAttribute : Attribute
{
	public string Description;
}

public enum ClanShopItemKind
{
	None
}

public enum QuestKind
{
	None
}

public enum QuestType
{
	None
}

public enum QuestCondition
{
	None
}

public enum QuestTargetKind
{
	None
}

public enum CastleSkinKind
{
	None
}

public enum CastleWallKind
{
	None
}

public enum HeroKind
{
	None
}

public enum SkillType
{
	None
}

public enum SkillConditionKind
{
	None
}

public enum SkillGroup
{
	None
}

public enum DimensionKind
{
	None
}

public enum SoundKind
{
	None
}
