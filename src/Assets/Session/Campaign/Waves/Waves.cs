/*
 * Drives a level's scripted spawning and spell casting. StartWaves reads a WaveConfig and starts
 * one coroutine per timed wave, timed spell and computer-main HP trigger. Building triggers arrive
 * through SpawnComputerBuildingWave and SpawnHumanBuildingWave. Those methods count the distinct
 * building spawns each side has triggered and use that count to select curve adjustments. Every
 * wave path ends in coroutines that call AddMonster spaced in time, and the spell paths call Cast
 * or CastWithoutCaster. The two counters and the triggered-spawn set persist for the component's
 * lifetime.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

class Waves : Script
{
    /// <summary>
    /// Incremented before curves are read, so the first computer trigger uses index 1.
    /// </summary>
    private int computerBuildingIndex;
    private int humanBuildingIndex;
    /// <summary>
    /// Shared by both building paths, so each spawn triggers at most once overall.
    /// </summary>
    private HashSet<BuildingSpawn> triggeredSpawns = new HashSet<BuildingSpawn>();

    public void StartWaves(WaveConfig waveConfig)
    {
        // Every config section is optional, and null sections are skipped.
        if (waveConfig.Waves != null)
        {
            foreach (var wave in waveConfig.Waves)
            {
                StartCoroutine(SpawnWaveCoroutine(wave));
            }
        }
        if (waveConfig.Spells != null)
        {
            foreach (var spellWaveConfig in waveConfig.Spells)
            {
                StartCoroutine(CastSpellCoroutine(spellWaveConfig));
            }
        }

        // Looked up once and shared by all main-trigger coroutines. A missing main only throws if
        // a main-trigger section is present.
        var computerMain = The.gameLogic.FindAnyBuilding(Player.Computer, BuildingRole.Main);

        if (waveConfig.ComputerMainTriggerWaves != null)
        {
            if (computerMain == null) throw new Exception("No computer main for trigger");
            foreach (var triggerWave in waveConfig.ComputerMainTriggerWaves)
            {
                StartCoroutine(ComputerMainTriggerCoroutine(computerMain, triggerWave));
            }
        }

        if (waveConfig.ComputerMainTriggerSpells != null)
        {
            if (computerMain == null) throw new Exception("No computer main for trigger");
            foreach (var triggerWave in waveConfig.ComputerMainTriggerSpells)
            {
                StartCoroutine(ComputerMainTriggerSpellsCoroutine(computerMain, triggerWave));
            }
        }
    }

    private IEnumerator SpawnWaveCoroutine(Wave w)
    {
        // A zero or negative start time lets spawning begin inside the StartCoroutine call itself.
        if (w.StartTime > 0)
        {
            yield return new WaitForSeconds(w.StartTime);
        }
        // NumberOfWaves is a float, so a fraction rounds the count up: 2.5 runs i = 0, 1, 2.
        for (int i = 0; i < w.NumberOfWaves; i++)
        {
            // The small bias stops float sums like 2.9999 from truncating to 2, and it also keeps
            // the later division off zero.
            var monsterCoountInWave = w.MonsterCoountInWave + 0.0001f;
            var waveDuration = w.WaveDuration;
            var forceLevel = w.ForceLevel;
            var delayBetweenWaves = w.DelayBetweenWaves;

            foreach (var woverride in w)
            {
                // The wave number is i+1, but addLevel works out to (i+1) - FromWaveIndex. With
                // From 2, wave 2 adds nothing and wave 3 adds once. Overlapping curves all add.
                // ForceLevel is replaced rather than summed, so the last match wins, and a null
                // curve level clears any earlier one.
                if (woverride.FromWaveIndex <= i + 1 && i + 1 <= woverride.ToWaveIndex)
                {
                    var addLevel = (i - woverride.FromWaveIndex + 1);
                    monsterCoountInWave += woverride.MonsterCoountInWave * addLevel;
                    waveDuration += woverride.WaveDuration * addLevel;
                    forceLevel = woverride.ForceLevel * addLevel;
                    delayBetweenWaves += woverride.DelayBetweenWaves * addLevel;
                }
            }

            var monsterCoountInWaveInt = (int)monsterCoountInWave;

            // A single monster spawns, waits half the duration, then waits the other half below.
            // Otherwise spacing is duration over the unrounded count: duration 10 and count 4.0001
            // give 4 spawns about 2.5 s apart.
            var delay = monsterCoountInWaveInt == 1 ? waveDuration / 2 : (waveDuration) / monsterCoountInWave;

            // A forced level wins; otherwise the level is detected from campaign, player, monster
            // kind and level index.
            var level = forceLevel ?? The.gameLogic.DetectMonsterLevel(Session.CurrentCampaignConfig.Campaign, w.Player, w.Monster, Session.CurrentLevel.Index);

            for (int j = 0; j < monsterCoountInWaveInt; j++)
            {
                The.gameLogic.AddMonster(The.Players.GetPlayer(w.Player), w.Monster, null, false, level, true);
                // A non-positive delay spawns the whole wave in one frame.
                if (delay > 0)
                {
                    yield return new WaitForSeconds(delay);
                }
            }


            // Pairs with the half-duration delay so a single-monster wave still spans the full
            // WaveDuration.
            if (monsterCoountInWaveInt == 1)
            {
                yield return new WaitForSeconds(waveDuration / 2);
            }

            if (delayBetweenWaves > 0)
                yield return new WaitForSeconds(delayBetweenWaves);
        }
    }

    /// <summary>
    /// Always cast by the computer player, whatever the config's intent, and this loop never ends
    /// on its own.
    /// </summary>
    private IEnumerator CastSpellCoroutine(SpellWaveConfig w)
    {
        yield return new WaitForSeconds(w.StartTime);

        while (true)
        {
            The.Players.Computer.Cast(w.SpellKind, null);
            yield return new WaitForSeconds(w.Interval);
        }
    }


    public void SpawnComputerBuildingWave(Building building)
    {
        // Checked before marking the spawn, so a trigger after the game ends leaves the spawn
        // unmarked.
        if (The.gameLogic.GameEnded)
            return;

        if (triggeredSpawns.Contains(building.Spawn))
            return;
        triggeredSpawns.Add(building.Spawn);

        // The counter advances even when the level has no wave config.
        computerBuildingIndex++;

        // The config is looked up by level name on every trigger.
        var waveConfig = WavesSetup.GetConfig(Session.CurrentLevel.Name);
        if (waveConfig == null)
            return;

        if (waveConfig.ComputerBuildingTriggerWaves != null)
        {
            foreach (var triggerWave in waveConfig.ComputerBuildingTriggerWaves)
            {
                var monsterCoountInWave = triggerWave.MonsterCoountInWave;
                var waveDuration = triggerWave.WaveDuration;

                foreach (var curve in triggerWave)
                {
                    // addLevel is 1 at the range start: From 2 at index 4 gives 3, adding three
                    // times the curve amounts. Overlapping ranges all add.
                    if (curve.FromBuildingIndex <= computerBuildingIndex && computerBuildingIndex <= curve.ToBuildingIndex)
                    {
                        var addLevel = (computerBuildingIndex - curve.FromBuildingIndex + 1);
                        waveDuration += curve.WaveDuration * addLevel;
                        monsterCoountInWave += curve.MonsterCoountInWave * addLevel;
                    }
                }

                // Truncates after the bias, so 2.5 becomes 2 and 2.9999 becomes 3.
                StartCoroutine(SpawnTrigerWaveCoroutine(triggerWave.Player, triggerWave.Monster, (int)(monsterCoountInWave + 0.0001f), waveDuration));
            }
        }

        if (waveConfig.ComputerBuildingTriggerSpells != null)
        {
            foreach (var triggerSpell in waveConfig.ComputerBuildingTriggerSpells)
            {
                bool cast = false;
                float delay = 0;
                foreach (var curve in triggerSpell)
                {
                    // One cast per spell entry however many ranges match; the last matching range
                    // supplies the delay.
                    if (curve.FromBuildingIndex <= computerBuildingIndex && computerBuildingIndex <= curve.ToBuildingIndex)
                    {
                        cast = true;
                        delay = curve.Delay;
                    }
                }
                if (cast)
                {
                    // The cast lands at the triggering building's graph position.
                    StartCoroutine(CastWithoutCasterWithDelay(delay, triggerSpell.Spell, triggerSpell.SpellLevel, building.graphTraveler.graphPosition));
                }
            }
        }
    }

    private IEnumerator CastWithoutCasterWithDelay(float delay, SpellKind spell, int spellLevel, GraphPosition graphPosition)
    {
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }
        The.Players.Computer.CastWithoutCaster(spell, spellLevel, graphPosition);
    }

    /// <summary>
    /// Mirrors the computer path with its own counter, but spells are cast at once, with no delay,
    /// by the human player.
    /// </summary>
    public void SpawnHumanBuildingWave(Building building)
    {
        if (The.gameLogic.GameEnded)
            return;

        if (triggeredSpawns.Contains(building.Spawn))
            return;
        triggeredSpawns.Add(building.Spawn);

        humanBuildingIndex++;

        var waveConfig = WavesSetup.GetConfig(Session.CurrentLevel.Name);
        if (waveConfig == null)
            return;

        if (waveConfig.HumanBuildingTriggerWaves != null)
        {
            foreach (var triggerWave in waveConfig.HumanBuildingTriggerWaves)
            {
                var monsterCoountInWave = triggerWave.MonsterCoountInWave;
                var waveDuration = triggerWave.WaveDuration;

                foreach (var curve in triggerWave)
                {
                    if (curve.FromBuildingIndex <= humanBuildingIndex && humanBuildingIndex <= curve.ToBuildingIndex)
                    {
                        var addLevel = (humanBuildingIndex - curve.FromBuildingIndex + 1);
                        waveDuration += curve.WaveDuration * addLevel;
                        monsterCoountInWave += curve.MonsterCoountInWave * addLevel;
                    }
                }

                StartCoroutine(SpawnTrigerWaveCoroutine(triggerWave.Player, triggerWave.Monster, (int)(monsterCoountInWave + 0.0001f), waveDuration));
            }
        }

        if (waveConfig.HumanBuildingTriggerSpells != null)
        {
            foreach (var triggerSpell in waveConfig.HumanBuildingTriggerSpells)
            {
                bool cast = false;
                foreach (var curve in triggerSpell)
                {
                    if (curve.FromBuildingIndex <= humanBuildingIndex && humanBuildingIndex <= curve.ToBuildingIndex)
                    {
                        cast = true;
                    }
                }
                if (cast)
                {
                    The.Players.Human.CastWithoutCaster(triggerSpell.Spell, triggerSpell.SpellLevel, building.graphTraveler.graphPosition);
                }
            }
        }
    }

    private IEnumerator ComputerMainTriggerCoroutine(Building main, ComputerMainTriggerWave wave)
    {
        // Waves are numbered from 1, so a curve's first wave gets addLevel 1. Example: StartHP 80,
        // DeltaHP 20 and a curve with From 2 and DeltaHP 5 make wave 2 wait for HP at or below 80
        // - 20 - 5 = 55.
        for (int i = 1; i <= wave.NumberOfWaves; i++)
        {
            var needHp = wave.StartHP - wave.DeltaHP * (i - 1);
            var monsterCoountInWave = wave.MonsterCoountInWave;
            var waveDuration = wave.WaveDuration;


            foreach (var curve in wave)
            {
                if (curve.FromWaveIndex <= i && i <= curve.ToWaveIndex)
                {
                    var addLevel = (i - curve.FromWaveIndex + 1);
                    needHp -= curve.DeltaHP * addLevel;
                    waveDuration += curve.WaveDuration * addLevel;
                    monsterCoountInWave += curve.MonsterCoountInWave * addLevel;
                }
            }

            // Polls every fixed update, so thresholds are met strictly in order, and a threshold
            // already passed spawns with no wait.
            while (main.attackable.HpPercent > needHp)
            {
                yield return new WaitForFixedUpdate();
            }

            // Runs in its own coroutine so this loop moves on to the next threshold while monsters
            // are still arriving.
            StartCoroutine(SpawnTrigerWaveCoroutine(wave.Player, wave.Monster, (int)(monsterCoountInWave + 0.0001f), waveDuration));
        }
    }

    private IEnumerator ComputerMainTriggerSpellsCoroutine(Building main, ComputerMainTriggerSpells wave)
    {
        for (int i = 1; i <= wave.NumberOfCasts; i++)
        {
            // Same threshold formula as the wave trigger, without count or duration changes.
            var needHp = wave.StartHP - wave.DeltaHP * (i - 1);

            foreach (var curve in wave)
            {
                if (curve.FromCastIndex <= i && i <= curve.ToCastIndex)
                {
                    var addLevel = (i - curve.FromCastIndex + 1);
                    needHp -= curve.DeltaHP * addLevel;
                }
            }

            while (main.attackable.HpPercent > needHp)
            {
                yield return new WaitForFixedUpdate();
            }

            // The spell is cast at the main building's own position.
            The.Players.Computer.CastWithoutCaster(wave.Spell, wave.SpellLevel, main.graphTraveler.graphPosition);
        }
    }

    private IEnumerator SpawnTrigerWaveCoroutine(Player player, MonsterKind monsterKind, int monsterCoountInWave, float waveDuration)
    {
        // Spacing is duration over the integer count; with a count of 0 the spawn loop never runs.
        var delay = waveDuration / monsterCoountInWave;
        var playerClass = The.Players.GetPlayer(player);

        // Always detected, because trigger waves carry no forced level.
        var level = The.gameLogic.DetectMonsterLevel(Session.CurrentCampaignConfig.Campaign, player, monsterKind, Session.CurrentLevel.Index);

        // A lone monster first waits half the duration, so it appears mid-wave.
        if (monsterCoountInWave == 1 && waveDuration > 0)
        {
            yield return new WaitForSeconds(waveDuration / 2);
        }

        for (int j = 0; j < monsterCoountInWave; j++)
        {
            The.gameLogic.AddMonster(playerClass, monsterKind, null, false, level, true);
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }
        }
    }
}
