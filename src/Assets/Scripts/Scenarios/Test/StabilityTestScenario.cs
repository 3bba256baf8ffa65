/*
 * Stress-tests unit spawning. Each batch fills one edge with 30 computer units of a kind and logs
 * the real time the batch took. AddUnits drives the sequence: it runs a few fixed kinds in pairs,
 * clearing the field and pausing five seconds between pairs. It then runs every MonsterKind except
 * None and MonsterCount, and finally spawns a hero that shows a "Test passed" dialog. RemoveMobs
 * resets lastPos, so each batch lines up again from the left node.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class StabilityTestScenario : NativeScenario
{
    public Texture2D PlayIccon;

    /// <summary>
    /// Position along the left-to-right edge for the next unit. Add advances it and RemoveMobs
    /// resets it to 0.
    /// </summary>
    float lastPos;

    protected override void StartScenario()
    {
        The.Players.Local.Vision.DisableFog();
        StartCoroutine(AddUnits());
    }

    IEnumerator AddUnits()
    {
        yield return StartCoroutine(TestUnit(MonsterKind.RevoGirl));
        RemoveMobs();
        yield return new WaitForSeconds(5);

        yield return StartCoroutine(TestUnit(MonsterKind.RevoGirl));
        yield return StartCoroutine(TestUnit(MonsterKind.Hammer));
        RemoveMobs();
        yield return new WaitForSeconds(5);

        yield return StartCoroutine(TestUnit(MonsterKind.Hammer));
        yield return StartCoroutine(TestUnit(MonsterKind.Scorpion));
        RemoveMobs();
        yield return new WaitForSeconds(5);

        yield return StartCoroutine(TestUnit(MonsterKind.Scorpion));
        yield return StartCoroutine(TestUnit(MonsterKind.ElfArcher));
        RemoveMobs();
        yield return new WaitForSeconds(5);

        yield return StartCoroutine(TestUnit(MonsterKind.ElfArcher));
        foreach (MonsterKind unit in System.Enum.GetValues(typeof(MonsterKind)))
        {
            if (unit == MonsterKind.None || unit == MonsterKind.MonsterCount)
            {
                continue;
            }
            yield return StartCoroutine(TestUnit(unit));
        }

        Monster hero = SpawnHero(Player.Human);
        ShowDialog(new DialogConfig(hero, "Test passed", 10));
    }

    /// <summary>
    /// Runs synchronously and ends with yield break, so the logged time covers the clear and all 30
    /// spawns within a single frame.
    /// </summary>
    IEnumerator TestUnit(MonsterKind unit)
    {
        float started = Time.realtimeSinceStartup;
        RemoveMobs();
        for (int i = 0; i < 30; ++i)
        {
            Add(unit);
            DisplyaUnitCount(unit.ToString());
        }
        Debug.Log("TestUnit " + unit + " " + (Time.realtimeSinceStartup - started));
        yield break;
    }

    private void RemoveMobs()
    {
        // Iterates over a copy of the unit list, because destroying monsters may change the
        // collection being enumerated.
        foreach (Attackable a in new List<Attackable>(The.Cells.GetAllUnits()))
        {
            if (a.monster != null)
            {
                a.monster.Destroy();
            }
        }
        lastPos = 0;
    }

    private void Add(MonsterKind monsterKind)
    {
        Monster m = Spawn(monsterKind, Player.Computer, The.AllGraph.Left, true);
        if (m != null)
        {
            Edge edge = The.AllGraph.Left.GetEdge(The.AllGraph.Right);
            m.graphTraveler.SetGraphPosition(new GraphPosition(edge, The.AllGraph.Left, lastPos));
            // Dividing by the edge length turns the 0.6 spacing into edge-position units. On an
            // edge of length 12, each unit is placed 0.05 further along.
            lastPos = lastPos + (0.6f / edge.Length);
        }
    }

    static private void DisplyaUnitCount(string s)
    {
        HashSet<MonsterKind> kinds = new HashSet<MonsterKind>();
        int count = FindObjectsOfType(typeof(Monster)).Length;
        The.ui.messages.Add(count + "/" + kinds.Count + " " + s, MessageKind.SubCentred, "unitCount");
    }
}
