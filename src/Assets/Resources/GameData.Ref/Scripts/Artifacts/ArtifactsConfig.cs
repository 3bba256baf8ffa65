/*
 * Holds one artifact's settings, most of them lfloat values read with GetValue at a level or
 * index. The shop, repair, durability and drop fields are plain data. ArtifactDescription builds
 * localized text for a given level and player from AddSkills and SpellParams, looking up skill
 * configs and spell prefabs as it goes. ArtifactsDropConfig maps artifact kinds to lfloat values.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

public class ArtifactsDropConfig : Dictionary<ArtifactKind, lfloat>
{
}

public class ArtifactsConfig
{
	public string Icon;
	public Race Race;
    internal lfloat ShopArtifactLevel;
	internal lfloat RandomWeight;
    public Dictionary<SkillKind, lfloat> AddSkills;
    public lfloat BuyPriceGold = 1000;
    public lfloat UpgradeProbability = new lfloat(0.9f, -0.1f);

    public lfloat SellPriceGold;
    public bool CanSell = false;

    public lfloat UpgradeCostGold;

	public ArtifactSlot Slot;

	public lfloat RepairCostRubies = new lfloat(1, 1);
	public lfloat RepairCostGold = new lfloat(1000, 1000);

	public float DurabilityLifeTime = 3600;

	public int MaxArtifactLevel = 10;

	public Dictionary<SpellKind, Dictionary<SpellParamKind, lfloat>> SpellParams = new Dictionary<SpellKind, Dictionary<SpellParamKind, lfloat>>();

    public Dictionary<MonsterKind, lfloat> MonsterDrop = new Dictionary<MonsterKind, lfloat>();

	public float? ExpireSeconds;

    public System.Action<Artifact> OnCollectCallback;

    internal float GetArtifactBuyPrice(int levelIndex)
    {
        // Two lookups: ShopArtifactLevel at levelIndex gives a value truncated to int, and that
        // number indexes BuyPriceGold. The price therefore follows the mapped shop level, not
        // levelIndex itself.
        return BuyPriceGold.GetValue((int)ShopArtifactLevel.GetValue(levelIndex)); 
    }

    public string ArtifactDescription(ArtifactKind kind, int lvl, SessionPlayer player)
    {
        var baseText = new System.Text.StringBuilder();
        if (AddSkills != null)
        {
            foreach (var kvp in AddSkills)
            {
                var skillConfig = SkillsSetup.GetSkillConfig(player.CurrentCampaign, kvp.Key);
                string raceSkillSuffix = string.Empty;
                // For race-localized skills the player's race name is appended to the skill kind,
                // so the localization key becomes the skill name followed by the race.
                if (skillConfig.LocalizeByRace) raceSkillSuffix = player.Race.ToString();

                // Each skill gives one line: its localized name, then its value at lvl in signed
                // form inside [aaaaaa]…[-] color markup.
                baseText.AppendFormat("{0}: [aaaaaa]{1}[-]", Localization.Localize(kvp.Key + raceSkillSuffix), Utils.NormSigned(kvp.Value.GetValue(lvl)));
                baseText.AppendLine();            
            }
        }

        //add artifact spell params
        if (SpellParams != null)
        {
            foreach (var spellKep in SpellParams)
            {
                // The spell's localized name heads the block of its parameter lines.
                baseText.AppendFormat("[aaaaaa]{0}[-]", Localization.Localize(spellKep.Key.ToString()));
                baseText.AppendLine();
                var prefabConfig = PrefabLibrary.GetSpellPrefabConfig(spellKep.Key, true);
                var spell = prefabConfig.GetComponent<Spell>();
                if (spell == null || spell.prefabConfig == null)
                    Debug.LogError("No spell for artifact " + kind + " and Spell " + spellKep.Key);
                foreach (var paramKep in spellKep.Value)
                {
                    var paramValue = paramKep.Value.GetValue(lvl);
                    // The spell turns each parameter kind and its value at lvl into a key and
                    // value, which are written as one localized line.
                    var param = spell.GetPopupParam(paramKep.Key, paramValue);
                    baseText.AppendLocalizeFormatLine(param.Key, param.Value);
                }
            }
        }

        return baseText.ToString();   
    }
}
