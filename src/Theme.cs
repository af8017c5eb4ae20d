using System.Collections.Generic;
using UnityEngine;

namespace LanlaNia.Theme
{
    /// <summary>The mod's colours.</summary>
    public static class Palette
    {
        public static readonly Color Gold      = Hex(0xE8C15A);
        public static readonly Color Parchment = Hex(0xEFE6D3);

        /// <summary>Channels in 0–255, alpha in 0–1.</summary>
        public static Color Rgba(int r, int g, int b, float a)
        {
            return new Color(r / 255f, g / 255f, b / 255f, a);
        }

        /// <summary>An opaque colour from 0xRRGGBB.</summary>
        public static Color Hex(int rgb)
        {
            return Rgba((rgb >> 16) & 0xFF, (rgb >> 8) & 0xFF, rgb & 0xFF, 1f);
        }
    }

    /// <summary>The blip shapes.</summary>
    public static class Sprites
    {
        public static Sprite Disc      { get { return Icons.Get("disc"); } }
        public static Sprite Ring      { get { return Icons.Get("ring"); } }
        public static Sprite Diamond   { get { return Icons.Get("diamond"); } }
        public static Sprite Badge     { get { return Icons.Get("badge"); } }
        public static Sprite FishShape { get { return Icons.Get("fish"); } }
    }

    /// <summary>
    /// Sprites by name. The art is not in the repository, so each is a blank placeholder, made
    /// once and then shared.
    /// </summary>
    public static class Icons
    {
        private static readonly Dictionary<string, Sprite> Made = new Dictionary<string, Sprite>();

        public static Sprite Get(string name)
        {
            Sprite s;
            if (Made.TryGetValue(name, out s)) return s;
            s = Sprite.Create(new Texture2D(32, 32), new Rect(0f, 0f, 32f, 32f), new Vector2(0.5f, 0.5f));
            s.name = name;
            Made[name] = s;
            return s;
        }
    }
}
