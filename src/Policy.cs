namespace LanlaNia.Net
{
    /// <summary>
    /// The server's radar rules. Only the defaults live here: whatever hands them down from a
    /// server sets these statics.
    /// </summary>
    public static class Policy
    {
        public enum RadarMode { Off, Minimap, Full }

        /// <summary>Off hides the radar, Minimap allows only the minimap circle, Full both maps.</summary>
        public static RadarMode Radar = RadarMode.Full;

        /// <summary>Caps the user's Range, in metres.</summary>
        public static float MaxRadarRange = 300f;

        /// <summary>Off hides hostiles and bosses.</summary>
        public static bool RadarMonsters = true;
    }
}
