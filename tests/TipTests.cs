/*
 * Checks the tooltip shown over fullscreen-map blips, read through World.Shown after World.Point
 * aims the mouse at a blip. The tests cover creature and fish text, which blip wins when discs
 * overlap, the fallback order for trader names, and when the panel refills, hides or moves.
 */
using LanlaNia.Radar;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Radar.Tests
{
    public class TipTests
    {
        private readonly World _w = new World();

        [Fact]
        public void Creature_ShowsNameKindStarsDistanceHealthStateAndTrophy()
        {
            Localization.instance.AddWord("enemy_ogre", "Ogre");
            Character c = _w.Creature<MonsterAI>(10f, 20f, hunting: true);
            c.gameObject.name = "Ogre(Clone)";
            c.m_name = "$enemy_ogre";
            c.m_level = 3;
            c.m_health = 79.5f;
            GameObject trophy = new GameObject("TrophyOgre");
            ItemDrop item = trophy.AddComponent<ItemDrop>();
            item.m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Trophy;
            item.m_itemData.m_shared.m_icon = Sprite.Create(null, default(Rect), default(Vector2));
            // The icon is taken from the creature's CharacterDrop entry whose item type is Trophy.
            c.gameObject.AddComponent<CharacterDrop>().m_drops.Add(new CharacterDrop.Drop { m_prefab = trophy });

            _w.Point(c);

            // Level 3 shows as 2★ and 79.5 health rounds to 80. √(10² + 20²) ≈ 22.4 shows as 22 m.
            Assert.Equal("<color=#FF5A3C>Ogre</color>\nHunting · 2★ · 22 m\nHealth: 80 / 100\nState: <color=#FF5A3C>Hunting you</color>",
                         _w.Shown.text);
            Image icon = _w.Shown.transform.parent.GetChild(0).GetComponent<Image>();
            Assert.Same(item.m_itemData.m_shared.m_icon, icon.sprite);
        }

        [Fact]
        public void OverlappingDiscs_TheNearestCentreWins()
        {
            // 9.6 units apart on the fullscreen map, each with a hit radius of 9.
            _w.Creature<MonsterAI>(10f, 20f).m_name = "Alpha";
            Character beta = _w.Creature<MonsterAI>(11f, 20f);
            beta.m_name = "Beta";

            // Beta's centre is 9.6 right of Alpha's. Pointing 5 left of Beta leaves the mouse 4.6
            // from Alpha, so Alpha wins.
            _w.Point(beta, -5f);
            Assert.StartsWith("<color=#D9503F>Alpha</color>", _w.Shown.text);
            // Pointing 4 left of Beta leaves the mouse 4 from Beta and 5.6 from Alpha, so Beta
            // wins.
            _w.Point(beta, -4f);
            Assert.StartsWith("<color=#D9503F>Beta</color>", _w.Shown.text);
        }

        [Fact]
        public void TraderName_FallsBackFromHerNameToHoverNameToKeyToPrefabToTrader()
        {
            Localization.instance.AddWord("npc_alda", "Alda");
            Localization.instance.AddWord("npc_shopkeeper", "Keeper Bo");
            Trader own = _w.Spawn<Trader>("Merchant", 5f, 5f);
            own.m_name = "$npc_alda";
            Assert.Equal("Alda", NameOf(own));
            Trader hover = _w.Spawn<Trader>("Stall", 5f, 5f);
            // A name of only spaces counts as missing, so the HoverText is used.
            hover.m_name = "  ";
            hover.gameObject.AddComponent<HoverText>().m_text = "Market stall";
            Assert.Equal("Market stall", NameOf(hover));
            // The prefab name loses "(Clone)" and resolves through the key npc_shopkeeper.
            Assert.Equal("Keeper Bo", NameOf(_w.Spawn<Trader>("Shopkeeper(Clone)", 5f, 5f)));
            // With no key found, the prefab name is split at its capitals.
            Assert.Equal("Tiny Shop", NameOf(_w.Spawn<Trader>("TinyShop", 5f, 5f)));
            Assert.Equal("Trader", NameOf(_w.Spawn<Trader>("", 5f, 5f)));
        }

        /// <summary>Points at the trader, then removes her.</summary>
        private string NameOf(Trader tr)
        {
            _w.Point(tr);
            string title = _w.Shown.text.Split('\n')[0];
            // Each trader is destroyed so the next Point at the same spot cannot land on it.
            Object.Destroy(tr.gameObject);
            // Cuts away the 15-character opening colour tag and the closing tag.
            return title.Substring("<color=#7FC8D8>".Length, title.Length - "<color=#7FC8D8></color>".Length);
        }

        [Fact]
        public void Fish_ShowsItsQualityStars()
        {
            Fish f = _w.Spawn<Fish>("Perch", 5f, 5f);
            f.m_name = "Perch";
            // Quality 3 gives two stars, one fewer than the quality. The distance √50 ≈ 7.07 shows
            // as 7 m.
            f.gameObject.AddComponent<ItemDrop>().m_itemData.m_quality = 3;

            _w.Point(f);

            Assert.Equal("<color=#6FB9F2>Perch</color>\nFish · ★★ · 7 m", _w.Shown.text);
        }

        [Fact]
        public void View_RefillsOnlyOnANewVersion_HidesOffEveryBlip_AndMovesToANewRoot()
        {
            Character c = _w.Creature<MonsterAI>(10f, 20f);
            _w.Point(c);
            // The text survives a frame, so the panel is not refilled while its content is
            // unchanged.
            _w.Shown.text = "as shown";
            _w.Frame();
            Assert.Equal("as shown", _w.Shown.text);

            c.m_health = 50f;
            _w.Frame();
            Assert.Contains("Health: 50 / 100", _w.Shown.text);
            Assert.True(_w.Shown.gameObject.activeInHierarchy);

            // With the mouse off every blip, the panel hides.
            Input.mousePosition = new Vector3(5f, 5f, 0f);
            _w.Frame();
            Assert.False(_w.Shown.gameObject.activeInHierarchy);

            // The layers rebuilt under new roots take a new panel with them.
            _w.Point(c);
            // The next frame rebuilds the roots and shows the panel again under the new large
            // root.
            _w.Blips.Clear();
            _w.Frame();
            Assert.True(_w.Shown.gameObject.activeInHierarchy);
            Assert.Same(_w.Blips.Large.Root, _w.Shown.transform.parent.parent);
        }
    }
}
