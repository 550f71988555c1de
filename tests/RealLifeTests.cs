using System;
using System.IO;
using System.Linq;
using GTA;
using GTA.Math;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RealLifeTests
{
    // Beside the Rockford police car and the telescope.
    private const string NearPolice = "goto -600 290 81";
    /// <summary>
    /// The prompt that stopping the car brings while a speeding ticket is pending; tests assert it
    /// appears or, after something drops the ticket, that it does not.
    /// </summary>
    private const string PayPrompt = "help: POLICE: Please pay the ticket to avoid unnecessary trouble! (2500 ms)";

    // Starts the script as the host does, lets the welcome pass and plays the commands.
    private static Host Play(params string[] commands)
    {
        Host host = new Host();
        // The 10 ms wait in the first test already ends at 15000 ms or later, so 15010 puts the
        // welcome notice behind every other test.
        host.Run("wait 15010");
        foreach (string command in commands) host.Run(command);
        return host;
    }

    private static string[] Help()
    {
        // Each help line ends with its duration, as the stub's help native appends " (n ms)".
        return Screen.Lines.Where(line => line.StartsWith("help: ")).ToArray();
    }

    private static Ped[] Guards()
    {
        // The player's own ped is built by Game.Start without World.CreatePed, so it is not in
        // World.Entities; this returns only peds the script created, dead ones included.
        return World.Entities.OfType<Ped>().ToArray();
    }

    // Speeding and a wrecked engine for a while bring neither a text nor a wanted level.
    private static void AssertQuiet(params string[] commands)
    {
        // The extra second gives a delayed reaction time to show before the checks.
        Play(commands.Concat(new[] { "wait 1000" }).ToArray());
        Assert.Empty(Help());
        Assert.Equal(0, Game.Player.WantedLevel);
    }

    [Fact]
    public void FirstTickParksPoliceAndTelescopeThenWelcomesAfter15Seconds()
    {
        Host host = new Host();
        host.Run("wait 10");
        // World.Entities keeps creation order, so this also fixes the order the first tick parks
        // them in. NearPolice stands about 28 m from the first car, (-628.2, 290.1), and about 34
        // m from the telescope.
        Assert.Equal(new[]
        {
            "Police X:-628.2053 Y:290.1088 Z:81.18893 90",
            "Police X:1288.655 Y:849.359 Z:105.0375 0",
            "Police2 X:173.7699 Y:191.7305 Z:105.2278 75",
            "Police2 X:2711.309 Y:4751.568 Z:43.85955 0",
            "Police3 X:964.2743 Y:162.1605 Z:80.34409 180",
            "Police3 X:1993.564 Y:2604.684 Z:54.30703 180",
            "Police3 X:667.2321 Y:3528.822 Z:33.79383 180",
            "prop_telescope_01 X:-634.0299 Y:290.4735 Z:81.52164 0",
        }, World.Entities.Select(entity => entity.Model + " " + entity.Position + " " + entity.Heading));
        Assert.All(World.Entities, entity => Assert.True(entity.IsPersistent));
        // Script.Wait in the stub only adds to GameTime, and one 10 ms host wait ending at 15000
        // or later shows the first tick moved the clock by itself.
        Assert.True(Game.GameTime >= 15000);
        host.Run("wait 1000");
        // Single with an expected value fails if the welcome line was recorded twice.
        Assert.Single(Screen.Lines, "notify: Welcome to Alrolor's Real Police Offenses V1.4\nHope you'll have fun with it!");
    }

    [Fact]
    public void SpeedingMildlyNearPoliceWarns()
    {
        Play(NearPolice, "drive sultan", "speed 39", "wait 100");
        Assert.NotEmpty(Help());
        // Either text may be shown, so each help line must be one of the two.
        Assert.All(Help(), help => Assert.Contains(help, new[]
        {
            "help: POLICE: You're driving over the speed limit for this area!\n Slow down immediately! (2500 ms)",
            "help: POLICE: Please slow down, you're driving over the allowed speed limit! (2500 ms)",
        }));
        Assert.Equal(0, Game.Player.WantedLevel);
    }

    [Fact]
    public void SpeedingTicketIsPaidWithYOrRefusedWithN()
    {
        foreach (string answer in new[] { "Y", "N" })
        {
            // Play restarts the game, so both answers start from 10000 money and no wanted level;
            // 45 m/s raises the level to 1 at once.
            Host host = Play(NearPolice, "drive sultan", "speed 45", "wait 100");
            Assert.Equal(1, Game.Player.WantedLevel);
            Assert.Contains("help: POLICE: You are speeding! Stop the vehicle now to evade the trouble! (3500 ms)", Screen.Lines);
            host.Run("speed 0");
            host.Run("wait 100");
            Assert.Contains(PayPrompt, Screen.Lines);
            Assert.Contains("notify: Press Y to pay the ticket\nPress N to refuse the ticket", Screen.Lines);
            host.Run(answer);
            host.Run("wait 100");
            if (answer == "Y")
            {
                Assert.Contains("help: POLICE: Thanks for paying the 650$ ticket! Drive safe in the future! (3000 ms)", Screen.Lines);
                // 10000 is the stub player's starting money.
                Assert.Equal(10000 - 650, Game.Player.Money);
                Assert.Equal(0, Game.Player.WantedLevel);
            }
            else
            {
                // The plate is read back because the stub builds it from the vehicle handle, which
                // differs from run to run.
                Assert.Contains("help: POLICE: Suspect is resisting the speeding ticket. Plate number is " + Game.Player.Character.CurrentVehicle.NumberPlate + ", we're in pursuit! (6500 ms)", Screen.Lines);
                Assert.Equal(2, Game.Player.WantedLevel);
            }
        }
    }

    [Fact]
    public void NotStoppingWithin15SecondsStartsPursuit()
    {
        // The level is still 1 after 14 s and 2 after 16 s, so the pursuit starts in between.
        Host host = Play(NearPolice, "drive sultan", "speed 45", "wait 14000");
        Assert.Equal(1, Game.Player.WantedLevel);
        host.Run("wait 2000");
        Assert.Equal(2, Game.Player.WantedLevel);
        // The unit number is not fixed, hence the pattern.
        Assert.Matches("^help: POLICE: This is unit [0-9]+, vehicle didn't stop and we're in pursuit now. Plate number is " + Game.Player.Character.CurrentVehicle.NumberPlate + "! \\(6500 ms\\)$", Help().Last());
    }

    [Fact]
    public void EngineDamageNearPoliceWarnsThenStops()
    {
        // Screen.Lines keeps repeated lines (only Host.Print hides them), so Distinct leaves each
        // text once, in the order first shown.
        Play(NearPolice, "drive sultan", "engine 800", "wait 20", "engine 600", "wait 20", "engine 400", "wait 20");
        Assert.Equal(new[]
        {
            "help: POLICE: Your vehicle is damaged!\nPlease repair that car! (2500 ms)",
            "help: POLICE: This is your final warning!\nRepair or leave the vehicle right now! (3500 ms)",
            "help: POLICE: Your vehicle is severly damaged, we must stop you! (2500 ms)",
            "help: POLICE: Stop the car immedeatly! (2500 ms)",
        }, Help().Distinct());
        // The commands wait only 60 ms in all, so the remaining 35 s or more were added by
        // Script.Wait calls during the ticks.
        Assert.True(Game.GameTime >= 15010 + 40 + 35000);
        Assert.Equal(1, Game.Player.WantedLevel);
    }

    [Fact]
    public void NoRuleAppliesOnFootFarFromPoliceOrInExemptVehicles()
    {
        // Quiet cases in turn: on foot beside police, in a car at the start point far from every
        // parked police car, then in exempt models.
        AssertQuiet(NearPolice, "drive sultan", "speed 45", "engine 400", "walk");
        AssertQuiet("drive sultan", "speed 45", "engine 400");
        // The first four are in the stub's heli, plane, boat and bicycle lists; the rest are
        // police and service models.
        foreach (string model in new[] { "buzzard", "luxor", "jetmax", "bmx", "police", "policeb", "fbi2", "ambulance" })
        {
            AssertQuiet(NearPolice, "drive " + model, "speed 45", "engine 400");
        }
    }

    [Fact]
    public void DyingInTheVehicleDropsThePendingTicket()
    {
        // Dying after the ticket, then respawning (wanted level cleared) and stopping a new car
        // must not bring the pay prompt.
        Play(NearPolice, "drive sultan", "speed 45", "wait 100", "die", "wait 100", "respawn", "drive sultan", "speed 0", "wait 100");
        Assert.DoesNotContain(PayPrompt, Screen.Lines);
    }

    [Fact]
    public void EachPoliceModelNearbyCountsAsPolice()
    {
        foreach (string model in new[] { "police", "police2", "police3", "police4", "policeb", "fbi", "fbi2" })
        {
            // The car created and then left by walk stands at the player's start point, far from
            // the parked cars, so it is the only police nearby.
            Play("drive " + model, "walk", "drive sultan", "speed 45", "wait 100");
            Assert.Equal(1, Game.Player.WantedLevel);
        }
    }

    [Fact]
    public void TelescopeAloneCountsAsPolice()
    {
        Host host = Play();
        // Model.Equals compares hashes of the lower-cased name, so this finds the first car of
        // model police, the one by NearPolice, and buries it, leaving the telescope as the only
        // police mark in range.
        World.Entities.First(entity => entity.Model.Equals("Police")).Position = new Vector3(0f, 0f, -1000f);
        host.Run(NearPolice);
        host.Run("drive sultan");
        host.Run("speed 45");
        host.Run("wait 100");
        Assert.Equal(1, Game.Player.WantedLevel);
    }

    [Fact]
    public void BoundsMatchNoBand()
    {
        // At exactly 42 m/s or an engine health of 500, no rule fires.
        AssertQuiet(NearPolice, "drive sultan", "speed 42");
        AssertQuiet(NearPolice, "drive sultan", "engine 500");
    }

    [Fact]
    public void YAndNWithNoTicketPendingChangeNothing()
    {
        // Y and N before any ticket must not pay, refuse or start anything; a later ticket still
        // works as usual.
        Play(NearPolice, "drive sultan", "Y", "N", "speed 45", "wait 100", "speed 0", "wait 100");
        Assert.Contains(PayPrompt, Screen.Lines);
        Assert.Equal(1, Game.Player.WantedLevel);
        Assert.Equal(10000, Game.Player.Money);
    }

    [Fact]
    public void NumPad3SpawnsUpToFiveGuards()
    {
        // Host turns a single word that names a Windows Forms key into a key press for every
        // script.
        Host host = Play("NumPad3");
        Ped guard = Guards().Single();
        Assert.Contains("help: Guard Spawned! (2500 ms)", Screen.Lines);
        Assert.Contains(guard.Model.ToString(), new[] { "u_m_m_bankman", "u_m_m_fibarchitect", "G_M_M_ArmBoss_01", "ig_fbisuit_01", "s_m_y_doorman_01" });
        // With heading 0 the stub's ForwardVector is (0, 1, 0), so a guard 5 m ahead of the start
        // point (-1037, -2737, 20) lands at Y -2732.
        Assert.Equal("X:-1037 Y:-2732 Z:20", guard.Position.ToString());
        // Group 0 is what the stub's GET_PLAYER_GROUP returns for player 0; Distinct allows the
        // call to be repeated, but only with these arguments.
        Assert.Equal(new[] { "native: SET_PED_AS_GROUP_MEMBER(" + guard.Handle + ", 0)" }, Screen.Lines.Where(line => line.StartsWith("native: SET_PED_AS_GROUP_MEMBER")).Distinct());
        Assert.Contains("native: SET_PED_ARMOUR(" + guard.Handle + ", 50000, 0)", Screen.Lines);
        Assert.Contains("native: SET_PED_INFINITE_AMMO(" + guard.Handle + ", 453432689, 200, True, True)", Screen.Lines);
        // One press plus five more still leaves five guards.
        for (int i = 0; i < 5; i++) host.Run("NumPad3");
        Assert.Equal(5, Guards().Length);
    }

    [Fact]
    public void NumPad6RemovesTheNewestGuard()
    {
        // With no guards, NumPad6 shows nothing.
        Host host = Play("NumPad6");
        Assert.Empty(Help());
        host.Run("NumPad3");
        host.Run("NumPad3");
        host.Run("NumPad6");
        Assert.Contains("help: Guard Removed! (2500 ms)", Screen.Lines);
        // Removing kills the newest guard, but the world keeps dead peds, so it is still counted
        // here.
        Assert.Equal(new[] { false, true }, Guards().Select(guard => guard.IsDead));
        host.Run("NumPad6");
        Assert.True(Guards()[0].IsDead);
    }

    [Fact]
    public void GuardsDieWithThePlayerAndDeadGuardsAreForgotten()
    {
        Play("NumPad3", "NumPad3", "die", "wait 100");
        Assert.All(Guards(), guard => Assert.True(guard.IsDead));
        // A fresh game with five guards; the third is killed from outside the script.
        Host host = Play("NumPad3", "NumPad3", "NumPad3", "NumPad3", "NumPad3");
        Guards()[2].Kill();
        host.Run("wait 20");
        host.Run("NumPad3");
        // After a tick the dead guard no longer counts toward the five, so a sixth ped is created.
        Assert.Equal(6, Guards().Length);
    }

    [Fact]
    public void PShowsThePlayerPosition()
    {
        Play("goto 1 2.5 3", "P");
        // The position text is followed by a second space before the duration.
        Assert.Contains("help: Player position: X:1 Y:2.5 Z:3  (15000 ms)", Screen.Lines);
    }

    [Fact]
    public void PageDownTurnsTheRulesOffAndDropsTheTicketPageUpTurnsThemOn()
    {
        // With the rules off, speeding near police brings no wanted level.
        Host host = Play(NearPolice, "drive sultan", "PageDown", "speed 45", "wait 100");
        Assert.Contains("notify: Real Police Offenses by Alrolor turned off\nTo turn it on again press PageUp", Screen.Lines);
        Assert.Equal(0, Game.Player.WantedLevel);
        host.Run("PageUp");
        host.Run("wait 100");
        Assert.Contains("notify: Real Police Offenses by Alrolor turned on\nTo turn it off again press PageDown", Screen.Lines);
        Assert.Equal(1, Game.Player.WantedLevel);
        // Turning off and on again drops the pending ticket, so stopping brings no pay prompt.
        host.Run("PageDown");
        host.Run("PageUp");
        host.Run("speed 0");
        host.Run("wait 100");
        Assert.DoesNotContain(PayPrompt, Screen.Lines);
    }

    [Fact]
    public void OnAndOffKeysComeFromTheSettingsFile()
    {
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(Path.Combine(folder, "scripts"));
        // 112 and 113 are the Keys values of F1 and F2, the keys pressed below.
        File.WriteAllText(Path.Combine(folder, "scripts", "RealLife.ini"), "[SETTING]\nturnmodon=112\nturnmodoff=113\n");
        string before = Environment.CurrentDirectory;
        // The stub's ScriptSettings.Load reads from the current folder, so it must point at the
        // temporary folder while the host is built and first ticks, and is put back afterwards so
        // other tests find no file.
        Environment.CurrentDirectory = folder;
        Host host;
        try
        {
            host = Play("PageDown");
        }
        finally
        {
            Environment.CurrentDirectory = before;
        }
        // With other keys set, PageDown no longer turns the rules off.
        Assert.DoesNotContain(Screen.Lines, line => line.Contains("turned off"));
        host.Run("F2");
        Assert.Contains("notify: Real Police Offenses by Alrolor turned off\nTo turn it on again press PageUp", Screen.Lines);
        host.Run("F1");
        Assert.Contains("notify: Real Police Offenses by Alrolor turned on\nTo turn it off again press PageDown", Screen.Lines);
    }
}
