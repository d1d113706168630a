/*
 * Holds the speed, jump and turn split chosen for one track and weather combination, serialized
 * with protobuf. In the profile it is stored as a "speed-jumps-turns" string under the key track
 * name plus weather. Loading from the profile validates the stored values and falls back to the
 * beginner preset when they are missing or out of bounds. Save writes the values back in the same
 * format.
 */
using System;
using UnityEngine;
using Magic.Game.Common.User;
using ProtoBuf;
using Client.Screens;
using b;

namespace SkiRacing
{
    /// <summary>
    /// skier settings, always for one skier + weather combination
    /// </summary>
    [ProtoContract]
    public class SkierSettings
    {
        public const int MaxSkill = 50;
        public const int MAX_TURNINESS_DARKNESS = 0;
        public const int MAX_TURNINESS_STORM = 50;

        public const int BEGINNER_SPEED = 75;
        public const int MAX_RUBBER_DARKNESS = 0;
        public const int MAX_RUBBER_STORM = 25;

        public const float BEGINNER_MIN_SPEED = 50.0f;
        public const int CLASSIC_SPEED = 35;
        public const int MAX_OBSTACLE_DARKNESS = 50;
        public const int MAX_OBSTACLE_STORM = 15;

        public const int CUSTOM_SPEED = 33;
        public const int CUSTOM_JUMPS = 33;
        public const int CUSTOM_TURNS = 34;

        public const int CLASSIC_TURINESS = 25;
        public const int CLASSIC_RUBBER = 15;
        public const int EXTREME_TURNS = 60;

        [ProtoMember(1)]
        public int Speed;

        [ProtoMember(2)]
        public int Jumps;

        [ProtoMember(3)]
        public int Turns;

        [ProtoMember(4)] 
        public string TrackName;

        [ProtoMember(5)] 
        public Weather Weather;


        public SkierSettings()
        {
        }

        /// <summary>
        /// Field-by-field copy; IRaceResult uses it to keep its own instance.
        /// </summary>
        public SkierSettings(SkierSettings other)
        {
            TrackName = other.TrackName;
            Weather = other.Weather;
            Speed = other.Speed;
            Jumps = other.Jumps;
            Turns = other.Turns;
        }

        /// <summary>
        /// create settings, load from the stored profile settings
        /// </summary>
        /// <param name="trackName"></param>
        /// <param name="weather"></param>
        public SkierSettings(String trackName, Weather weather)
        {
            TrackName = trackName;
            Weather = weather;

            XmlDictionary results = State.GetState<ProfileController>().Config().Settings;

            string settings;

            // The key is trackName concatenated with the weather's string form, matching the key
            // Save writes.
            if (results.TryGetValue(trackName + weather, out settings))
            {
                string[] splittedResult = settings.Split('-');

                // Jumps is always forced to 0 here. A value without exactly three parts leaves all
                // three at 0, whose total fails the check below. Example: "60-0-40" is kept, while
                // "60-10-30" becomes 60/0/30, totals 90 and is reset.
                if (splittedResult.Length == 3)
                {
                    Speed = AppLog.ParseInt(splittedResult[0], -1, 10);
                    Jumps = 0;
                    Turns = AppLog.ParseInt(splittedResult[2], -1, 10);
                }

                // MatchesKey also runs CheckLimits, so this both confirms the key and the value
                // ranges.
                if (!MatchesKey(TrackName, Weather)) //if server settings are out of bound, reset to default
                {
                    AppLog.Error(LogCat.PHYSICS, "ski settings not valid, resetting to default");
                    ApplyBeginner();
                }
            }
            else //if no info is stored, reset to default
            {
                ApplyBeginner();
            }
        }

        public bool IsBeginnerSki()
        {
            // Speed 50 from BALANCED also counts as beginner here, as does the beginner preset at
            // 75.
            return Speed >= BEGINNER_MIN_SPEED;
        }

        public bool Matches(SkierSettings other)
        {
            return ((TrackName == other.TrackName)
                && (Weather == other.Weather)
                && (Speed == other.Speed)
                && (Jumps == other.Jumps)
                && (Turns == other.Turns));
        }

        public bool MatchesKey(string trackName, Weather weather)
        {
            bool result = ((trackName == TrackName) && (weather == Weather));

            if(!CheckLimits())
            {
                result = false;
            }

            return result;
        }

        public void ApplyBeginner()
        {
            ApplyPreset(Preset.BEGINNER);
        }

        public void Save()
        {
            XmlDictionary results = State.GetState<ProfileController>().Config().Settings;

            string key = TrackName + Weather;
            // Written with the current Jumps, although the loading constructor discards that
            // middle part.
            string value = Speed + "-" + Jumps + "-" + Turns;
            results[key] = value;
        }

        /// <summary>
        /// set values according to a predefined combination
        /// </summary>
        /// <param name="skiPreset"></param>
        public void ApplyPreset(Preset skiPreset)
        {
            // Every preset sums to 100, but only BEGINNER (75/0/25) and BALANCED (50/0/50) have
            // Jumps 0 and so pass CheckLimits. A value outside the listed presets leaves the
            // fields unchanged.
            switch (skiPreset)
            {
                case Preset.BALANCED:
                    Speed = MaxSkill;
                    Jumps = 0;
                    Turns = MaxSkill;
                    break;
                case Preset.BEGINNER:
                    Speed = BEGINNER_SPEED;
                    Jumps = 0;
                    Turns = 25;
                    break;
                case Preset.CLASSIC:
                    Speed = CLASSIC_SPEED;
                    Jumps = 50;
                    Turns = 15;
                    break;
                case Preset.EXTREME:
                    Speed = 25;
                    Jumps = 15;
                    Turns = EXTREME_TURNS;
                    break;
                case Preset.CUSTOM:
                    Speed = CUSTOM_SPEED;
                    Jumps = CUSTOM_JUMPS;
                    Turns = CUSTOM_TURNS;
                    break;
            }
        }

        public int Total()
        {
            return Speed + Jumps + Turns;
        }

        /// <summary>
        /// check wether the values are in their limits
        /// </summary>
        /// <returns></returns>
        private bool CheckLimits()
        {
            // Valid only with no negative value, Jumps exactly 0 and a total of exactly 100.
            bool result = ((Speed >= 0) && (Jumps >= 0) && (Turns >= 0));

            bool rubberZero = Jumps == 0;

            return result && rubberZero && (Total() == 100);
        }

        public enum Preset
        {
            BEGINNER,
            CLASSIC,
            EXTREME,
            CUSTOM,
            BALANCED
        }
    }

}
