using System.Collections.Generic;

namespace LanlaNia.Core
{
    /// <summary>The mod's own words, from one English table.</summary>
    public static class Loc
    {
        /// <summary>The language of the table, folded into tooltip versions.</summary>
        public const string Stamp = "English";

        private static readonly Dictionary<string, string> English = new Dictionary<string, string>
        {
            { "Radar.KindAnimal", "Animal" },
            { "Radar.KindTamed", "Tamed" },
            { "Radar.KindNeutral", "Neutral" },
            { "Radar.KindTrader", "Trader" },
            { "Radar.KindHunting", "Hunting" },
            { "Radar.KindElite", "Elite" },
            { "Radar.KindBoss", "Boss" },
            { "Radar.KindFish", "Fish" },
            { "Radar.KindMonster", "Monster" },
            { "Radar.Stars", "{0}★" },
            { "Radar.Health", "Health" },
            { "Radar.State", "State" },
            { "Radar.StateHunting", "Hunting you" },
            { "Radar.StateTamed", "Tamed" },
            { "Radar.StatePeaceful", "Peaceful" },
            { "Radar.StateWild", "Wild" },
            { "Radar.StateCalm", "Calm" },
        };

        /// <summary>The word for a key; a missing key shows as itself.</summary>
        public static string T(string key)
        {
            string s;
            return English.TryGetValue(key, out s) ? s : key;
        }

        /// <summary>A distance in whole metres, e.g. "12 m".</summary>
        public static string Dist(float metres)
        {
            return ((int)metres) + " m";
        }
    }
}
