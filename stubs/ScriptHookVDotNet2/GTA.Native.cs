// Stands in for ScriptHookVDotNet's v2 scripting API and the game: the natives that
// src/RealLife.cs calls, each worked out from the stand-in's world.
using System;
using System.Collections.Generic;
using System.Linq;
using GTA.Math;

namespace GTA.Native
{
    /// <summary>
    /// Members here count up from 0 in order, unlike ScriptHookVDotNet, where each member's value
    /// is the hash of its native.
    /// </summary>
    public enum Hash : ulong
    {
        _SET_TEXT_COMPONENT_FORMAT,
        _ADD_TEXT_COMPONENT_STRING,
        _DISPLAY_HELP_TEXT_FROM_STRING_LABEL,
        SET_TEXT_COLOUR,
        GET_VEHICLE_PED_IS_USING,
        IS_THIS_MODEL_A_HELI,
        IS_THIS_MODEL_A_PLANE,
        IS_THIS_MODEL_A_BOAT,
        IS_THIS_MODEL_A_BICYCLE,
        GET_CLOSEST_VEHICLE,
        GET_CLOSEST_OBJECT_OF_TYPE,
        GET_PLAYER_GROUP,
        SET_PED_AS_GROUP_MEMBER,
        SET_PED_ARMOUR,
        SET_PED_CAN_SWITCH_WEAPON,
        SET_PED_INFINITE_AMMO,
    }

    public sealed class InputArgument
    {
        internal readonly object Value;

        private InputArgument(object value)
        {
            Value = value;
        }

        // A model hash above int.MaxValue comes as uint, so every whole number is kept as its 32 bits.
        public static implicit operator InputArgument(int value) { return new InputArgument(unchecked((uint)value)); }
        public static implicit operator InputArgument(uint value) { return new InputArgument(value); }
        public static implicit operator InputArgument(float value) { return new InputArgument(value); }
        public static implicit operator InputArgument(bool value) { return new InputArgument(value); }
        public static implicit operator InputArgument(string value) { return new InputArgument(value); }
        public static implicit operator InputArgument(Entity value) { return new InputArgument(value); }

        public override string ToString()
        {
            Entity entity = Value as Entity;
            return entity != null ? entity.Handle.ToString() : Value.ToString();
        }
    }

    public static class Function
    {
        private static readonly Dictionary<Hash, string[]> kinds = new Dictionary<Hash, string[]>()
        {
            { Hash.IS_THIS_MODEL_A_HELI, new[] { "buzzard", "maverick", "frogger", "polmav", "annihilator" } },
            { Hash.IS_THIS_MODEL_A_PLANE, new[] { "luxor", "shamal", "cuban800", "duster", "lazer" } },
            { Hash.IS_THIS_MODEL_A_BOAT, new[] { "jetmax", "dinghy", "seashark", "speeder", "squalo" } },
            { Hash.IS_THIS_MODEL_A_BICYCLE, new[] { "bmx", "cruiser", "scorcher", "tribike", "fixter" } },
        };
        private static string text = "";

        public static void Call(Hash hash, params InputArgument[] arguments)
        {
            Call<object>(hash, arguments);
        }

        public static T Call<T>(Hash hash, params InputArgument[] arguments)
        {
            object result = null;
            switch (hash)
            {
                case Hash._SET_TEXT_COMPONENT_FORMAT:
                    text = "";
                    break;
                case Hash._ADD_TEXT_COMPONENT_STRING:
                    text += arguments[0].Value;
                    break;
                case Hash._DISPLAY_HELP_TEXT_FROM_STRING_LABEL:
                    Screen.Add("help", text + " (" + arguments[0] + " ms)");
                    break;
                // These only add a line to the screen and change neither the text style nor the
                // ped, as the game would.
                case Hash.SET_TEXT_COLOUR:
                case Hash.SET_PED_AS_GROUP_MEMBER:
                case Hash.SET_PED_ARMOUR:
                case Hash.SET_PED_CAN_SWITCH_WEAPON:
                case Hash.SET_PED_INFINITE_AMMO:
                    Screen.Add("native", hash + "(" + string.Join<InputArgument>(", ", arguments) + ")");
                    break;
                case Hash.GET_VEHICLE_PED_IS_USING:
                    result = ((Ped)arguments[0].Value).CurrentVehicle;
                    break;
                case Hash.IS_THIS_MODEL_A_HELI:
                case Hash.IS_THIS_MODEL_A_PLANE:
                case Hash.IS_THIS_MODEL_A_BOAT:
                case Hash.IS_THIS_MODEL_A_BICYCLE:
                    result = kinds[hash].Any(name => Matches(new Model(name), arguments[0]));
                    break;
                case Hash.GET_CLOSEST_VEHICLE:
                    result = Closest<Vehicle>(arguments);
                    break;
                case Hash.GET_CLOSEST_OBJECT_OF_TYPE:
                    result = Closest<Prop>(arguments);
                    break;
                case Hash.GET_PLAYER_GROUP:
                    // The player's group is 0; no other player index has a group.
                    result = (uint)arguments[0].Value == Game.Player.Handle ? 0 : -1;
                    break;
                // Any native not listed here throws, while ScriptHookVDotNet hands every hash to
                // the game.
                default:
                    throw new NotImplementedException("The stand-in does not know the native " + hash + ".");
            }
            return (T)result;
        }

        private static bool Matches(Model model, InputArgument hash)
        {
            return unchecked((uint)model.Hash) == (uint)hash.Value;
        }

        // The nearest entity of the model within the radius: x, y, z, radius, model, ...
        private static T Closest<T>(InputArgument[] arguments) where T : Entity
        {
            // Arguments after the model, such as the search flags, are ignored here, though the
            // game uses them.
            Vector3 at = new Vector3((float)arguments[0].Value, (float)arguments[1].Value, (float)arguments[2].Value);
            return World.Entities.OfType<T>()
                .Where(entity => Matches(entity.Model, arguments[4]) && Distance(entity.Position, at) <= (float)arguments[3].Value)
                .OrderBy(entity => Distance(entity.Position, at))
                .FirstOrDefault();
        }

        private static float Distance(Vector3 a, Vector3 b)
        {
            return (float)System.Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y) + (a.Z - b.Z) * (a.Z - b.Z));
        }
    }
}
