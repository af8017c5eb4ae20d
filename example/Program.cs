using System;
using LanlaNia.Components;
using LanlaNia.Radar;
using UnityEngine;
using UnityEngine.UI;

namespace Radar.Example
{
    /// <summary>
    /// The host's part, which the game plays around the plug-in: a screen with the two map images,
    /// a player at the origin, creatures, and frames. The tests build their worlds with it too.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// A 1920 × 1080 overlay screen with a 200-unit minimap circle showing 100 m around the
        /// origin (2 units a metre) and a fullscreen map, closed, showing 200 m (9.6 × 5.4 units a
        /// metre), and the local player at the origin.
        /// </summary>
        public static Minimap Build()
        {
            RectTransform screen = (RectTransform)new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)).transform;
            screen.sizeDelta = new Vector2(1920f, 1080f);
            screen.anchoredPosition = new Vector2(960f, 540f);

            Minimap map = new GameObject("Minimap").AddComponent<Minimap>();
            map.m_pixelSize = 1f;
            map.m_textureSize = 1000;
            map.m_mapImageSmall = Ui.Center(screen, "Minimap", 840f, 420f, 200f, 200f).gameObject.AddComponent<RawImage>();
            map.m_mapImageSmall.uvRect = new Rect(0.45f, 0.45f, 0.1f, 0.1f);
            map.m_mapImageLarge = Ui.Stretch(screen, "Map").gameObject.AddComponent<RawImage>();
            map.m_mapImageLarge.uvRect = new Rect(0.4f, 0.4f, 0.2f, 0.2f);
            map.m_smallRoot = map.m_mapImageSmall.gameObject;
            map.m_largeRoot = map.m_mapImageLarge.gameObject;
            map.m_largeRoot.SetActive(false);

            Player.m_localPlayer = Spawn<Player>("Player", 0f, 0f);
            Player.m_localPlayer.m_faction = Character.Faction.Players;
            return map;
        }

        /// <summary>One engine frame: the clock moves on, then Update.</summary>
        public static void Frame(GameObject host, float dt)
        {
            Time.time += dt;
            host.SendMessage("Update");
        }

        public static T Spawn<T>(string name, float x, float z) where T : Component
        {
            GameObject go = new GameObject(name);
            go.transform.position = new Vector3(x, 0f, z);
            return go.AddComponent<T>();
        }
    }

    /// <summary>
    /// Loads the plug-in into a stand-in host with one creature of each kind, runs a few frames,
    /// then prints where each layer draws each creature and the tooltip of one blip.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            // The loader starts plug-ins before the world, so the trader's Start is already patched.
            GameObject host = new GameObject("BepInEx");
            RadarPlugin plugin = host.AddComponent<RadarPlugin>();
            Minimap map = Host.Build();

            Creature<AnimalAI>("Deer", 12f, 8f).m_faction = Character.Faction.AnimalsVeg;
            Creature<MonsterAI>("Goblin", -15f, 10f);
            Character hunter = Creature<MonsterAI>("Ogre", 20f, -12f);
            ((MonsterAI)hunter.GetBaseAI()).m_targetCreature = Player.m_localPlayer;
            Creature<MonsterAI>("Ghoul brute", -25f, -20f).m_maxHealth = 800f;
            Creature<MonsterAI>("Ancient", 30f, 25f).m_boss = true;
            Creature<MonsterAI>("Boar", 4f, -6f).m_tamed = true;
            Creature<MonsterAI>("Pilgrim", -8f, 30f).m_faction = Character.Faction.Peaceful;
            Host.Spawn<Trader>("Alda", 10f, 35f).m_name = "Alda";
            // Past the minimap's 50 m but inside the fullscreen map's 100.
            Host.Spawn<Fish>("Perch", 70f, -30f).m_name = "Perch";

            for (int f = 0; f < 3; f++) Host.Frame(host, 0.25f);
            map.m_largeRoot.SetActive(true);
            Host.Frame(host, 0.25f);

            Blips blips = Blips.Current;
            for (int i = 0; i < blips.Count; i++)
                Console.WriteLine("{0,-13} {1,-8} minimap {2,-16} fullscreen {3}", blips.Who(i).gameObject.name,
                                  Blips.KindName(blips.KindOf(i)), Where(blips.Small, i), Where(blips.Large, i));

            // The fullscreen map fills the screen from its corner, so a dot's place is a screen point.
            Vector2 at; byte kind; RectTransform node;
            blips.Large.Dot(2, out at, out kind, out node);
            Input.mousePosition = at;
            Host.Frame(host, 0.25f);
            Console.WriteLine();
            Console.WriteLine("Tooltip over " + blips.Who(2).gameObject.name + ":");
            Console.WriteLine(plugin.View.Text.text);
        }

        private static string Where(Blips.Layer layer, int i)
        {
            Vector2 at; byte kind; RectTransform node;
            return layer.Dot(i, out at, out kind, out node) ? at.ToString() : "hidden";
        }

        private static Character Creature<TAI>(string name, float x, float z) where TAI : BaseAI
        {
            Character c = Host.Spawn<Humanoid>(name, x, z);
            c.m_name = name;
            c.gameObject.AddComponent<TAI>();
            return c;
        }
    }
}
