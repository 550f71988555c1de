/*
 * Sets up a game script whose tick handler is called about every 10 ms. On its first run the
 * handler spawns five police vehicles that the game keeps in the world, then waits 15 seconds and
 * shows a welcome notification; bool fields make both happen only once per script instance. Each
 * tick after that, it removes dead peds from group_members, or kills and removes all of them if
 * the player has died. When the player drives a road vehicle outside the emergency list and any of
 * five fixed-hash vehicles is within 350 units, the handler warns about speed and engine damage
 * with subtitles and can set the wanted level to 2. The Wait calls inside the handler pause this
 * script's ticks for up to 60 seconds.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using GTA.Native;

public class RealLife: Script
{
    private int max_companions = 5;
    /// <summary>
    /// The tick handler shrinks this list but never grows it: it drops dead members and empties it
    /// entirely once the player is dead.
    /// </summary>
    private List<Ped> group_members; // der vom player geklaute mob
    /// <summary>
    /// Turns true right after the police vehicles are spawned, so the spawn block runs on one tick
    /// only.
    /// </summary>
    bool cops;
    /// <summary>
    /// Guards the delayed welcome notification so it is shown once.
    /// </summary>
    bool welcomeMessage;
    /// <summary>
    /// These four flags are recomputed from the current vehicle's model on each tick that reaches
    /// the model checks, and are only read within that same tick.
    /// </summary>
    bool isEntityHeli;
    bool isEntityPlane;
    bool isEntityBoat;
    bool isEntityBicycle;

    public RealLife()
    {
        group_members = new List<Ped>();
        this.cops = false;
        this.welcomeMessage = false;
        this.isEntityHeli = false;
        this.isEntityPlane = false;
        this.isEntityBoat = false;
        this.isEntityBicycle = false;

        this.Tick += OnTick;
        this.KeyDown += OnKeyDown;
        this.KeyUp += OnKeyUp;

        // This sets the delay between ticks in milliseconds, but the Wait calls inside OnTick
        // stretch a single tick far beyond it.
        this.Interval = 10;
    }
    /// <summary>
    /// Shows a timed subtitle: the text goes into a "STRING" entry as one component, and time is
    /// the display duration in milliseconds.
    /// </summary>
    public void PrintText(string text, int time)
    {
        // The colour is set before the subtitle is queued.
        Function.Call(Hash.SET_TEXT_COLOUR, 49, 136, 222, 255);
        Function.Call(Hash._SET_TEXT_ENTRY_2, "STRING");
        Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, text);
        Function.Call(Hash._DRAW_SUBTITLE_TIMED, time, 1);
    }
    /// <summary>
    /// A thin wrapper over UI.Notify; OnTick calls UI.Notify directly instead.
    /// </summary>
    public void NotifyText(string text)
    {
        UI.Notify(text);
    }
    private void OnTick(object sender, EventArgs e)
    {
        // These values are read once at the start of the tick, so after any Wait further down they
        // still describe the moment the tick began.
        Player player = Game.Player;
        Ped playerPed = Game.Player.Character;
        // Passing false asks for the vehicle the ped is in right now. On foot this yields no
        // entity, which the Entity.Exists check further down turns into an early return.
        Vehicle playerActualVehicle = Function.Call<Vehicle>(Hash.GET_VEHICLE_PED_IS_IN, playerPed, false);
        Vector3 playerPosition = playerPed.Position;
        // The body runs at most twice. The first pass spawns the vehicles and sets cops, and the
        // next pass breaks; on every later tick the loop breaks at once.
        while (true) 
        { 
            if(!cops)
            {
                UI.Notify("Welcome to Selnera's Real Life Mode V1.0\nHope you'll have fun with it!");
                this.PrintText("Vehicles should spawn now!", 2500);
                // Five vehicles are spawned: Police twice, Police2 twice and Police3 once, at
                // fixed world positions. IsPersistent stops the game from despawning them, and
                // vehicles without a Heading keep the default rotation.
                Vector3 RockfordVehicle1Location = new Vector3(-628.2053f, 290.1088f, 81.18893f);
                Vehicle PoliceCruiserRockford = World.CreateVehicle("Police", RockfordVehicle1Location);
                PoliceCruiserRockford.IsPersistent = true;
                PoliceCruiserRockford.Heading = 90f;
                Vector3 SandyshoresVehicleLocation = new Vector3(1288.655f, 849.359f, 105.0375f);
                Vehicle PoliceCruiserSandy = World.CreateVehicle("Police", SandyshoresVehicleLocation);
                PoliceCruiserSandy.IsPersistent = true;
                Vector3 GrapeseedLoc = new Vector3(173.7699f, 191.7305f, 105.2278f);
                Vehicle PoliceUnmarkedGrapeseed = World.CreateVehicle("Police2", GrapeseedLoc);
                PoliceUnmarkedGrapeseed.IsPersistent = true;
                PoliceUnmarkedGrapeseed.Heading = 75f;
                Vector3 SandiHighwayLoc = new Vector3(2711.309f, 4751.568f, 43.85955f);
                Vehicle PolicecuvSandis = World.CreateVehicle("Police2", SandiHighwayLoc);
                PolicecuvSandis.IsPersistent = true;
                Vector3 ChilliadLocation = new Vector3(964.2743f, 162.1605f, 80.34409f);
                Vehicle PoliceBikeChilliad = World.CreateVehicle("Police3", ChilliadLocation);
                PoliceBikeChilliad.IsPersistent = true;
                PoliceBikeChilliad.Heading = 180f;
                // Setting the flag before Wait(10) is what makes the next loop pass take the break
                // branch.
                cops = true;
                Wait(10);
            }
            else
            {
                break;
            }
        }
        if(!welcomeMessage)
        {
            // On the first tick this blocks the script for 15 seconds, so pruning and the police
            // checks start only after the notification.
            Wait(15000);
            UI.Notify("Welcome to Selnera's Real Life Mode V1.0\nHope you'll have fun with it!");
            welcomeMessage = true;
        }
        // The i-- after RemoveAt keeps the index on the element that slid down. With 3 members,
        // index 0 is killed and removed three times until the list is empty.
        if (player.IsDead && group_members.Count > 0) // player tot?
        {
            for(int i = 0; i < group_members.Count; i++)// dann alle mobs killen
            {
                group_members[i].Kill();
                group_members.RemoveAt(i--);// Liste leeren
            }
        }
        // This uses the same step back after removal; living members stay in the list.
        for(int i=0; i<group_members.Count; i++)// gucke ob die mobs überhaupt noch da sind
        {
            if (group_members[i].IsDead)
            {
                group_members.RemoveAt(i--);// sonst aus liste entfernen
            }
        }
        if (!Entity.Exists(playerActualVehicle)) return;
        int playerActualModelHash = playerActualVehicle.Model.Hash;
        // The vehicle counts as a road vehicle only if all four native model checks return false.
        isEntityHeli = Function.Call<bool>(Hash.IS_THIS_MODEL_A_HELI, playerActualModelHash);
        isEntityPlane = Function.Call<bool>(Hash.IS_THIS_MODEL_A_PLANE, playerActualModelHash);
        isEntityBoat = Function.Call<bool>(Hash.IS_THIS_MODEL_A_BOAT, playerActualModelHash);
        isEntityBicycle = Function.Call<bool>(Hash.IS_THIS_MODEL_A_BICYCLE, playerActualModelHash);
        if(!isEntityBicycle && !isEntityHeli && !isEntityPlane && !isEntityBoat)
        {
            // While the player is in any of these emergency models, the tick ends without speed or
            // damage checks.
            if (playerActualVehicle.Model.Equals((Model)"Police") || playerActualVehicle.Model.Equals((Model)"Police2") || playerActualVehicle.Model.Equals((Model)"Police3") || playerActualVehicle.Model.Equals((Model)"Police4") || playerActualVehicle.Model.Equals((Model)"FBI")
            || playerActualVehicle.Model.Equals((Model)"FBI2") || playerActualVehicle.Model.Equals((Model)"FireTruck") || playerActualVehicle.Model.Equals((Model)"Policeb") || playerActualVehicle.Model.Equals((Model)"PoliceT") || playerActualVehicle.Model.Equals((Model)"PoliceOld1")
            || playerActualVehicle.Model.Equals((Model)"PoliceOld2") || playerActualVehicle.Model.Equals((Model)"Ambulance"))
            { return; } // hash any\every cop vehicle, ignore it
            float radius = 350f;
            // Each call searches for the closest vehicle of one fixed model hash within the
            // radius, using 70 as the search flags. The police logic runs only if at least one of
            // the five calls finds a vehicle.
            Vehicle copVehicles1 = Function.Call<Vehicle>(Hash.GET_CLOSEST_VEHICLE, playerPosition.X, playerPosition.Y, playerPosition.Z,
                radius, 2046537925, 70);
            Vehicle copVehicles2 = Function.Call<Vehicle>(Hash.GET_CLOSEST_VEHICLE, playerPosition.X, playerPosition.Y, playerPosition.Z,
                radius, 2667966721, 70);
            Vehicle copVehicles3 = Function.Call<Vehicle>(Hash.GET_CLOSEST_VEHICLE, playerPosition.X, playerPosition.Y, playerPosition.Z,
                radius, 1912215274, 70);
            Vehicle copVehicles4 = Function.Call<Vehicle>(Hash.GET_CLOSEST_VEHICLE, playerPosition.X, playerPosition.Y, playerPosition.Z,
                radius, 2321795001, 70);
            Vehicle copVehicles5 = Function.Call<Vehicle>(Hash.GET_CLOSEST_VEHICLE, playerPosition.X, playerPosition.Y, playerPosition.Z,
                radius, 4260343491, 70); // alles hashes von polizei und co, alte hashes (fbi2 und co)
            if (Entity.Exists(copVehicles1) || Entity.Exists(copVehicles2) 
            || Entity.Exists(copVehicles3) || Entity.Exists(copVehicles4) 
            || Entity.Exists(copVehicles5))
            {
                // At speed 38 with no wanted level, the first branch warns, pauses 60 s and warns
                // again. At 50 with no wanted level, the second branch sets the level to 2. On
                // later ticks at that level, the third branch repeats warnings without raising it.
                float playervehiclespeed = playerActualVehicle.Speed;
                if(playervehiclespeed >36f && playervehiclespeed < 42f && player.WantedLevel < 1) // zum 1. mal verhaften?
                {
                    this.PrintText("POLICE: Please slow down, you're driving over the speed limit!", 3500);
                    Wait(60000);
                    this.PrintText("POLICE:\nYou're driving too fast!\nStop the vehicle, right now!", 3500);
                } else if(playervehiclespeed > 42f && player.WantedLevel < 1) // 2.Mal
                {
                    player.WantedLevel = 2;
                    this.PrintText("POLICE:\nYou're driving too fast, we're chasing you now!\nStop the vehicle, right now!", 3500);
                    Wait(60000);
                    this.PrintText("POLICE: Stop the vehicle now, you will hurt somebody!", 3500);
                } else if(playervehiclespeed > 42f && player.WantedLevel > 0 && player.WantedLevel < 3) // 2.  hoffentlich. seit verhaftungen (spam)
                {
                    this.PrintText("POLICE: Stop the vehicle now, you will hurt somebody!", 3500);
                    Wait(60000);
                    this.PrintText("POLICE: Please slow down, you're driving over the speed limit!", 3500);
                }
                // The health checks apply only at wanted level 0, so a speeding branch that set
                // level 2 earlier in this tick skips them. For example, 800 gives the repair
                // warning, 600 the final warning, and 400 sets level 2 and pauses 35 s.
                float playerActualVehicleHealth = playerActualVehicle.EngineHealth;
                if(playerActualVehicleHealth < 860f && playerActualVehicleHealth > 700f && player.WantedLevel < 1) // verwarnung erhalten?
                {
                    this.PrintText("POLICE: You're vehicle is damaged!\nPlease repair that car!", 2500);
                } else if(playerActualVehicleHealth < 700f && playerActualVehicleHealth > 500f && player.WantedLevel < 1)
                {
                    this.PrintText("POLICE: This is your final warning!\nRepair or leave the vehicle right now!", 3500);
                } else if(playerActualVehicleHealth < 500f && player.WantedLevel < 1)
                {
                    player.WantedLevel = 2;
                    this.PrintText("POLICE: We will stop you now!", 2500);
                    Wait(35000);
                    this.PrintText("POLICE: Stop the car immedeatly!", 2500);
                }
            }
        }
    }
    /// <summary>
    /// Subscribed in the constructor; the empty bodies leave key presses without effect.
    /// </summary>
    private void OnKeyDown(object sender, KeyEventArgs e)
    {
    }
    private void OnKeyUp(object sender, KeyEventArgs e)
    {

    }
}
