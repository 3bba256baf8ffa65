/*
 * Sets up a bot-versus-bot match in which both sides get skirmish AI at tier 4.5, with fog off and
 * the camera following the local hero. Every five seconds a coroutine gives each side money in
 * inverse proportion to its share of total army power, and adds 10000 health to both main
 * buildings.
 */
using System.Collections;
using UnityEngine;

class BotWars2Scenario : NativeScenario
{
    public override InitialProgress HumanPlayer
    {
        get { return DevSetup.HumanRace; }
    }
  
    public override InitialProgress ComputerPlayer
    {
        get { return DevSetup.NatureRace; }
    }

    protected override void StartScenario()
    {
        The.Players.Human.UnlockAll();
        The.Players.Computer.UnlockAll();

        The.Players.Human.ResearchDefaultAttack(DevSetup.InitialSpells[The.Players.Human.Race]);
        The.Players.Computer.ResearchDefaultAttack(DevSetup.InitialSpells[The.Players.Computer.Race]);

        The.Players.Local.Vision.DisableFog();
        
        The.gameLogic.AddSkirmishAI(The.Players.Human, new SkirmishConfig { InitialTier = 4.5f });
        The.gameLogic.AddSkirmishAI(The.Players.Computer, new SkirmishConfig { InitialTier = 4.5f });

        // Hands the human side to computer control, matching the skirmish AI registered for it
        // above.
        The.Players.Human.Control = PlayerControl.Computer;

        StartCoroutine(RespawnHero(The.Players.Human, 0, 1, false));
        StartCoroutine(RespawnHero(The.Players.Computer, 0, 1, false));

        The.gameLogic.cameraScroller.FollowHero(The.Players.Local.Hero, 1, 2);

        StartCoroutine(AddMoney());
    }

    private IEnumerator AddMoney()
    {
        while (true)
        {
            var humanArmy = The.Players.Human.AverageArmyPower;
            var computerArmy = The.Players.Computer.AverageArmyPower;
            // The weaker side gets the larger share. With human power 30 and computer power 10,
            // human = 10/40 = 0.25 and computer = 0.75, which gives 500 and 1500 of each resource.
            // The 0.0001 keeps the division finite when both armies are zero, and then both sides
            // get 0.
            var human = Mathf.Clamp01(computerArmy / (humanArmy + computerArmy + 0.0001f));
            var computer = Mathf.Clamp01(humanArmy / (humanArmy + computerArmy + 0.0001f));
            The.Players.Human.Resources = new ProtectedResources((int)(2000f * human), (int)(2000f * human));
            The.Players.Computer.Resources = new ProtectedResources((int)(2000f * computer), (int)(2000f * computer));
            The.Players.Human.Main.attackable.AddHP(10000);
            The.Players.Computer.Main.attackable.AddHP(10000);
            
            yield return new WaitForSeconds(5.0f);
        }
    }

    private IEnumerator Test()
    {
        int x = 0;
        while (true)
        {
            for (int i = 0; i < 10; ++i)
                ++x;
            yield return null;
        }
    }
}
