/*
 * Plays the game through Program.Start and Program.Play text commands and checks the text that
 * "show" prints, covering hosting, joining, spawning, carrying, selling, building, power and
 * controls. Say strings commands together and captures what they print. The other helpers are
 * built on Say: one reads the bolts, one picks a line out of the shown state, and others earn
 * bolts by selling and place buildings in build mode. Item values of 5 and 20 and a building cost
 * of 10 are what the asserts expect.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// Each job played as a player would, through the example's scene and commands. The engine's state is static,
// so the tests stay in this one class: they run one at a time, each on a freshly built scene.
public class GameTests
{
    /// <summary>
    /// xUnit makes a new instance for every fact, which is what makes Start run before each one.
    /// </summary>
    public GameTests() => Program.Start();

    /// <summary>
    /// Output from all the commands comes back as one string. The finally block puts Console.Out
    /// back even when Play throws, so later tests and the runner write to the real console again.
    /// </summary>
    static string Say(params string[] commands)
    {
        StringWriter output = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(output);
        try
        {
            foreach (string command in commands) Program.Play(command);
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    /// <summary>
    /// Returns the first output line that begins with start, or "" when none does, so callers can
    /// assert on absence without a null check.
    /// </summary>
    static string Line(string shown, string start) => shown.Split('\n').FirstOrDefault(line => line.StartsWith(start)) ?? "";

    /// <summary>
    /// Reads the first "bolts: N" in the shown state; with no match the group is empty and
    /// int.Parse throws.
    /// </summary>
    static int Bolts() => int.Parse(Regex.Match(Say("show"), @"bolts: (\d+)").Groups[1].Value);

    // picks up the nearest Ore, or an Ingot where there is none; what is held then shows
    static string PickUp() => Say(Say("look Ore").Contains("nothing") ? "look Ingot" : "wait 0", "press Interaction", "show");

    /// <summary>
    /// Each round waits 2 so items can spawn, then picks one up and sells it, stopping once the
    /// target is reached. For example, Earn(20) takes four Ore sales at 5 or one Ingot at 20. The
    /// cap of 20 rounds keeps the loop finite if sales stop adding bolts.
    /// </summary>
    static void Earn(int bolts)
    {
        for (int sale = 0; sale < 20 && Bolts() < bolts; sale++)
        {
            Say("wait 2");
            PickUp();
            Say("look Sell", "press Interaction");
        }
    }

    /// <summary>
    /// Enters build mode, selects a blueprint by key, aims at a point and places it.
    /// </summary>
    static void Build(string key, string where) => Say("press BuildMode", "key " + key, "look " + where, "press Interaction", "wait 0.1");

    [Fact]
    public void HostStartsTheGameWithAnOwnedPlayer()
    {
        string shown = Say("click HostBtn", "show");
        Assert.Contains("game, network: host", shown);
        Assert.Contains("player at (0.00, 0.00, 0.00), bolts: 0", shown);
    }

    [Fact]
    public void ClientConnectsToTheTypedAddress()
    {
        string shown = Say("type IPInput localhost", "click ClientBtn", "show");
        Assert.Contains("game, network: client of localhost:7777", shown);
        Assert.Contains("bolts: 0", shown);
    }

    [Fact]
    public void ServerSpawnsWeightedItemsUpToItsLimit()
    {
        string shown = "";
        // Spawns are weighted at random, so the scene is rebuilt up to 20 times until an Ingot
        // shows up. Every run must still hold exactly 3 items after 10 seconds.
        for (int run = 0; run < 20 && !shown.Contains("Ingot"); run++)
        {
            Program.Start();
            shown = Say("click ServerBtn", "wait 10", "show");
            Assert.Contains("network: server", shown);
            Assert.DoesNotContain("player at", shown);
            Assert.Equal(3, Regex.Matches(shown, @"(Ore|Ingot)\(Clone\)").Count);
        }
        Assert.Contains("Ingot(Clone)", shown);
    }

    [Fact]
    public void F11TogglesFullScreenAndQuitEndsTheGame()
    {
        // Compared with the current state, since the test does not assume whether the game starts
        // in full screen. Play returns true to carry on and false once quit.
        bool before = Say("show").Contains("full screen: on");
        Assert.Equal(!before, Say("key F11", "show").Contains("full screen: on"));
        Assert.True(Program.Play("show"));
        Assert.False(Program.Play("click QuitBtn"));
    }

    [Fact]
    public void HeldItemFollowsTheCameraAndStaysWhereDropped()
    {
        Say("click HostBtn", "wait 3");
        string held = Line(PickUp(), "held ");
        string moved = Line(Say("key W 1", "show"), "held ");
        Assert.NotEqual("", held);
        Assert.NotEqual(held, moved);
        // The second word of the held line is the item's name, which finds the same item's line
        // after it is dropped.
        string name = held.Split(' ')[1];
        string dropped = Line(Say("press Drop", "show"), name);
        Assert.Matches(@"at \([-\d.]+, 1\.00, ", dropped);
        // Moving again leaves the dropped item's line unchanged.
        Assert.Equal(dropped, Line(Say("key W 1", "show"), name));
    }

    [Fact]
    public void SellingAddsTheItemsValueToTheSharedBolts()
    {
        Say("click HostBtn", "wait 3");
        string held = Line(PickUp(), "held ");
        string shown = Say("look Sell", "press Interaction", "show");
        // Starting from 0 bolts, an Ore sells for 5 and an Ingot for 20.
        Assert.Contains("bolts: " + (held.StartsWith("held Ore") ? 5 : 20), shown);
        Assert.DoesNotContain("held ", shown);
    }

    [Fact]
    public void PoweredRefineryTurnsOreIntoIngotAndUnpoweredTakesNothing()
    {
        Say("click HostBtn");
        // 20 bolts pay for the refinery and the generator at 10 each.
        Earn(20);
        Build("Alpha2", "0,0,-6");
        // an Ore to refine: Ingots are sold to make room for one
        for (int sale = 0; sale < 20 && Say("look Ore").Contains("nothing"); sale++) Say("look Ingot", "press Interaction", "look Sell", "press Interaction", "wait 2");
        // Picks up the Ore the loop above left in view.
        Say("press Interaction");
        string shown = Say("look Refinery", "press Interaction", "show");
        Assert.Contains("held Ore", shown);
        // Without a generator the refinery refuses the Ore, which stays held.
        Assert.Contains("energy 0/10, no energy", Line(shown, "Refinery"));

        // The generator 4 units from the refinery powers it, so the held Ore is now taken.
        Build("Alpha3", "4,0,-6");
        shown = Say("look Refinery", "press Interaction", "show");
        Assert.DoesNotContain("held ", shown);
        Assert.Contains("progress", Line(shown, "Refinery"));
        // a second Ore refined while the first still is: each refine takes away only its own preview
        Say("key T", "look 0,0,0", "press Interaction", "look Refinery", "press Interaction");
        shown = Say("wait 2.5", "show");
        Assert.DoesNotContain("progress", Line(shown, "Refinery"));
        // Both finished Ingots rest at height 1.15.
        Assert.Equal(2, Regex.Matches(shown, @"Ingot\(Clone\) at \([-\d.]+, 1\.15, ").Count);
    }

    [Fact]
    public void BuildingTakesTheCostAndTooFewBoltsBuildNothing()
    {
        Say("click HostBtn");
        Assert.Contains("Blueprint Refinery, cost 10 red", Say("press BuildMode", "key Alpha2", "show"));
        // With 0 bolts the blueprint shows red and placing builds nothing.
        Assert.DoesNotContain("Refinery(Clone)", Say("look 0,0,-6", "press Interaction", "show"));

        Earn(10);
        int bolts = Bolts();
        Assert.Contains("Blueprint Refinery, cost 10 white", Say("press BuildMode", "key Alpha2", "show"));
        Assert.Contains("Refinery(Clone) at", Say("look 0,0,-6", "press Interaction", "show"));
        Assert.Equal(bolts - 10, Bolts());
    }

    [Fact]
    public void TearingDownRefundsTheCost()
    {
        Say("click HostBtn");
        Earn(10);
        int bolts = Bolts();
        Build("Alpha2", "0,0,-6");
        // Drop in build mode while looking at a building removes it.
        string shown = Say("press BuildMode", "look Refinery", "press Drop", "show");
        Assert.DoesNotContain("Refinery(Clone)", shown);
        Assert.Equal(bolts, Bolts());
    }

    [Fact]
    public void GeneratorPowersMachinesInRangeWhileRunning()
    {
        Say("click HostBtn");
        Earn(20);
        Build("Alpha2", "0,0,-6");
        Build("Alpha3", "4,0,-6");
        // The refinery line shows energy only when it is unpowered. The generator runs once built,
        // the first Interaction stops it and the second starts it again.
        Assert.DoesNotContain("energy", Line(Say("show"), "Refinery"));
        Assert.Contains("energy 0/10, no energy", Line(Say("look Small", "press Interaction", "wait 0.1", "show"), "Refinery"));
        Assert.DoesNotContain("energy", Line(Say("press Interaction", "wait 0.1", "show"), "Refinery"));

        int bolts = Bolts();
        // Tearing down the generator returns its 10 bolts and leaves the refinery unpowered.
        string shown = Say("press BuildMode", "look Small", "press Drop", "wait 0.1", "show");
        Assert.DoesNotContain("Small Generator(Clone)", shown);
        Assert.Contains("energy 0/10, no energy", Line(shown, "Refinery"));
        Assert.Equal(bolts + 10, Bolts());
    }

    [Fact]
    public void MachineOutOfRangeStaysUnpowered()
    {
        Say("click HostBtn");
        Earn(20);
        Build("Alpha2", "0,0,-6");
        // At 12 units from the refinery the generator is out of range, unlike the 4 units used
        // elsewhere.
        Build("Alpha3", "12,0,-6");
        string shown = Say("show");
        Assert.Contains("Small Generator(Clone)", shown);
        Assert.Contains("energy 0/10, no energy", Line(shown, "Refinery"));
    }

    [Fact]
    public void EscapeLeavesTheGameForTheMenu()
    {
        Assert.Contains("menu, network: off", Say("click HostBtn", "key Escape", "show"));
    }

    [Fact]
    public void KeysSpawnAndDestroyTheObjectAndMoveThePlayer()
    {
        // Each T spawns an Ore at the origin and Y removes one. Holding W for 1 moves the player
        // from the origin to z 3.00.
        string shown = Say("click HostBtn", "key T", "key T", "show");
        Assert.Contains("Random Number", shown);
        Assert.Equal(2, Regex.Matches(shown, @"Ore\(Clone\) at \(0\.00, 0\.00, 0\.00\)").Count);
        Assert.Single(Regex.Matches(Say("key Y", "show"), @"Ore\(Clone\) at \(0\.00, 0\.00, 0\.00\)"));
        Assert.Contains("player at (0.00, 0.00, 3.00)", Say("key W 1", "show"));
    }
}
