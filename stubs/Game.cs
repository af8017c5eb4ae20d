// Stand-in for the game's own classes that the radar reads, in the global namespace as the game
// has them. The game cannot run here; the host (a test or the example) builds a world from these.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public interface Hoverable
{
    string GetHoverName();
}

public class Minimap : MonoBehaviour
{
    public static Minimap instance { get; private set; }

    public GameObject m_smallRoot;
    public GameObject m_largeRoot;
    public RawImage m_mapImageSmall;
    public RawImage m_mapImageLarge;
    /// <summary>World metres per map texel, and the map texture's side in texels.</summary>
    public float m_pixelSize = 64f;
    public int m_textureSize = 256;

    private void Awake() { instance = this; }
}

public class Character : MonoBehaviour, Hoverable
{
    public enum Faction { Players, AnimalsVeg, Monsters, Peaceful, TrainingDummy }

    private static readonly List<Character> s_characters = new List<Character>();

    public string m_name = "";
    public Faction m_faction = Faction.Monsters;
    public bool m_boss;
    public bool m_tamed;
    public float m_health = 100f;
    public float m_maxHealth = 100f;
    public int m_level = 1;

    public static List<Character> GetAllCharacters() { return s_characters; }

    private void Awake() { s_characters.Add(this); }
    private void OnDestroy() { s_characters.Remove(this); }

    public Faction GetFaction() { return m_faction; }
    public bool IsBoss() { return m_boss; }
    public bool IsTamed() { return m_tamed; }
    public bool IsDead() { return m_health <= 0f; }
    public float GetHealth() { return m_health; }
    public float GetMaxHealth() { return m_maxHealth; }
    public int GetLevel() { return m_level; }
    public virtual bool IsPlayer() { return false; }
    public BaseAI GetBaseAI() { return GetComponent<BaseAI>(); }
    public string GetHoverName() { return m_name; }
}

public class Humanoid : Character { }

public class Player : Humanoid
{
    public static Player m_localPlayer;

    public override bool IsPlayer() { return true; }
}

public class BaseAI : MonoBehaviour
{
    /// <summary>Different factions fight, but a tamed creature or a peaceful faction is at peace
    /// with players.</summary>
    public static bool IsEnemy(Character a, Character b)
    {
        if (a.GetFaction() == b.GetFaction()) return false;
        if (!a.IsPlayer() && !b.IsPlayer()) return true;
        Character other = a.IsPlayer() ? b : a;
        return !other.IsTamed() && other.GetFaction() != Character.Faction.Peaceful;
    }

    public virtual bool HaveTarget() { return false; }
}

public class MonsterAI : BaseAI
{
    public Character m_targetCreature;

    public override bool HaveTarget() { return m_targetCreature != null; }
}

public class AnimalAI : BaseAI { }

public class Trader : MonoBehaviour
{
    public string m_name = "";

    private void Start() { }
}

public class Fish : MonoBehaviour
{
    public static readonly List<Fish> Instances = new List<Fish>();

    public string m_name = "";

    private void Awake() { Instances.Add(this); }
    private void OnDestroy() { Instances.Remove(this); }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public enum ItemType { Material, Trophy }

        public class SharedData
        {
            public ItemType m_itemType;
            public Sprite m_icon;
        }

        public int m_quality = 1;
        public SharedData m_shared = new SharedData();

        public Sprite GetIcon() { return m_shared.m_icon; }
    }
}

public class CharacterDrop : MonoBehaviour
{
    public class Drop
    {
        public GameObject m_prefab;
    }

    public List<Drop> m_drops = new List<Drop>();
}

public class HoverText : MonoBehaviour, Hoverable
{
    public string m_text = "";

    public string GetHoverName() { return m_text; }
}

public class Localization
{
    public static readonly Localization instance = new Localization();

    private readonly Dictionary<string, string> _words = new Dictionary<string, string>();

    public void AddWord(string key, string text) { _words[key] = text; }

    /// <summary>Each $key word becomes the game's text for it, or [key] when the game has none.</summary>
    public string Localize(string text)
    {
        return Regex.Replace(text, @"\$(\w+)", m =>
        {
            string w;
            return _words.TryGetValue(m.Groups[1].Value, out w) ? w : "[" + m.Groups[1].Value + "]";
        });
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance { get; private set; }

    public List<GameObject> m_items = new List<GameObject>();

    private void Awake() { instance = this; }

    public GameObject GetItemPrefab(string name)
    {
        return m_items.Find(p => p.name == name);
    }
}

public static class Utils
{
    /// <summary>An instance's name without the "(Clone)" the engine adds.</summary>
    public static string GetPrefabName(GameObject go)
    {
        string n = go.name;
        int at = n.IndexOf("(Clone)", System.StringComparison.Ordinal);
        return at >= 0 ? n.Substring(0, at) : n;
    }

    public static float DistanceXZ(Vector3 a, Vector3 b)
    {
        float dx = a.x - b.x, dz = a.z - b.z;
        return (float)System.Math.Sqrt(dx * dx + dz * dz);
    }
}
