 /*
  * Spawns three persistent vehicles once, shows a delayed welcome notification, and keeps a
  * companion list in step with deaths. While the player is in a vehicle, it also reacts to nearby
  * vehicles of five model hashes by checking the player's speed and engine health. OnTick does all
  * the work, and the cops and welcomeMessage flags make the one-time steps run on the first tick
  * only. The Wait calls inside the tick pause this script, so the next checks start only after a
  * warning's wait ends.
  */
 using System;
using System.Windows.Forms;
using System.Collections.Generic;

using GTA;
using GTA.Math;
using GTA.Native;

public class RealLife : Script {

	/// <summary>
	/// Both flags start false and are set to true once their one-time step has run; nothing resets
	/// them.
	/// </summary>
	bool cops, welcomeMessage;
	int max_companions = 5;
	/// <summary>
	/// The code here only removes entries, when a companion dies or when the player dies.
	/// </summary>
	List <GTA.Ped> group_members = new List <GTA.Ped> ();

	public RealLife()
	{
		cops = false;
		welcomeMessage = false;
		Tick += OnTick;
		KeyDown += OnKeyDown;
		KeyUp += OnKeyUp;
		// OnTick is scheduled every 10 ms unless a Wait inside it is still running.
		Interval = 10;
	}
	/// <summary>
	/// Hands the text and its display time to a chain of natives; NotifyText uses UI.Notify
	/// instead.
	/// </summary>
	public void PrintText (string text, int time) {
		Function.Call((Hash)0xBE6B23FFA53FB442, 49, 136, 222, 255);
		Function.Call((Hash)0xB87A37EEB7FAA67D, "STRING");
		Function.Call(Hash._0x6C188BE134E074AA, text);
		Function.Call(Hash._0x9D77056A75570155, time, 1);
	}
	public void NotifyText (string text) {
		GTA.UI.Notify (text);
	}
	void OnTick (object sender, EventArgs e) 
	{
		Player player = Game.Player;
		GTA.Ped PlayerPed = Game.Player.Character;
		// If the player is on foot, the result does not exist, and the check further down ends the
		// tick early.
		Vehicle playerVehicle = Function.Call <GTA.Vehicle> (Hash.GET_VEHICLE_PED_IS_IN, PlayerPed, false);
		Vector3 PlayerPosition = PlayerPed.Position;
		if  (!cops) {
			GTA.UI.Notify("Welcome to Selnera's Real Life Mode V1.0\nHope you'll have fun with it!");
			PrintText("Vehicles should spawn now!", 2500); 
			// Spawn police car
			GTA.Math.Vector3 POSITION1 = new GTA.Math.Vector3(-628.2053f, 290.1088f, 81.18893f);
			Vehicle PoliceCar1 = World.CreateVehicle("Police", POSITION1);
			PoliceCar1.IsPersistent = true;
			PoliceCar1.Heading = 90f;
			// Spawn police car
			GTA.Math.Vector3 POSITION2 = new GTA.Math.Vector3(173.7699f, 191.7305f, 105.2278f);
			Vehicle PoliceCar2 = World.CreateVehicle("Police2", POSITION2);
			PoliceCar2.IsPersistent = true;
			PoliceCar2.Heading = 75f;
			// Spawn police car
			GTA.Math.Vector3 POSITION3 = new GTA.Math.Vector3(964.2743f, 162.1605f, 80.34409f);
			Vehicle PoliceCar3 = World.CreateVehicle("Police3", POSITION3);
			PoliceCar3.IsPersistent = true;
			PoliceCar3.Heading = 180f;
			cops = true;
			Wait(10);
		}
		if (!welcomeMessage) {
			Wait(15000);
			GTA.UI.Notify("Welcome to Selnera's Real Life Mode V1.0\nHope you'll have fun with it!");
			welcomeMessage = true;

		}
		if ((player.IsDead) && (group_members.Count > 0)) {
			// Stepping the index back after RemoveAt keeps the next entry from being skipped: with
			// three members, removing index 0 sets the index to -1, the loop raises it to 0, and
			// that slot now holds the former second member.
			for (int group_members_index = 0; group_members_index < group_members.Count; group_members_index ++) 
			{
				group_members [group_members_index].Kill ();
				group_members.RemoveAt (group_members_index); 
				group_members_index--;
			}
		}
		// Runs every tick, even while the player lives, and drops dead companions with the same
		// step-back removal.
		for (int group_members_index = 0; group_members_index < group_members.Count; group_members_index++) {
			if (group_members [group_members_index].IsDead) 
			{
				group_members.RemoveAt (group_members_index);
				group_members_index--;
			}
		}
		if (!Entity.Exists (playerVehicle)) {
			return;
		}
		float speedRadarRadius = 350f;
		// Each call looks for the closest vehicle of one model hash within 350 units of the
		// player, so five calls cover five models.
		Vehicle SpeedCam1 = Function.Call<GTA.Vehicle>(Hash.GET_CLOSEST_VEHICLE, PlayerPosition.X, PlayerPosition.Y, PlayerPosition.Z, speedRadarRadius, 2046537925, 70);
		Vehicle SpeedCam2 = Function.Call<GTA.Vehicle>(Hash.GET_CLOSEST_VEHICLE, PlayerPosition.X, PlayerPosition.Y, PlayerPosition.Z, speedRadarRadius, 2667966721, 70);
		Vehicle SpeedCam3 = Function.Call<GTA.Vehicle>(Hash.GET_CLOSEST_VEHICLE, PlayerPosition.X, PlayerPosition.Y, PlayerPosition.Z, speedRadarRadius, 1912215274, 70);
		Vehicle SpeedCam4 = Function.Call<GTA.Vehicle>(Hash.GET_CLOSEST_VEHICLE, PlayerPosition.X, PlayerPosition.Y, PlayerPosition.Z, speedRadarRadius, 2321795001, 70);
		Vehicle SpeedCam5 = Function.Call<GTA.Vehicle>(Hash.GET_CLOSEST_VEHICLE, PlayerPosition.X, PlayerPosition.Y, PlayerPosition.Z, speedRadarRadius, 4260343491, 70);
		if ((Entity.Exists (SpeedCam1)) || (Entity.Exists (SpeedCam2)) || (Entity.Exists (SpeedCam3)) || (Entity.Exists (SpeedCam4)) || (Entity.Exists (SpeedCam5))) { // Check if any police vehicle is nearby.
			float currentSpeed = playerVehicle.Speed;
			// A speed strictly between 38 and 42 only warns. Above 42 with a wanted level of 0 or
			// 1, the level is raised to 2. Above 42 with the level already at 2 or more, the third
			// branch runs. For example, at 45 with level 0 the level becomes 2, and the next pass
			// at 45 lands in the third branch.
			if ((currentSpeed > 38) && (currentSpeed < 42)) 
			{
				PrintText ("POLICE: Please slow down, you're driving over the speed limit!", 3500);
				// Waits a minute before the follow-up message, and no other check in this script
				// runs meanwhile.
				Wait (60000);
				PrintText ("POLICE:\nYou're driving too fast!\nStop the vehicle, right now!", 3500);
			}
			else if ((currentSpeed > 42) && (player.WantedLevel < 2))
			{
				player.WantedLevel = 2;
				PrintText ("POLICE:\nYou're driving too fast, we're chasing you now!\nStop the vehicle, right now!", 3500);
				Wait (60000);
				PrintText ("POLICE: Stop the vehicle now, you will hurt somebody!", 3500);
			}
			else if ((currentSpeed > 42) && (player.WantedLevel > 0))
			{
				PrintText ("POLICE: Stop the vehicle now, you will hurt somebody!", 3500);
				Wait (60000);
				PrintText ("POLICE: Please slow down, you're driving over the speed limit!", 3500);
			}
			float vehicleHealth = playerVehicle.EngineHealth; 
			// The engine health bands grow harsher below 860, below 700 and below 500; for
			// example, 650 gives the final warning.
			if ((vehicleHealth < 860f) && (vehicleHealth > 700f))
			{
				PrintText ("POLICE: You're vehicle is damaged!\nPlease repair that car!", 2500);
			}
			else if ((vehicleHealth < 700f) && (vehicleHealth > 500f))
			{
				PrintText ("POLICE: This is your final warning!\nRepair or leave the vehicle right now!", 3500);
			}
			else if (vehicleHealth < 500f)
			{
				// Raises to 2 and keeps a higher wanted level.
				player.WantedLevel = Math.Max(player.WantedLevel, 2);
				PrintText ("POLICE: We will stop you now!", 2500);
				Wait (35000);
				PrintText ("POLICE: Stop the car immedeatly!", 2500);
			}
		}
	}

	private void OnKeyDown(object sender, KeyEventArgs e)
	{
	}

	private void OnKeyUp(object sender, KeyEventArgs e)
	{

	}
}
