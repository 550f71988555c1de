// Stands in for ScriptHookVDotNet's v2 scripting API and the game: a small world that holds only
// what src/RealLife.cs calls, under the API's names, for the host in stubs/Host and the tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using GTA.Math;

namespace GTA
{
    public abstract class Script
    {
        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;

        public int Interval { get; set; }

        // The game goes on while the script waits.
        public static void Wait(int ms)
        {
            // Only the clock moves and no other script ticks meanwhile, whereas in
            // ScriptHookVDotNet Wait yields while the game and the other scripts run on.
            Game.GameTime += ms;
        }

        internal void RaiseTick()
        {
            if (Tick != null) Tick(this, EventArgs.Empty);
        }

        internal void RaiseKey(Keys key)
        {
            if (KeyDown != null) KeyDown(this, new KeyEventArgs(key));
            if (KeyUp != null) KeyUp(this, new KeyEventArgs(key));
        }
    }

    public static class Game
    {
        public static Player Player { get; private set; }
        public static int GameTime { get; internal set; }

        internal static void Start()
        {
            GameTime = 0;
            World.Entities.Clear();
            Screen.Lines.Clear();
            Player = new Player(new Ped("player_zero", new Vector3(-1037f, -2737f, 20f)));
        }
    }

    public sealed class Player
    {
        private int money = 10000;
        private int wantedLevel = 0;

        internal Player(Ped character)
        {
            Character = character;
        }

        // The player's index; the only player is 0.
        public int Handle { get { return 0; } }
        public Ped Character { get; private set; }
        public bool IsDead { get { return Character.IsDead; } }

        public int Money
        {
            get { return money; }
            set { if (value != money) Screen.Add("money", value.ToString()); money = value; }
        }

        public int WantedLevel
        {
            get { return wantedLevel; }
            set { if (value != wantedLevel) Screen.Add("wanted level", value.ToString()); wantedLevel = value; }
        }
    }

    public abstract class Entity
    {
        private static int handles = 0;

        internal Entity(Model model, Vector3 position)
        {
            Handle = ++handles;
            Model = model;
            Position = position;
        }

        public int Handle { get; private set; }
        public Model Model { get; private set; }
        public Vector3 Position { get; set; }
        public float Heading { get; set; }
        public bool IsPersistent { get; set; }
        public bool IsDead { get; internal set; }

        public static bool Exists(Entity entity)
        {
            // Only null counts as missing here; ScriptHookVDotNet also asks the game, so an entity
            // deleted there gives false.
            return entity != null;
        }
    }

    public sealed class Ped : Entity
    {
        internal Ped(Model model, Vector3 position) : base(model, position)
        {
            Task = new Tasks(this);
        }

        public Tasks Task { get; private set; }
        internal Vehicle CurrentVehicle { get; set; }

        public Vector3 ForwardVector
        {
            get
            {
                double radians = Heading * System.Math.PI / 180;
                return new Vector3((float)-System.Math.Sin(radians), (float)System.Math.Cos(radians), 0f);
            }
        }

        public void Kill()
        {
            IsDead = true;
            Screen.Add("killed", Model + " " + Handle);
        }
    }

    public sealed class Tasks
    {
        private readonly Ped ped;

        internal Tasks(Ped ped)
        {
            this.ped = ped;
        }

        public void ClearAllImmediately()
        {
            Screen.Add("native", "Task.ClearAllImmediately(" + ped.Handle + ")");
        }
    }

    public sealed class Vehicle : Entity
    {
        internal Vehicle(Model model, Vector3 position) : base(model, position)
        {
            EngineHealth = 1000f;
            NumberPlate = "84LS" + Handle.ToString("D4");
        }

        public string NumberPlate { get; private set; }
        // In metres per second.
        public float Speed { get; set; }
        public float EngineHealth { get; set; }
    }

    public sealed class Prop : Entity
    {
        internal Prop(Model model, Vector3 position) : base(model, position)
        {
        }
    }

    public struct Model
    {
        private readonly string name;
        private readonly int hash;

        // The game's hash of a name: Jenkins one-at-a-time over the lower-cased name.
        public Model(string name)
        {
            uint value = 0;
            foreach (char c in name.ToLowerInvariant())
            {
                value += c;
                value += value << 10;
                value ^= value >> 6;
            }
            value += value << 3;
            value ^= value >> 11;
            value += value << 15;
            this.name = name;
            hash = unchecked((int)value);
        }

        public int Hash { get { return hash; } }

        public bool Equals(Model model)
        {
            return hash == model.hash;
        }

        public static implicit operator Model(string name)
        {
            return new Model(name);
        }

        public override string ToString()
        {
            return name;
        }
    }

    public static class World
    {
        internal static readonly List<Entity> Entities = new List<Entity>();

        public static Vehicle CreateVehicle(Model model, Vector3 position)
        {
            // Any model name gives a vehicle here, while ScriptHookVDotNet returns null for a
            // model that cannot be loaded as a vehicle.
            return Add(new Vehicle(model, position));
        }

        public static Ped CreatePed(Model model, Vector3 position)
        {
            return Add(new Ped(model, position));
        }

        public static Prop CreateProp(Model model, Vector3 position, bool dynamic, bool placeOnGround)
        {
            // Both flags are ignored, so the prop stays where it is put, whereas ScriptHookVDotNet
            // lowers it to the ground when placeOnGround is true.
            return Add(new Prop(model, position));
        }

        private static T Add<T>(T entity) where T : Entity
        {
            Entities.Add(entity);
            Screen.Add("created", entity.Model + " " + entity.Handle + " at " + entity.Position);
            return entity;
        }
    }

    public static class UI
    {
        public static void Notify(string message)
        {
            Screen.Add("notify", message);
        }
    }

    // What the game showed and did, in order, each line as "kind: text": help texts, notifications,
    // natives that only change a ped or the text style, entities created and killed, wanted level
    // and money.
    internal static class Screen
    {
        internal static readonly List<string> Lines = new List<string>();

        internal static void Add(string kind, string text)
        {
            Lines.Add(kind + ": " + text);
        }
    }

    public sealed class ScriptSettings
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        // The path is taken from the game folder, the current folder here.
        public static ScriptSettings Load(string filename)
        {
            ScriptSettings settings = new ScriptSettings();
            string path = filename.Replace('\\', Path.DirectorySeparatorChar);
            string section = "";
            if (!File.Exists(path)) return settings;
            foreach (string line in File.ReadAllLines(path))
            {
                string text = line.Trim();
                int equals = text.IndexOf('=');
                if (text.StartsWith("[") && text.EndsWith("]")) section = text.Substring(1, text.Length - 2);
                else if (equals > 0) settings.values[section + "]" + text.Substring(0, equals).Trim()] = text.Substring(equals + 1).Trim();
            }
            return settings;
        }

        public T GetValue<T>(string section, string name, T defaultvalue)
        {
            string value;
            if (!values.TryGetValue(section + "]" + name, out value)) return defaultvalue;
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
