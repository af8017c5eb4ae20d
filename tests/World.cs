using LanlaNia.Net;
using LanlaNia.Radar;
using UnityEngine;
using Radar.Example;
using UnityEngine.UI;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Radar.Tests
{
    /// <summary>
    /// A stand-in world for one test: the example's host, with the plug-in started as the loader
    /// starts it, and the statics an earlier test left behind reset.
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

            Map = Host.Build();
            Me = Player.m_localPlayer;
            Start();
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
            Host.Frame(_host, dt);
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
            return Host.Spawn<T>(name, x, z);
        }

        /// <summary>A creature with an AI; a MonsterAI is given the player as its target when hunting.</summary>
        public Character Creature<TAI>(float x, float z, Character.Faction faction = Character.Faction.Monsters,
                                       bool humanoid = true, bool hunting = false) where TAI : BaseAI
        {
            Character c = humanoid ? Spawn<Humanoid>("Goblin", x, z) : Spawn<Character>("Goblin", x, z);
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
