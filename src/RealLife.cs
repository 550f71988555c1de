/*
 * Runs a traffic-police layer on top of the game. A tick handler watches the player's road vehicle
 * whenever certain police vehicle models or a certain prop are nearby, warns about speeding or
 * engine damage, and escalates to a wanted level. Going over the upper speed limit opens a ticket:
 * the player must stop and answer Y or N, which the key handler records in flags that the next
 * tick acts on. Driving on after the 12-second deadline starts a pursuit instead. On its first
 * tick it places persistent police cars and a telescope prop at fixed points, and keys also spawn
 * or remove armoured companion peds, show the player position, and switch the feature off or on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GTA;
using GTA.Math;
using GTA.Native;

/// <summary>
/// Derives from Script, so the script host constructs it and raises its Tick and key events.
/// </summary>
public class RealLife : Script
{
    /// <summary>
    /// Absolute game time in milliseconds at which the ticket deadline passes, or 0 when no
    /// deadline is running.
    /// </summary>
    private int startTime;
    /// <summary>
    /// Upper limit on companions, checked before NumPad3 spawns another one.
    /// </summary>
    private int max_companions = 5;
    /// <summary>
    /// Companions spawned with NumPad3, with the newest at the end; dead ones are pruned each tick.
    /// </summary>
    private List<Ped> group_members = new List<Ped>();
    /// <summary>
    /// Milliseconds between opening a ticket and the pursuit deadline.
    /// </summary>
    private int waitTime = 12000;
    private bool timerStarted = false;
    /// <summary>
    /// The settings file is read once, when the script is constructed, and each field reads it
    /// separately; PageUp and PageDown are the defaults if the entry is missing.
    /// </summary>
    private int keypresson = ScriptSettings.Load("scripts\\RealLife.ini").GetValue<int>("SETTING", "turnmodon", (int)System.Windows.Forms.Keys.PageUp);
    private int keypressoff = ScriptSettings.Load("scripts\\RealLife.ini").GetValue<int>("SETTING", "turnmodoff", (int)System.Windows.Forms.Keys.PageDown);
    /// <summary>
    /// Master switch. When false, the tick returns before any police check, and every key except
    /// the turn-on key does nothing.
    /// </summary>
    private bool modActive = true;
    /// <summary>
    /// Set at the end of the spawn loop, so the fixed police cars and prop are created only once.
    /// </summary>
    private bool cops = false;
    private bool welcomeMessage = false;
    private bool isEntityHeli = false;
    private bool isEntityPlane = false;
    private bool isEntityBoat = false;
    private bool isEntityBicycle = false;
    /// <summary>
    /// Set by Y or N in OnKeyUp while a ticket question is open. OnTick applies them only when the
    /// car is stopped, then clears them.
    /// </summary>
    private bool accepted = false;
    private bool refused = false;
    private bool questionActive = false;
    /// <summary>
    /// True while a ticket is pending; it suppresses the milder 36 to 42 speed warning.
    /// </summary>
    private bool noWarning = false;
    /// <summary>
    /// Nonzero means a ticket is pending. It is reset to 0 when the ticket is paid or refused, a
    /// pursuit starts, the player dies, or the feature is turned off.
    /// </summary>
    private int warning = 0;

    public RealLife()
    {
        Tick += OnTick;

        KeyDown += OnKeyDown;
        KeyUp += OnKeyUp;
        // OnTick runs every 10 ms.
        Interval = 10;
    }
    /// <summary>
    /// Shows text as a help message for time milliseconds.
    /// </summary>
    public void PrintText(string text, int time)
    {
        Function.Call(Hash.SET_TEXT_COLOUR, 49, 136, 222, 255);
        Function.Call(Hash._SET_TEXT_COMPONENT_FORMAT, "STRING");
        Function.Call(Hash._ADD_TEXT_COMPONENT_STRING, text);
        Function.Call(Hash._DISPLAY_HELP_TEXT_FROM_STRING_LABEL, time, 1);
    }
    /// <summary>
    /// Reads the plate of the player's vehicle, so the player must be in one; OnTick calls it only
    /// after checking that the vehicle exists. Next(105, 999) gives a unit number from 105 to 998.
    /// </summary>
    public void PoliceText()
    {
        Random rnd = new Random();

        Ped ped = Game.Player.Character;
        Vehicle vehicle = Function.Call<Vehicle>(Hash.GET_VEHICLE_PED_IS_USING, ped, false);
        PrintText("POLICE: This is unit " + rnd.Next(105, 999) + ", vehicle didn't stop and we're in pursuit now. Plate number is " + vehicle.NumberPlate + "!", 6500);
    }
    /// <summary>
    /// Has the same vehicle requirement as PoliceText and is used when the player refuses the
    /// ticket.
    /// </summary>
    public void PoliceText2()
    {
        Ped ped = Game.Player.Character;
        Vehicle vehicle = Function.Call<Vehicle>(Hash.GET_VEHICLE_PED_IS_USING, ped, false);
        PrintText("POLICE: Suspect is resisting the speeding ticket. Plate number is " + vehicle.NumberPlate + ", we're in pursuit!", 6500);
    }
    public void NotifyText(string text)
    {
        UI.Notify(text);
    }
    /// <summary>
    /// For example, at GameTime 50000 the deadline becomes 62000; OnTick compares GameTime against
    /// it.
    /// </summary>
    void StartTimer()
    {
        timerStarted = true;
        startTime = Game.GameTime + waitTime;
    }
    /// <summary>
    /// Called only when the player accepts the ticket, and the 650 matches the amount named in the
    /// thanks message.
    /// </summary>
    private void payTicket()
    {
        Player player = Game.Player;
        player.Money -= 650;
    }

    void OnTick(object sender, EventArgs e)
    {
        Player player = Game.Player;
        Ped ped = Game.Player.Character;
        // This is the vehicle the player is using. On foot it does not exist, and the tick ends at
        // the existence check below.
        Vehicle vehicle = Function.Call<Vehicle>(Hash.GET_VEHICLE_PED_IS_USING, ped, false);
        Vector3 pp = ped.Position;

        // Runs once because cops is set at its end. IsPersistent keeps the game from removing
        // these vehicles and the prop.
        while (!cops)
        {
            Vector3 spawn1 = new Vector3(-628.2053f, 290.1088f, 81.18893f);
            Vehicle police_one = World.CreateVehicle("Police", spawn1);
            police_one.IsPersistent = true;
            police_one.Heading = 90;
            Vector3 spawn2 = new Vector3(1288.655f, 849.359f, 105.0375f);
            Vehicle police_two = World.CreateVehicle("Police", spawn2);
            police_two.IsPersistent = true;
            Vector3 spawn3 = new Vector3(173.7699f, 191.7305f, 105.2278f);
            Vehicle police_three = World.CreateVehicle("Police2", spawn3);
            police_three.IsPersistent = true;
            police_three.Heading = 75;
            Vector3 spawn4 = new Vector3(2711.309f, 4751.568f, 43.85955f);
            Vehicle police_four = World.CreateVehicle("Police2", spawn4);
            police_four.IsPersistent = true;
            Vector3 spawn7 = new Vector3(964.2743f, 162.1605f, 80.34409f);
            Vehicle police_seven = World.CreateVehicle("Police3", spawn7);
            police_seven.IsPersistent = true;
            police_seven.Heading = 180;
            Vector3 spawn8 = new Vector3(1993.564f, 2604.684f, 54.30703f);
            Vehicle police_eight = World.CreateVehicle("Police3", spawn8);
            police_eight.IsPersistent = true;
            police_eight.Heading = 180;
            Vector3 spawn5 = new Vector3(667.2321f, 3528.822f, 33.79383f);
            Vehicle police_five = World.CreateVehicle("Police3", spawn5);
            police_five.IsPersistent = true;
            Vector3 spawn11 = new Vector3(-634.0299f, 290.4735f, 81.52164f);
            Prop telescope = World.CreateProp("prop_telescope_01", spawn11, false, true);
            telescope.IsPersistent = true;
            police_five.Heading = 180;
            cops = true;
            Script.Wait(10);
        }


        if (!welcomeMessage)
        {
            // Script.Wait pauses this script for 15 seconds, so nothing else in the tick runs
            // before the welcome appears.
            Script.Wait(15000);
            UI.Notify("Welcome to Alrolor's Real Police Offenses V1.4\nHope you'll have fun with it!");
            welcomeMessage = true;
        }

        // On player death every companion is killed and removed. The i-- after RemoveAt keeps the
        // index on the element that shifted into the freed slot.
        if (player.IsDead && group_members.Count > 0)
        {
            for (int i = 0; i < group_members.Count; i++)
            {
                group_members[i].Kill();
                group_members.RemoveAt(i--);
            }
        }

        // Same index pattern: each dead companion is dropped, so Count reflects only living ones
        // for the spawn limit.
        for (int i = 0; i < group_members.Count; i++) { if (group_members[i].IsDead) { group_members.RemoveAt(i--); } }
        // Everything below needs a vehicle, so on foot the tick ends here.
        if (!Entity.Exists(vehicle)) return;
        int hash = vehicle.Model.Hash;
        isEntityHeli = Function.Call<bool>(Hash.IS_THIS_MODEL_A_HELI, hash);
        isEntityPlane = Function.Call<bool>(Hash.IS_THIS_MODEL_A_PLANE, hash);
        isEntityBoat = Function.Call<bool>(Hash.IS_THIS_MODEL_A_BOAT, hash);
        isEntityBicycle = Function.Call<bool>(Hash.IS_THIS_MODEL_A_BICYCLE, hash);
        // The empty branch exempts helicopters, planes, boats and bicycles from all police checks.
        if (isEntityBicycle || isEntityHeli || isEntityPlane || isEntityBoat) { }
        else
        {
            // The tick ends here when the vehicle's model compares equal to any of these emergency
            // vehicle names.
            if (vehicle.Model.Equals("Police") || vehicle.Model.Equals("Police2") || vehicle.Model.Equals("Police3") || vehicle.Model.Equals("Police4") || vehicle.Model.Equals("FBI") || vehicle.Model.Equals("FBI2") || vehicle.Model.Equals("FireTruck") || vehicle.Model.Equals("Policeb") || vehicle.Model.Equals("PoliceT") || vehicle.Model.Equals("PoliceOld1") || vehicle.Model.Equals("PoliceOld2") || vehicle.Model.Equals("Ambulance")) return;
            float radius = 350;
            // Seven searches within 350 units, each for one vehicle model hash, plus one prop
            // search below. Finding any of them enables the checks.
            Vehicle copVehicle1 = Function.Call<Vehicle>(Hash.GET_CLOSEST_VEHICLE, pp.X, pp.Y, pp.Z, radius, 2046537925, 70);
            Vehicle copVehicle2 = Function.Call<Vehicle>(Hash.GET_CLOSEST_VEHICLE, pp.X, pp.Y, pp.Z, radius, 2667966721, 70);
            Vehicle copVehicle3 = Function.Call<Vehicle>(Hash.GET_CLOSEST_VEHICLE, pp.X, pp.Y, pp.Z, radius, 1912215274, 70);
            Vehicle copVehicle4 = Function.Call<Vehicle>(Hash.GET_CLOSEST_VEHICLE, pp.X, pp.Y, pp.Z, radius, 2321795001, 70);
            Vehicle copVehicle5 = Function.Call<Vehicle>(Hash.GET_CLOSEST_VEHICLE, pp.X, pp.Y, pp.Z, radius, 4260343491, 70);
            Vehicle copVehicle6 = Function.Call<Vehicle>(Hash.GET_CLOSEST_VEHICLE, pp.X, pp.Y, pp.Z, radius, 1127131465, 70);
            Vehicle copVehicle7 = Function.Call<Vehicle>(Hash.GET_CLOSEST_VEHICLE, pp.X, pp.Y, pp.Z, radius, 2647026068, 70);
            Prop nearbyTelescope = Function.Call<Prop>(Hash.GET_CLOSEST_OBJECT_OF_TYPE, pp.X, pp.Y, pp.Z, radius, 1186047406, true);
            if (!modActive) { return; }
            else
            {
                if (Entity.Exists(copVehicle1) || Entity.Exists(copVehicle2) || Entity.Exists(copVehicle3) || Entity.Exists(copVehicle4) || Entity.Exists(copVehicle5) || Entity.Exists(copVehicle6) || Entity.Exists(copVehicle7) || (Entity.Exists(nearbyTelescope) && modActive))
                {
                    float speed = vehicle.Speed;
                    // Between 36 and 42, with no wanted level and no pending ticket, the police
                    // only warn.
                    if (speed > 36 && speed < 42 && player.WantedLevel < 1 && !noWarning)
                    {
                        Random randomizer = new Random();
                        // Next(1, 3) returns 1 or 2, so each message is picked about half the
                        // time.
                        int tip = randomizer.Next(1, 3);
                        if (tip == 1)
                        {
                            PrintText("POLICE: You're driving over the speed limit for this area!\n Slow down immediately!", 2500);
                        }
                        else if (tip == 2)
                        {
                            PrintText("POLICE: Please slow down, you're driving over the allowed speed limit!", 2500);
                        }
                    }
                    else if (speed > 42 && player.WantedLevel < 1)
                    {
                        // Above 42 with no wanted level, a ticket opens. Setting wanted level 1
                        // stops this branch from firing again, because it requires WantedLevel <
                        // 1.
                        warning++;
                        player.WantedLevel = 1;
                        PrintText("POLICE: You are speeding! Stop the vehicle now to evade the trouble!", 3500);
                        // The deadline is set after this 3-second pause, so the 12 seconds count
                        // from after the message.
                        Script.Wait(3000);
                        StartTimer();
                        questionActive = true;
                        noWarning = true;
                    }
                    float healthC = vehicle.EngineHealth;
                    // Engine health bands: 700 to 860 warns, 500 to 700 gives a final warning, and
                    // below 500 sets wanted level 1. Every band requires no wanted level, so the
                    // messages stop once the player is wanted.
                    if (healthC < 860 && healthC > 700 && player.WantedLevel < 1 && modActive)
                    {
                        PrintText("POLICE: Your vehicle is damaged!\nPlease repair that car!", 2500);
                    }
                    else if (healthC < 700 && healthC > 500 && player.WantedLevel < 1 && modActive)
                    {
                        PrintText("POLICE: This is your final warning!\nRepair or leave the vehicle right now!", 3500);
                    }
                    else if (healthC < 500 && player.WantedLevel < 1 && modActive)
                    {
                        player.WantedLevel = 1;
                        PrintText("POLICE: Your vehicle is severly damaged, we must stop you!", 2500);
                        // Pauses this script for 35 seconds before the follow-up message, and no
                        // other check in the tick runs meanwhile.
                        Script.Wait(35000);
                        PrintText("POLICE: Stop the car immedeatly!", 2500);
                    }
                }
                // While the car stands still with a ticket pending, the prompt repeats every tick.
                // An answer from a key is applied on the first stopped tick after it is pressed.
                if (warning > 0 && vehicle.Speed == 0f)
                {
                    PrintText("POLICE: Please pay the ticket to avoid unnecessary trouble!", 2500);
                    UI.Notify("Press Y to pay the ticket\nPress N to refuse the ticket");
                    if (accepted)
                    {
                        // Accepting pays 650, clears the wanted level, and resets all ticket state
                        // so a new offence can open a fresh ticket.
                        PrintText("POLICE: Thanks for paying the 650$ ticket! Drive safe in the future!", 3000);
                        payTicket();
                        player.WantedLevel = 0;
                        warning = 0;
                        accepted = false;
                        questionActive = false;
                        timerStarted = false;
                        noWarning = false;
                        startTime = 0;
                    }
                    else if (refused)
                    {
                        // Refusing announces a pursuit and raises the wanted level to 2, with the
                        // same reset of ticket state.
                        PoliceText2();
                        player.WantedLevel = 2;
                        warning = 0;
                        refused = false;
                        questionActive = false;
                        timerStarted = false;
                        noWarning = false;
                        startTime = 0;
                    }
                }
                // If the deadline passes while the car is still moving and no answer has been
                // applied, a pursuit starts. For example, with a deadline of 62000, a tick at
                // GameTime 62010 with speed above 0 sets wanted level 2.
                if (timerStarted && Game.GameTime > startTime && vehicle.Speed > 0f && questionActive)
                {
                    timerStarted = false;
                    noWarning = false;
                    PoliceText();
                    player.WantedLevel = 2;
                    warning = 0;
                    questionActive = false;
                    startTime = 0;
                }
                // Death clears any pending ticket and answer so they do not carry over after
                // respawn; this is reached only while in a checked vehicle.
                if (ped.IsDead)
                {
                    timerStarted = false;
                    noWarning = false;
                    warning = 0;
                    questionActive = false;
                    startTime = 0;
                    if (refused) refused = false;
                    if (accepted) accepted = false;
                }
            }
        }
    }

    private void OnKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
    {
    }
    /// <summary>
    /// Only the first matching branch runs for each key release.
    /// </summary>
    void OnKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
    {
        // Spawns a companion only while fewer than max_companions are alive and the feature is on.
        if (e.KeyCode == System.Windows.Forms.Keys.NumPad3 && group_members.Count < max_companions && modActive)
        {
            PrintText("Guard Spawned!", 2500);
            Ped player_ped = Game.Player.Character;
            Player player = Game.Player;
            // Five units in front of the player, along the direction the player faces.
            Vector3 position = player_ped.Position + player_ped.ForwardVector * 5;
            List<string> bodyguard = new List<string>() { "u_m_m_bankman", "u_m_m_fibarchitect", "G_M_M_ArmBoss_01", "ig_fbisuit_01", "s_m_y_doorman_01" };
            Random randomizer = new Random();
            // Next(0, Count) picks an index from 0 to 4, so any of the five models can appear.
            Ped bodyguard1 = World.CreatePed(bodyguard[randomizer.Next(0, bodyguard.Count)], position);
            group_members.Add(bodyguard1);
            // Joining the player's group makes the ped follow and assist the player.
            int groupId = Function.Call<int>(Hash.GET_PLAYER_GROUP, player.Handle);
            Function.Call(Hash.SET_PED_AS_GROUP_MEMBER, bodyguard1.Handle, groupId);
            bodyguard1.Task.ClearAllImmediately();
            Function.Call(Hash.SET_PED_ARMOUR, bodyguard1, 50000, 0);
            Function.Call(Hash.SET_PED_CAN_SWITCH_WEAPON, bodyguard1, true);
            Function.Call(Hash.SET_PED_INFINITE_AMMO, bodyguard1.Handle, 453432689, 200, true, true);
            Function.Call(Hash.SET_PED_INFINITE_AMMO, bodyguard1, 453432689, 200, true, true);

            Function.Call(Hash.SET_PED_AS_GROUP_MEMBER, bodyguard1, groupId);
        }
        else if (e.KeyCode == System.Windows.Forms.Keys.NumPad6 && modActive && group_members.Count > 0)
        {
            // Removes the newest companion first, in last-in, first-out order.
            group_members[group_members.Count - 1].Kill();
            group_members.RemoveAt(group_members.Count - 1);
            PrintText("Guard Removed!", 2500);
        }
        else if (e.KeyCode == System.Windows.Forms.Keys.P && modActive)
        {
            Ped ped = Game.Player.Character;
            PrintText("Player position: " + ped.Position + " ", 15000);
        }
        else if (e.KeyCode == (System.Windows.Forms.Keys)keypressoff && modActive)
        {
            // Clears all ticket state as well, so turning the feature back on starts without a
            // pending ticket.
            UI.Notify("Real Police Offenses by Alrolor turned off\nTo turn it on again press PageUp");
            modActive = false;
            timerStarted = false;
            noWarning = false;
            warning = 0;
            questionActive = false;
            startTime = 0;
            if (refused) refused = false;
            if (accepted) accepted = false;
        }
        else if (e.KeyCode == (System.Windows.Forms.Keys)keypresson && !modActive)
        {
            UI.Notify("Real Police Offenses by Alrolor turned on\nTo turn it off again press PageDown");
            modActive = true;
        }
        else if (e.KeyCode == System.Windows.Forms.Keys.Y && questionActive)
        {
            // Only records the answer; OnTick applies it once the vehicle is stopped.
            accepted = true;
        }
        else if (e.KeyCode == System.Windows.Forms.Keys.N && questionActive)
        {
            refused = true;
        }
    }
}
