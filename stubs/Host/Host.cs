// Stands in for ScriptHookVDotNet and the game: loads RealLife.dll, creates each script in it, and
// plays the game by commands read one a line from standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using GTA;
using GTA.Math;

public class Host
{
    private readonly List<Script> scripts = new List<Script>();
    private readonly Dictionary<string, string> lastOfKind = new Dictionary<string, string>();
    private int printed = 0;

    public Host()
    {
        Game.Start();
        foreach (Type type in Assembly.Load("RealLife").GetTypes().Where(type => type.IsSubclassOf(typeof(Script))))
        {
            scripts.Add((Script)Activator.CreateInstance(type));
        }
    }

    public static void Main()
    {
        Host host = new Host();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            host.Run(line);
        }
    }

    public void Run(string line)
    {
        string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        Ped ped = Game.Player.Character;
        Vehicle vehicle = ped.CurrentVehicle;
        float x, y, z;
        System.Windows.Forms.Keys key;
        if (words.Length == 0) return;
        else if (words.Length == 2 && words[0] == "wait" && Number(words[1], out x)) Wait((int)x);
        else if (words.Length == 2 && words[0] == "drive") ped.CurrentVehicle = World.CreateVehicle(words[1], ped.Position);
        else if (words.Length == 2 && words[0] == "speed" && vehicle != null && Number(words[1], out x)) vehicle.Speed = x;
        else if (words.Length == 2 && words[0] == "engine" && vehicle != null && Number(words[1], out x)) vehicle.EngineHealth = x;
        else if (words.Length == 4 && words[0] == "goto" && Number(words[1], out x) && Number(words[2], out y) && Number(words[3], out z))
        {
            ped.Position = new Vector3(x, y, z);
            if (vehicle != null) vehicle.Position = ped.Position;
        }
        else if (words.Length == 1 && words[0] == "walk") ped.CurrentVehicle = null;
        else if (words.Length == 1 && words[0] == "die") ped.Kill();
        else if (words.Length == 1 && words[0] == "respawn")
        {
            ped.IsDead = false;
            ped.CurrentVehicle = null;
            // The game clears the wanted level of a player who died.
            Game.Player.WantedLevel = 0;
        }
        else if (words.Length == 1 && Enum.TryParse(words[0], out key)) scripts.ForEach(script => script.RaiseKey(key));
        else Console.WriteLine("error: not a command: " + line);
        Print();
    }

    private static bool Number(string word, out float value)
    {
        return float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    // Game time passes, each script ticking every Interval ms.
    private void Wait(int ms)
    {
        for (int end = Game.GameTime + ms; Game.GameTime < end; )
        {
            Game.GameTime += System.Math.Max(1, scripts.Min(script => script.Interval));
            scripts.ForEach(script => script.RaiseTick());
            Print();
        }
    }

    // Prints what the game showed and did since the last call; a line equal to the one just before
    // it of the same kind is left out.
    private void Print()
    {
        for (; printed < Screen.Lines.Count; printed++)
        {
            string line = Screen.Lines[printed];
            string kind = line.Substring(0, line.IndexOf(':'));
            string last;
            if (!lastOfKind.TryGetValue(kind, out last) || last != line) Console.WriteLine(line);
            lastOfKind[kind] = line;
        }
    }
}
