/*
 * Checks the radar plug-in through the World helper, which resets shared statics, builds a host
 * and starts the plug-in for every test. Each test places creatures, traders or fish at map
 * coordinates and runs frames. It then reads the kind the last scan recorded with Kind, and where
 * a layer draws a blip with Dot. Local settings and server Policy values are changed between
 * frames to check that the next frame follows them.
 */
using LanlaNia.Net;
using LanlaNia.Radar;
using UnityEngine;
using Xunit;

namespace Radar.Tests
{
    public class RadarTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each fact, so this World and its reset come
        /// fresh to every test.
        /// </summary>
        private readonly World _w = new World();

        [Fact]
        public void Minimap_DrawsCreaturesWhereTheMapPutsThem_AndHidesThemPastTheRim()
        {
            Character near = _w.Creature<MonsterAI>(10f, 20f);
            Character rim = _w.Creature<MonsterAI>(48f, 0f);
            _w.Frame();

            Vector2 at; RectTransform node;
            // (x / 1000 + 0.5 − 0.45) × 2000 units across the 200-unit circle.
            Assert.True(_w.Dot(_w.Blips.Small, near, out at, out node));
            Assert.Equal(120f, at.x, 3);
            // The y value is traced the same way: 20 / 1000 + 0.05 = 0.07, and 0.07 × 2000 = 140.
            Assert.Equal(140f, at.y, 3);
            Assert.Equal(new Vector2(1820f, 1000f), (Vector2)node.position);
            // 96 units out: past the rim (98) less a hostile's half-size (4).
            Assert.Equal(Blips.Hostile, _w.Kind(rim));
            // By the same formula x = 48 lands at 196, which is 96 from the centre at 100. Dot
            // therefore returns false, even though the scan still kept the creature as Hostile.
            Assert.False(_w.Dot(_w.Blips.Small, rim, out at, out node));
        }

        [Fact]
        public void FullscreenMap_DrawnOnlyUnderPolicyFull_WithLargeMapOn()
        {
            Character c = _w.Creature<MonsterAI>(10f, 20f);
            // The fullscreen layer draws only while the large map's root is active, so the test
            // opens it by hand.
            _w.Map.m_largeRoot.SetActive(true);
            _w.Frame();

            Vector2 at; RectTransform node;
            Assert.True(_w.Dot(_w.Blips.Large, c, out at, out node));
            Assert.Equal(1056f, at.x, 2);
            Assert.Equal(648f, at.y, 2);

            // Lowering the policy to Minimap switches the large layer off and leaves the small one
            // on.
            Policy.Radar = Policy.RadarMode.Minimap;
            _w.Frame();
            Assert.False(_w.Blips.Large.Root.gameObject.activeSelf);
            Assert.True(_w.Blips.Small.Root.gameObject.activeSelf);

            Policy.Radar = Policy.RadarMode.Full;
            // Even under Full, the local LargeMap setting on its own switches the fullscreen layer
            // off.
            RadarPlugin.LargeMap.Value = false;
            _w.Frame();
            Assert.False(_w.Blips.Large.Root.gameObject.activeSelf);
        }

        [Fact]
        public void Trader_ThatStarts_ShowsAsMerchant_AndIsDroppedOnceDestroyed()
        {
            // A second start of the plug-in must not patch Trader.Start twice.
            _w.Start();
            Trader tr = _w.Spawn<Trader>("Alda", 5f, 5f);
            // A single entry shows that the trader registered once, although the plug-in was
            // loaded twice.
            Assert.Single(Blips.Traders);
            _w.Frame();
            Vector2 at; RectTransform node;
            Assert.Equal(Blips.Merchant, _w.Kind(tr));
            Assert.True(_w.Dot(_w.Blips.Small, tr, out at, out node));

            // On the frame after destruction, the trader must leave both the static Traders
            // collection and the scan.
            Object.Destroy(tr.gameObject);
            _w.Frame();
            Assert.Empty(Blips.Traders);
            Assert.Equal(0, _w.Blips.Count);
        }

        [Fact]
        public void Fish_ShowsAsSwimmer_TurnedToItsHeading()
        {
            Fish f = _w.Spawn<Fish>("Perch", -5f, 5f);
            // Facing 30° from north towards east is 60° from east towards north on the map.
            f.transform.localRotation = Quaternion.Euler(0f, 30f, 0f);
            _w.Frame();

            Vector2 at; RectTransform node;
            Assert.Equal(Blips.Swimmer, _w.Kind(f));
            Assert.True(_w.Dot(_w.Blips.Small, f, out at, out node));
            // The blip turns 90° − 30° = 60° about z.
            Assert.Equal(60f, node.localEulerAngles.z, 2);
        }

        [Fact]
        public void Classify_GivesEveryKind()
        {
            // Each creature gets its own x from 1 to 11, so each is scanned as a separate entry.
            Character boss = _w.Creature<MonsterAI>(1f, 0f);
            boss.m_boss = true;
            Character pet = _w.Creature<MonsterAI>(2f, 0f);
            pet.m_tamed = true;
            Character peaceful = _w.Creature<MonsterAI>(3f, 0f, Character.Faction.Peaceful);
            Character animal = _w.Creature<AnimalAI>(4f, 0f);
            Character angryVeg = _w.Creature<MonsterAI>(5f, 0f, Character.Faction.AnimalsVeg, hunting: true);
            Character calmVeg = _w.Creature<MonsterAI>(6f, 0f, Character.Faction.AnimalsVeg);
            // Anger needs a Humanoid: a plain Character with a target stays hostile.
            Character hostile = _w.Creature<MonsterAI>(7f, 0f, humanoid: false, hunting: true);
            Character hunting = _w.Creature<MonsterAI>(8f, 0f, hunting: true);
            Character elite = _w.Creature<MonsterAI>(9f, 0f);
            // A maximum health exactly equal to EliteHealth already counts as elite.
            elite.m_maxHealth = Blips.EliteHealth;
            Character eliteHunting = _w.Creature<MonsterAI>(10f, 0f, hunting: true);
            eliteHunting.m_maxHealth = Blips.EliteHealth;
            // TrainingDummy is left out of the scan, so World.Kind reports Hidden for it.
            Character dummy = _w.Creature<MonsterAI>(11f, 0f, Character.Faction.TrainingDummy);
            _w.Frame();

            Assert.Equal(Blips.Boss, _w.Kind(boss));
            Assert.Equal(Blips.Pet, _w.Kind(pet));
            Assert.Equal(Blips.Neutral, _w.Kind(peaceful));
            Assert.Equal(Blips.Animal, _w.Kind(animal));
            // AnimalsVeg with a target counts as Hunting. Without a target it falls back to
            // Animal, even under MonsterAI.
            Assert.Equal(Blips.Hunting, _w.Kind(angryVeg));
            Assert.Equal(Blips.Animal, _w.Kind(calmVeg));
            Assert.Equal(Blips.Hostile, _w.Kind(hostile));
            Assert.Equal(Blips.Hunting, _w.Kind(hunting));
            Assert.Equal(Blips.Elite, _w.Kind(elite));
            Assert.Equal(Blips.EliteHunting, _w.Kind(eliteHunting));
            Assert.Equal(Blips.Hidden, _w.Kind(dummy));
        }

        [Fact]
        public void Settings_AndPolicy_HideTheirKinds()
        {
            Character animal = _w.Creature<AnimalAI>(1f, 0f);
            Character pet = _w.Creature<MonsterAI>(2f, 0f);
            pet.m_tamed = true;
            Character neutral = _w.Creature<MonsterAI>(3f, 0f, Character.Faction.Peaceful);
            Trader trader = _w.Spawn<Trader>("Alda", 4f, 0f);
            Fish fish = _w.Spawn<Fish>("Perch", 5f, 0f);
            Character hostile = _w.Creature<MonsterAI>(6f, 0f);
            Character boss = _w.Creature<MonsterAI>(7f, 0f);
            boss.m_boss = true;
            _w.Frame();
            // Seven entries are scanned: the animal, pet, neutral, trader, fish, hostile and boss.
            Assert.Equal(7, _w.Blips.Count);

            // A changed setting rescans at once, without waiting for the scan timer.
            RadarPlugin.Animals.Value = false;
            RadarPlugin.Tamed.Value = false;
            RadarPlugin.Neutral.Value = false;
            RadarPlugin.Fish.Value = false;
            _w.Frame(0.01f);
            // The trader is hidden too, so one of the four settings switched off also covers
            // traders.
            Assert.Equal(Blips.Hidden, _w.Kind(animal));
            Assert.Equal(Blips.Hidden, _w.Kind(pet));
            Assert.Equal(Blips.Hidden, _w.Kind(neutral));
            Assert.Equal(Blips.Hidden, _w.Kind(trader));
            Assert.Equal(Blips.Hidden, _w.Kind(fish));
            Assert.Equal(2, _w.Blips.Count);

            // The server's RadarMonsters switch hides the remaining hostile and boss as well.
            Policy.RadarMonsters = false;
            _w.Frame();
            Assert.Equal(0, _w.Blips.Count);
        }

        [Fact]
        public void Range_IsCappedByTheServersMaximum()
        {
            // At 120 units the creature is inside the default range.
            Character c = _w.Creature<MonsterAI>(120f, 0f);
            _w.Frame();
            Assert.Equal(Blips.Hostile, _w.Kind(c));

            RadarPlugin.Range.Value = 100f;
            _w.Frame(0.01f);
            Assert.Equal(Blips.Hidden, _w.Kind(c));

            RadarPlugin.Range.Value = 150f;
            // The local range goes back up to 150, but the server maximum of 100 caps it, so the
            // creature stays hidden.
            Policy.MaxRadarRange = 100f;
            _w.Frame();
            Assert.Equal(Blips.Hidden, _w.Kind(c));
        }

        [Fact]
        public void OnOff_AndPolicyOff_HideBothLayers()
        {
            _w.Creature<MonsterAI>(1f, 0f);
            _w.Map.m_largeRoot.SetActive(true);
            _w.Frame();
            Assert.True(_w.Blips.Small.Root.gameObject.activeSelf);
            Assert.True(_w.Blips.Large.Root.gameObject.activeSelf);

            // Switching the local On setting off hides both layers. Switching it back on restores
            // the large layer while the map stays open.
            RadarPlugin.On.Value = false;
            _w.Frame();
            Assert.False(_w.Blips.Small.Root.gameObject.activeSelf);
            Assert.False(_w.Blips.Large.Root.gameObject.activeSelf);

            RadarPlugin.On.Value = true;
            _w.Frame();
            Assert.True(_w.Blips.Large.Root.gameObject.activeSelf);
            // Policy Off hides both layers even while the local setting is on.
            Policy.Radar = Policy.RadarMode.Off;
            _w.Frame();
            Assert.False(_w.Blips.Small.Root.gameObject.activeSelf);
            Assert.False(_w.Blips.Large.Root.gameObject.activeSelf);
        }

        [Fact]
        public void Clear_RebuildsTheLayersOnTheNextTick()
        {
            Character c = _w.Creature<MonsterAI>(1f, 0f);
            _w.Frame();
            RectTransform old = _w.Blips.Small.Root;

            // Clear destroys the roots at once, and Unity's overloaded == makes a destroyed object
            // equal null.
            _w.Blips.Clear();
            Assert.True(old == null);
            // A 0.01 frame is enough, because the rebuild happens on the next tick rather than
            // waiting for the scan timer.
            _w.Frame(0.01f);

            Vector2 at; RectTransform node;
            Assert.NotNull(_w.Blips.Small.Root);
            Assert.True(_w.Dot(_w.Blips.Small, c, out at, out node));
            // Only one root sits under the small map image, so the rebuild leaves no second root
            // beside it.
            Assert.Equal(1, _w.Map.m_mapImageSmall.transform.childCount);
        }
    }
}
