using System;
using BepInEx;
using LanlaNia.Net;
using LanlaNia.Radar;
using UnityEngine;
using UnityEngine.UI;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Radar.Tests
{
    /// <summary>
    /// A stand-in world for one test: a 1920 × 1080 overlay canvas with a 200 × 200 minimap and
    /// a fullscreen map (closed), a player at the origin, and the plug-in started as the loader
    /// starts it. The minimap shows 100 m across (2 units a metre) around the origin; the
    /// fullscreen map 200 m (9.6 × 5.4 units a metre).
    /// </summary>
    internal sealed class World
    {
        public readonly Minimap Map;
        public readonly Player Me;
        private GameObject _host;

        public World()
        {
            foreach (Character c in Character.GetAllCharacters().ToArray()) UnityEngine.Object.Destroy(c.gameObject);
            foreach (Fish f in Fish.Instances.ToArray()) UnityEngine.Object.Destroy(f.gameObject);
            Blips.Traders.Clear();
            Policy.Radar = Policy.RadarMode.Full;
            Policy.MaxRadarRange = 300f;
            Policy.RadarMonsters = true;
            Input.mousePosition = new Vector3(0f, 0f, 0f);

            RectTransform screen = (RectTransform)new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)).transform;
            screen.pivot = Vector2.zero;
            screen.sizeDelta = new Vector2(1920f, 1080f);

            Map = new GameObject("Minimap").AddComponent<Minimap>();
            Map.m_pixelSize = 1f;
            Map.m_textureSize = 1000;
            Map.m_mapImageSmall = MapImage(screen, new Vector2(1700f, 860f), new Vector2(200f, 200f), 0.45f, 0.1f);
            Map.m_mapImageLarge = MapImage(screen, Vector2.zero, new Vector2(1920f, 1080f), 0.4f, 0.2f);
            Map.m_smallRoot = Map.m_mapImageSmall.gameObject;
            Map.m_largeRoot = Map.m_mapImageLarge.gameObject;
            Map.m_largeRoot.SetActive(false);

            Me = Spawn<Player>("Player", 0f, 0f);
            Me.m_faction = Character.Faction.Players;
            Player.m_localPlayer = Me;
            Start();
        }

        private static RawImage MapImage(RectTransform screen, Vector2 at, Vector2 size, float uvMin, float uvSize)
        {
            RectTransform rt = (RectTransform)new GameObject("Map", typeof(RectTransform)).transform;
            rt.SetParent(screen, false);
            rt.anchorMin = rt.anchorMax = rt.pivot = Vector2.zero;
            rt.anchoredPosition = at;
            rt.sizeDelta = size;
            RawImage img = rt.gameObject.AddComponent<RawImage>();
            img.uvRect = new Rect(uvMin, uvMin, uvSize, uvSize);
            return img;
        }

        public Blips Blips { get { return Blips.Current; } }

        /// <summary>The text of the tooltip on show.</summary>
        public Text Shown { get { return _host.GetComponent<RadarPlugin>().View.Text; } }

        /// <summary>Loads the plug-in as BepInEx does, in place of any earlier one.</summary>
        public void Start()
        {
            if (_host != null) UnityEngine.Object.Destroy(_host);
            _host = new GameObject("BepInEx");
            _host.AddComponent<RadarPlugin>();
        }

        /// <summary>One engine frame: the clock moves on, then Update.</summary>
        public void Frame(float dt = 0.5f)
        {
            Time.time += dt;
            _host.SendMessage("Update");
        }

        /// <summary>Opens the fullscreen map, then points the mouse dx units right of a blip's centre for a frame.</summary>
        public void Point(Component c, float dx = 0f)
        {
            Map.m_largeRoot.SetActive(true);
            Frame();
            Vector2 at; RectTransform node;
            Xunit.Assert.True(Dot(Blips.Large, c, out at, out node));
            Input.mousePosition = new Vector3(at.x + dx, at.y, 0f);
            Frame();
        }

        public T Spawn<T>(string name, float x, float z) where T : Component
        {
            GameObject go = new GameObject(name);
            go.transform.position = new Vector3(x, 0f, z);
            return go.AddComponent<T>();
        }

        /// <summary>A creature with an AI; a MonsterAI is given the player as its target when hunting.</summary>
        public Character Creature<TAI>(float x, float z, Character.Faction faction = Character.Faction.Monsters,
                                       bool humanoid = true, bool hunting = false) where TAI : BaseAI
        {
            Character c = humanoid ? Spawn<Humanoid>("Greyling", x, z) : Spawn<Character>("Greyling", x, z);
            c.m_faction = faction;
            TAI ai = c.gameObject.AddComponent<TAI>();
            if (hunting) ((MonsterAI)(BaseAI)ai).m_targetCreature = Me;
            return c;
        }

        /// <summary>The kind the last scan gave a transform, or Hidden when it was not scanned.</summary>
        public byte Kind(Component c)
        {
            for (int i = 0; i < Blips.Count; i++)
                if (Blips.Who(i) == c.transform) return Blips.KindOf(i);
            return Blips.Hidden;
        }

        /// <summary>Where a layer draws a transform; false when it hides it.</summary>
        public bool Dot(Blips.Layer layer, Component c, out Vector2 at, out RectTransform node)
        {
            at = default(Vector2); node = null;
            byte kind;
            for (int i = 0; i < Blips.Count; i++)
                if (Blips.Who(i) == c.transform) return layer.Dot(i, out at, out kind, out node);
            return false;
        }
    }
}
