/*
 * Draws nearby creatures, traders and fish as coloured markers over the game's minimap and
 * fullscreen map, and supplies a tooltip for the marker under the cursor on the large map. Tick
 * runs every frame. At most every quarter second it rescans the world into the shared slot arrays
 * _tf and _kind, and every frame it asks both Layer instances to place their markers from those
 * arrays. Slot i in those arrays matches node i in each layer, and MapHover depends on that match:
 * it turns the index a layer hit-tests back into a transform, then builds the tooltip lazily
 * through HoverTip. Build must run on a layer before Place or Hover do anything.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using LanlaNia.Components;
using LanlaNia.Core;
using LanlaNia.Net;
using LanlaNia.Theme;
using UnityEngine;
using UnityEngine.UI;

namespace LanlaNia.Radar
{
    /// <summary>
    /// Open-world blips on the world map: every nearby creature as a small coloured mark, both on
    /// the minimap circle and on the fullscreen map.
    /// </summary>
    public sealed class Blips
    {
        /// <summary>
        /// Names passed to Build for the overlay roots on the small and large map images.
        /// </summary>
        public const string SmallName = "TalmeVik.Radar";
        public const string LargeName = "TalmeVik.Radar.Large";

        /// <summary>
        /// Kind codes. Codes 0 to 9 index Colors and Sizes directly, and Hidden has no entry there,
        /// so a Hidden kind must be filtered out before any of those lookups.
        /// </summary>
        public const byte Animal   = 0;
        public const byte Pet      = 1;
        public const byte Neutral  = 2;
        public const byte Merchant = 3;
        public const byte Hostile  = 4;
        public const byte Hunting  = 5;
        public const byte Elite    = 6;
        public const byte EliteHunting = 7;
        public const byte Boss     = 8;
        public const byte Swimmer  = 9;
        public const byte Hidden   = 0xFF;

        /// <summary>MaxHealth from which a hostile counts as elite.</summary>
        public const float EliteHealth = 500f;

        /// <summary>
        /// Capacity of every slot array here and in Layer; Scan stops collecting once this many
        /// markers are found.
        /// </summary>
        private const int   Max      = 160;
        /// <summary>
        /// Only the scan is throttled; Place still follows each collected transform every frame, so
        /// markers move smoothly while membership and kind lag by up to this interval.
        /// </summary>
        private const float ScanEvery = 0.25f;   // the radar is a way-finding aid, not realtime

        /// <summary>Drawn disc size per map texel of <see cref="Sizes"/>.</summary>
        private const float DiscScale = 1.4545455f;

        /// <summary>
        /// Set by every constructor call, so it points at the most recently created instance.
        /// </summary>
        public static Blips Current { get; private set; }

        public int Count { get { return _count; } }
        public Layer Small { get { return _small; } }
        public Layer Large { get { return _large; } }

        /// <summary>
        /// The tooltip delegate is built once here so MapHover can hand it out without allocating
        /// on each call.
        /// </summary>
        public Blips()
        {
            Current  = this;
            _tipFn   = HoverTip;
        }

        /// <summary>
        /// Parallel slot arrays filled by Scan; entries from _count upward are unused.
        /// </summary>
        private readonly Transform[] _tf   = new Transform[Max];
        private readonly byte[]      _kind = new byte[Max];
        private int   _count;

        /// <summary>
        /// The small layer clips markers to a circle and the large one to the map rectangle.
        /// </summary>
        private readonly Layer _small = new Layer(true);
        private readonly Layer _large = new Layer(false);
        private readonly Tip   _tip   = new Tip();
        private readonly System.Func<Tip> _tipFn;

        private Minimap _mm;
        private float   _scanAt;

        /// <summary>
        /// Hover cache: the hovered transform and whichever one of its components matched, looked
        /// up again only when the transform changes.
        /// </summary>
        private Transform _hoverTf;
        private Character _hoverC;
        private Trader    _hoverTr;
        private Fish      _hoverF;
        private byte      _hoverKind = Hidden;

        /// <summary>Per-kind colours.</summary>
        public static readonly Color[] Colors = new Color[]
        {
            Palette.Rgba(239, 230, 211, 0.78f), // animal
            Palette.Hex(0x8FD06A),              // pet
            Palette.Hex(0x7FC8D8),              // neutral
            Palette.Hex(0x7FC8D8),              // merchant
            Palette.Hex(0xD9503F),              // hostile
            Palette.Hex(0xFF5A3C),              // hunting
            Palette.Hex(0xC8372A),              // elite
            Palette.Hex(0xFF4A2E),              // elite, hunting
            Palette.Gold,                       // boss
            Palette.Hex(0x6FB9F2),              // swimmer
        };

        /// <summary>Disc diameter in map texels, before <see cref="DiscScale"/>.</summary>
        public static readonly float[] Sizes = new float[]
        {
            6f,   // animal
            8f,   // pet
            8f,   // neutral
            20f,  // merchant
            8f,   // hostile
            9f,   // hunting
            13f,  // elite
            14f,  // elite, hunting
            24f,  // boss
            14f,  // swimmer
        };

        /// <summary>Traders swept by the radar as merchants.</summary>
        public static readonly List<Trader> Traders = new List<Trader>(8);

        /// <summary>
        /// Per-frame driver. It hides both layers and returns when the radar is switched off, the
        /// policy mode is Off, or the minimap or local player is missing.
        /// </summary>
        public void Tick()
        {
            Minimap mm = Minimap.instance;
            Player me = Player.m_localPlayer;
            Policy.RadarMode mode = Policy.Radar;
            if (!RadarPlugin.On.Value || mode == Policy.RadarMode.Off || mm == null || me == null)
            {
                _small.Show(false);
                _large.Show(false);
                return;
            }

            // The large map needs the Full policy mode, the large-map setting and a visible large
            // root. If neither map is visible, nothing is scanned.
            bool small = mm.m_smallRoot.activeInHierarchy;
            bool large = mode == Policy.RadarMode.Full && RadarPlugin.LargeMap.Value && mm.m_largeRoot.activeInHierarchy;
            if (!small && !large)
            {
                _small.Show(false);
                _large.Show(false);
                return;
            }

            // A different minimap instance means the old overlay roots belong to stale images, so
            // both layers are rebuilt, and zeroing _scanAt forces a scan on this same frame.
            if (!ReferenceEquals(mm, _mm))
            {
                _mm = mm;
                _scanAt = 0f;
                _small.Build(mm, mm.m_mapImageSmall, SmallName);
                _large.Build(mm, mm.m_mapImageLarge, LargeName);
            }

            float now = Time.time;
            if (now >= _scanAt)
            {
                _scanAt = now + ScanEvery;
                Scan(me);
            }

            // Each map that is not visible is hidden and left unplaced, but its nodes are kept for
            // reuse.
            if (small) _small.Place(_tf, _kind, _count, now);
            else       _small.Show(false);

            if (large) _large.Place(_tf, _kind, _count, now);
            else       _large.Show(false);
        }

        /// <summary>
        /// Zeroing the next scan time makes the following Tick scan at once instead of waiting out
        /// the interval.
        /// </summary>
        public void Rescan()
        {
            _scanAt = 0f;
        }

        /// <summary>
        /// Destroys both overlays and forgets the minimap, so the next Tick rebuilds everything
        /// from scratch.
        /// </summary>
        public void Clear()
        {
            _small.Clear();
            _large.Clear();
            _mm = null;
            _count = 0;
        }

        /// <summary>
        /// Index lookups into the last scan: past _count they give null or Hidden instead of stale
        /// data.
        /// </summary>
        public Transform Who(int i)
        {
            return i < _count ? _tf[i] : null;
        }

        public byte KindOf(int i)
        {
            return i < _count ? _kind[i] : Hidden;
        }

        /// <summary>
        /// The configured range, clamped to the policy maximum; Scan compares squared horizontal
        /// distance against it.
        /// </summary>
        public static float Range
        {
            get { return Mathf.Min(RadarPlugin.Range.Value, Policy.MaxRadarRange); }
        }

        /// <summary>
        /// One overlay of marker nodes over a single map image. Nodes are created on demand up to
        /// Max and reused by index, and each node keeps its last dressed kind in _drawn and its
        /// last applied position in _at, so unchanged values are not written again.
        /// </summary>
        public sealed class Layer
        {
            private readonly bool _circle;

            private readonly RectTransform[]  _rt   = new RectTransform[Max];
            private readonly Image[]          _img  = new Image[Max];
            private readonly Image[]          _ring = new Image[Max];
            private readonly Image[]          _icon = new Image[Max];
            private readonly byte[]           _drawn = new byte[Max];
            private readonly Vector2[]        _at    = new Vector2[Max];
            /// <summary>
            /// _made counts nodes created; _used counts slots the previous Place call covered, so
            /// the tail left over after a shrinking scan can be hidden.
            /// </summary>
            private int           _made, _used;
            private bool          _shown = true;
            private Minimap       _mm;
            private RawImage      _map;
            private RectTransform _root;
            private Canvas        _canvas;
            /// <summary>
            /// Set once the first diagnostic log line for this build has been written.
            /// </summary>
            private bool          _probed;

            public Layer(bool circle) { _circle = circle; }

            public RectTransform Root  { get { return _root; } }
            public int           Made  { get { return _made; } }

            /// <summary>
            /// Discards any previous root first, then creates a fresh root under the map image and
            /// puts it first among its siblings, so the markers draw before the map's other
            /// children.
            /// </summary>
            public void Build(Minimap mm, RawImage map, string name)
            {
                Clear();
                _mm = mm; _map = map;
                _root = Ui.Stretch(map.rectTransform, name);
                _canvas = map.canvas;
                _shown = true;
                _probed = false;
                _root.SetAsFirstSibling();
            }

            /// <summary>
            /// Destroying the root takes every marker node with it, so both counters reset to zero
            /// and Make starts again from slot zero.
            /// </summary>
            public void Clear()
            {
                if (_root != null) Object.Destroy(_root.gameObject);
                _root = null;
                _made = 0;
                _used = 0;
            }

            /// <summary>
            /// Only writes SetActive when the state changes; it does nothing before Build.
            /// </summary>
            public void Show(bool on)
            {
                if (_shown == on || _root == null) return;
                _shown = on;
                _root.gameObject.SetActive(on);
            }

            /// <summary>The blip's own node, for anchoring something beside it.</summary>
            public RectTransform Anchor(int i)
            {
                return i < _made ? _rt[i] : null;
            }

            /// <summary>Index of the blip whose disc is under a screen point, or -1.</summary>
            public int Hover(Vector2 screen)
            {
                // Hits are not counted while the layer is hidden, unbuilt or inactive in the
                // hierarchy.
                if (_root == null || !_shown || !_root.gameObject.activeInHierarchy) return -1;

                // Screen-space overlay canvases need a null camera for the conversion; any other
                // render mode uses the canvas camera.
                Camera cam = _canvas != null && _canvas.renderMode != RenderMode.ScreenSpaceOverlay
                    ? _canvas.worldCamera : null;

                Vector2 local;
                if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(_root, screen, cam, out local))
                    return -1;

                // Positions are stored from the rect's lower-left corner, because Make anchors
                // nodes at zero, so the local point is shifted the same way before comparing.
                Vector2 p = local - _root.rect.min;
                int     best = -1;
                float   bd   = float.MaxValue;
                for (int i = 0; i < _used && i < _made; i++)
                {
                    byte k = _drawn[i];
                    if (k == Hidden) continue;

                    // The hit radius is half the kind's texel size plus 5, but never under 9: an
                    // animal (6) gets 9 and a boss (24) gets 17. Of the discs in reach, the
                    // closest centre wins.
                    float hit = Mathf.Max(9f, Sizes[k] * 0.5f + 5f);
                    float d   = (p - _at[i]).sqrMagnitude;
                    if (d <= hit * hit && d < bd) { bd = d; best = i; }
                }
                return best;
            }

            /// <summary>
            /// Maps each collected transform to rect-local pixels and shows, dresses, animates and
            /// moves its node. Any slot that is null, clipped, or left over from a longer previous
            /// scan is hidden.
            /// </summary>
            public void Place(Transform[] tf, byte[] kinds, int count, float now)
            {
                if (_root == null) return;
                Show(true);

                Rect r = _map.uvRect;
                Rect m = _map.rectTransform.rect;
                float w = m.width, h = m.height;
                // Scales world units to normalized texture coordinates, and the +0.5 below puts
                // world origin at the texture centre. Example: if pixel size times texture size is
                // 1000, x=100 gives 0.6. With a uvRect xMin of 0.55, a uv width of 0.1 and a map
                // 200 wide, u = (0.6 - 0.55) * 2000 = 100, the centre.
                float size = 1f / (_mm.m_pixelSize * _mm.m_textureSize);
                float sx = w / r.width, sy = h / r.height;
                float cx = w * 0.5f, cy = h * 0.5f;

                // Radius of the small map's visible circle, kept 2 pixels inside the shorter
                // half-side.
                float mask = Mathf.Min(cx, cy) - 2f;

                // Logs the map geometry once per build, on the first pass that has anything to
                // place.
                if (!_probed && count > 0)
                {
                    _probed = true;
                    Debug.Log("[Radar] " + (_circle ? "small" : "large")
                              + " layer: map " + w.ToString("0") + "x" + h.ToString("0")
                              + ", uv " + r.x.ToString("0.000") + "," + r.y.ToString("0.000")
                              + " " + r.width.ToString("0.000") + "x" + r.height.ToString("0.000")
                              + ", pixel " + _mm.m_pixelSize + " texture " + _mm.m_textureSize
                              + ", edge " + mask.ToString("0") + ", creatures " + count
                              + ", root active " + _root.gameObject.activeInHierarchy
                              + ", scale " + _root.lossyScale.x.ToString("0.00"));
                }

                for (int i = 0; i < count; i++)
                {
                    Transform t = tf[i];
                    if (t == null) { Hide(i); continue; }

                    Vector3 p = t.position;
                    float u = (p.x * size + 0.5f - r.xMin) * sx;
                    float v = (p.z * size + 0.5f - r.yMin) * sy;
                    byte   k = kinds[i];

                    float half = Sizes[k] * 0.5f;
                    // On the circle, a marker is hidden when its whole disc would not fit. On a
                    // 200 by 200 map the radius is 98, so an animal (half-size 3) disappears
                    // beyond 95 pixels from the centre. The rectangle instead lets a marker stay
                    // shown until it is a half-size past an edge.
                    if (_circle)
                    {
                        float dx = u - cx, dy = v - cy, rr = mask - half;
                        if (dx * dx + dy * dy > rr * rr) { Hide(i); continue; }
                    }
                    else if (u < -half || v < -half || u > w + half || v > h + half)
                    {
                        Hide(i); continue;
                    }

                    while (i >= _made) Make();
                    // Nodes are created lazily up to this slot, and restyled only when the kind in
                    // the slot differs from what was last dressed there.
                    if (_drawn[i] != k) Dress(i, k);
                    // Ring pulses are driven every frame, but only for the kinds Dress gives a
                    // ring.
                    if (k == Hunting || k == EliteHunting || k == Boss) Animate(i, k, now);

                    Vector2 to = new Vector2(u, v);
                    // Moves under 0.05 units (0.0025 squared) are not applied; a node never
                    // placed (NaN) always is.
                    if (float.IsNaN(_at[i].x) || (to - _at[i]).sqrMagnitude > 0.0025f)
                    {
                        _at[i] = to;
                        _rt[i].anchoredPosition = to;
                    }

                    // The marker turns the way the fish swims, and only by a real angle.
                    if (k == Swimmer)
                    {
                        Vector3 f = t.forward;
                        if (f.x * f.x + f.z * f.z > 0.01f)
                        {
                            // +Z is up on a map and CCW on screen, so the heading's own angle
                            // is the rotation.
                            float heading = Mathf.Atan2(f.z, f.x) * Mathf.Rad2Deg;
                            if (Mathf.Abs(Mathf.DeltaAngle(_rt[i].localEulerAngles.z, heading)) > 4f)
                                _rt[i].localRotation = Quaternion.Euler(0f, 0f, heading);
                        }
                    }
                }

                // Slots the previous pass used but this one does not are hidden, not destroyed.
                for (int i = count; i < _used; i++) Hide(i);
                _used = count;
            }

            /// <summary>Dress a blip for its kind: sprite, colour, size, icon and ring.</summary>
            private void Dress(int i, byte kind)
            {
                RectTransform rt = _rt[i];
                // A hidden node comes back into view on its first dress.
                if (_drawn[i] == Hidden) rt.gameObject.SetActive(true);
                // Fish markers are rotated, so the rotation is cleared when a slot turns into
                // another kind.
                if (_drawn[i] == Swimmer && kind != Swimmer) rt.localRotation = Quaternion.identity;
                _drawn[i] = kind;

                // Sizes are in map texels and DiscScale turns them into drawn pixels. A boss, for
                // example, is 24 times 1.4545455, about 34.9.
                float px = Sizes[kind] * DiscScale;
                Image b = _img[i];
                b.sprite = SpriteOf(kind);
                b.color  = Colors[kind];
                rt.sizeDelta = new Vector2(px, px);

                // The star on a boss; the coins on a trader.
                Sprite em = kind == Boss ? Icons.Get("star") : kind == Merchant ? Icons.Get("coins") : null;
                Image  ic = _icon[i];
                bool   shown = em != null;
                if (ic.gameObject.activeSelf != shown) ic.gameObject.SetActive(shown);
                if (shown)
                {
                    // The icon is about 56 to 60 percent of the texel size before scaling, so it
                    // sits inside the badge.
                    float s = Sizes[kind] * (kind == Boss ? 0.56f : 0.6f);
                    ic.sprite = em;
                    ic.color  = kind == Boss ? Palette.Gold : Palette.Parchment;
                    ic.rectTransform.sizeDelta = new Vector2(s, s);
                }

                bool hot = kind == Hunting || kind == EliteHunting || kind == Boss;
                Image rg = _ring[i];
                if (rg.gameObject.activeSelf != hot) rg.gameObject.SetActive(hot);
                if (hot) rg.color = kind == Boss ? Halo : Ping;

                // Elites, elite hunters, bosses and merchants are moved to the end of the sibling
                // list, so they draw over the ordinary markers that share their area.
                if (kind >= Elite && kind != Swimmer || kind == Merchant)
                    rt.SetAsLastSibling();
            }

            /// <summary>
            /// Pulses the ring outward and fades it out over a period of 2.2 s for a boss or 1.15 s
            /// otherwise. At phase 0.5 a hunting ring is 9 * 1.8 * 1.4545455, about 23.6 pixels,
            /// with alpha 0.25 * 0.85, about 0.21.
            /// </summary>
            private void Animate(int i, byte kind, float now)
            {
                bool boss = kind == Boss;
                float period = boss ? 2.2f : 1.15f;
                // The index offset gives neighbouring markers different phases.
                float phase  = (now + i * 0.37f) / period;        // decorrelate a pack
                phase -= Mathf.Floor(phase);

                // Grows and fades - but never below its own drawn size, so it never collapses
                // into the dot it surrounds.
                float px = Sizes[kind] * (1f + phase * (boss ? 0.9f : 1.6f)) * DiscScale;

                Image g = _ring[i];
                Color c = g.color;
                // Alpha falls off with the square of the remaining phase, so the ring fades
                // quickly after the start of each cycle.
                c.a = (1f - phase) * (1f - phase) * (boss ? 0.6f : 0.85f);
                g.color = c;
                g.rectTransform.sizeDelta = new Vector2(px, px);
            }

            /// <summary>
            /// Adds the next node with a ring, a body disc and an icon child, and stores it at slot
            /// _made.
            /// </summary>
            private void Make()
            {
                RectTransform n = Ui.Node(_root, "b" + _made);
                // Zero anchors make anchoredPosition an offset from the rect's lower-left corner,
                // which is the frame u and v are measured in.
                n.anchorMin = Vector2.zero;
                n.anchorMax = Vector2.zero;
                n.pivot     = new Vector2(0.5f, 0.5f);

                RectTransform rc = Ui.Center(n, "ring", 0f, 0f, 10f, 10f);
                Image rim = Ui.Img(rc, Sprites.Ring, Color.white);
                Image dc = Ui.Img(Ui.Stretch(n, "body"), Sprites.Disc, Color.white);

                RectTransform ic = Ui.Center(n, "icon", 0f, 0f, 10f, 10f);
                Image icon = Ui.Img(ic, null, Color.white);
                icon.preserveAspect = true;

                // Off until a kind is dressed.
                rc.gameObject.SetActive(false);
                ic.gameObject.SetActive(false);
                _rt[_made] = n; _img[_made] = dc; _ring[_made] = rim; _icon[_made] = icon;
                _drawn[_made] = Hidden;
                // A NaN position makes the first Place apply it, since the distance check cannot
                // pass on NaN.
                _at[_made] = new Vector2(float.NaN, float.NaN);
                _made++;
                n.gameObject.SetActive(false);
            }

            /// <summary>
            /// Marking the slot Hidden makes the next Dress reactivate the node; it does nothing
            /// for slots not yet created.
            /// </summary>
            private void Hide(int i)
            {
                if (i >= _made || _drawn[i] == Hidden) return;
                _drawn[i] = Hidden;
                _rt[i].gameObject.SetActive(false);
            }

            /// <summary>The dot's drawn position in the layer, its kind and its node.</summary>
            public bool Dot(int i, out Vector2 at, out byte kind, out RectTransform rt)
            {
                // Returns false, with defaults in the outputs, for slots not created or currently
                // hidden.
                at = default(Vector2); kind = Hidden; rt = null;
                if (i >= _made || _drawn[i] == Hidden) return false;
                at = _at[i]; kind = _drawn[i]; rt = _rt[i];
                return true;
            }
        }

        /// <summary>Reads Character's statics; no MonoBehaviour needed.</summary>
        private void Scan(Player p)
        {
            // Gathers the creatures in range first, then registered traders, then fish, all into
            // the same slots up to Max, and clears references left past the new count.
            List<Character> all = Character.GetAllCharacters();
            Vector3 me = p.transform.position;
            float   range = Range;
            float   r2 = range * range;
            bool    showAnimals = RadarPlugin.Animals.Value;
            bool    showTame    = RadarPlugin.Tamed.Value;
            bool    showNeutral = RadarPlugin.Neutral.Value;
            bool    showHostile = Policy.RadarMonsters;

            int n = 0;
            // Players and dead characters are skipped, and only horizontal distance counts, so
            // height differences never remove a marker.
            for (int i = 0; i < all.Count && n < Max; i++)
            {
                Character c = all[i];
                if (c == null || c.IsPlayer() || c.IsDead()) continue;

                Transform t = c.transform;
                Vector3   wp = t.position;
                float dx = wp.x - me.x, dz = wp.z - me.z;
                if (dx * dx + dz * dz > r2) continue;

                byte k = Classify(p, c, showAnimals, showTame, showNeutral, showHostile);
                if (k == Hidden) continue;

                _tf[n]   = t;
                _kind[n] = k;
                n++;
            }

            // Registered traders, dropping any that are gone.
            for (int i = Traders.Count - 1; i >= 0; i--)
            {
                // The list is walked backwards so RemoveAt does not skip an entry. Destroyed
                // traders are pruned even when merchants are off or the slots are full.
                Trader tr = Traders[i];
                if (tr == null) { Traders.RemoveAt(i); continue; }
                if (!showNeutral || n >= Max) continue;

                Transform t = tr.transform;
                Vector3   wp = t.position;
                float dx = wp.x - me.x, dz = wp.z - me.z;
                if (dx * dx + dz * dz > r2) continue;
                _tf[n]   = t;
                _kind[n] = Merchant;
                n++;
            }

            // Fish are added only when the fish setting is on, and only into slots still free
            // after creatures and traders.
            if (RadarPlugin.Fish.Value)
            {
                for (int i = 0; i < Fish.Instances.Count && n < Max; i++)
                {
                    Fish f = Fish.Instances[i] as Fish;
                    if (f == null) continue;
                    Transform t = f.transform;
                    Vector3   wp = t.position;
                    float dx = wp.x - me.x, dz = wp.z - me.z;
                    if (dx * dx + dz * dz > r2) continue;
                    _tf[n]   = t;
                    _kind[n] = Swimmer;
                    n++;
                }
            }

            // Stale transforms past the new count are released.
            for (int i = n; i < _count; i++) _tf[i] = null;
            _count = n;
        }

        /// <summary>
        /// One decision per creature. A creature with a target counts as hunting.
        /// </summary>
        private static byte Classify(Player p, Character c,
                                     bool animals, bool tamed, bool neutral, bool monsters)
        {
            // The checks run in order and the first match decides. Training dummies are never
            // shown, and bosses and tamed creatures are decided before any enemy test.
            Character.Faction f = c.GetFaction();
            if (f == Character.Faction.TrainingDummy) return Hidden;

            if (c.IsBoss())
                return monsters ? Boss : Hidden;

            if (c.IsTamed()) return tamed ? Pet : Hidden;

            // Anything not an enemy of the player is shown as neutral if neutrals are enabled.
            if (!BaseAI.IsEnemy(p, c))
                return neutral ? Neutral : Hidden;

            BaseAI ai = c.GetBaseAI();

            // Only a humanoid under MonsterAI that has a target counts as hunting.
            bool anger = c is Humanoid && ai is MonsterAI && ai.HaveTarget();
            // An enemy with AnimalAI, or of the animal faction and not hunting, is an animal and
            // follows the animal setting, not the monster one.
            if (ai is AnimalAI || f == Character.Faction.AnimalsVeg && !anger)
                return animals ? Animal : Hidden;
            if (!monsters) return Hidden;

            // Example: a hostile with max health 600 and a target is EliteHunting; one with 400
            // and no target is Hostile.
            if (c.GetMaxHealth() >= EliteHealth) return anger ? EliteHunting : Elite;
            return anger ? Hunting : Hostile;
        }

        /// <summary>The blip under the cursor on the large map, and its tooltip. The delegate is
        /// cached in the constructor.</summary>
        public RectTransform MapHover(Vector2 screen, out System.Func<Tip> tip)
        {
            // Null is returned when the hit slot is past the current scan or empty; otherwise the
            // returned value is the marker node on the large layer, for anchoring the tooltip.
            tip = null;
            int i = _large.Hover(screen);
            if (i < 0 || i >= _count || _tf[i] == null) return null;

            Transform t = _tf[i];
            // Components are looked up only when the hovered transform changes, in the order
            // Character, Trader, then Fish, keeping the first that exists.
            if (t != _hoverTf)
            {
                _hoverTf = t;
                _hoverC  = t.GetComponent<Character>();
                _hoverTr = _hoverC == null ? t.GetComponent<Trader>() : null;
                _hoverF  = _hoverC == null && _hoverTr == null ? t.GetComponent<Fish>() : null;
                _tip.Version = int.MinValue;   // force a rebuild for the new target
            }
            _hoverKind = _kind[i];

            tip = _tipFn;
            return _large.Anchor(i);
        }

        /// <summary>A trader's name: her own m_name, else her hover name, else the "$npc_" key
        /// for her prefab, else the prefab name split into words, else a plain "Trader".</summary>
        private static string TraderName(Trader tr)
        {
            // Each source counts only if it yields text after trimming.
            string n = Localization.instance.Localize(tr.m_name ?? "");
            if (n.Trim().Length > 0) return n;

            Hoverable h = tr.GetComponentInParent<Character>() ?? (Hoverable)tr.GetComponent<HoverText>();
            if (h != null)
            {
                n = Localization.instance.Localize(h.GetHoverName() ?? "");
                if (n.Trim().Length > 0) return n;
            }

            // The lookup key is the prefab name in lower case, prefixed with "$npc_".
            string prefab = Utils.GetPrefabName(tr.gameObject);
            string key = "$npc_" + prefab.ToLowerInvariant();
            string l = Localization.instance.Localize(key);
            // The localized key is accepted only when it differs from the key, is not empty, and
            // does not start with '[' or '$'.
            if (l != key && l.Length > 0 && l[0] != '[' && l[0] != '$') return l;
            // The fallback splits camel case at each lowercase-to-uppercase boundary, so
            // "BigMerchant" becomes "Big Merchant"; an empty prefab name gives the localized
            // trader label.
            return prefab.Length > 0 ? Regex.Replace(prefab, @"(?<=[a-z])(?=[A-Z])", " ") : Loc.T("Radar.KindTrader");
        }

        /// <summary>The one tooltip, rebuilt only when what it shows changes; distance is folded in
        /// only in two-metre steps.</summary>
        private Tip HoverTip()
        {
            // Returns the cached tip unchanged when its stamp matches, so repeated calls while
            // hovering do not rebuild rows.
            Transform t = _hoverTf;
            if (t == null) return null;

            Player me = Player.m_localPlayer;
            float d = me != null ? Utils.DistanceXZ(me.transform.position, t.position) : 0f;
            byte  k = _hoverKind;
            // The target is folded into every stamp, so a view tells a new target apart from the
            // last one even when all else matches.
            int who = t.GetHashCode();

            if (_hoverC != null)
            {
                Character c = _hoverC;
                int health = Mathf.CeilToInt(c.GetHealth());
                int max    = Mathf.CeilToInt(c.GetMaxHealth());
                int lv     = c.GetLevel();
                // Distance enters as (int)(d * 0.5), so the stamp changes every 2 m: 9.9 m gives 4
                // and 10.0 m gives 5. Adding Loc.Stamp makes a language change rebuild the tip.
                int stamp  = ((k * 31 + health) * 31 + max) * 31 + lv * 7 + (int)(d * 0.5f) * 131 + Loc.Stamp.GetHashCode() + who;
                if (_tip.Version == stamp) return _tip;

                Tip tip = _tip.Reset(Localization.instance.Localize(c.m_name), stamp);
                tip.TitleColor = k == Animal ? Palette.Parchment : Colors[k];
                tip.Icon = Face(c.gameObject);
                tip.Sub  = KindName(k) + (lv > 1 ? " · " + string.Format(Loc.T("Radar.Stars"), lv - 1) : "") + " · " + Loc.Dist(d);
                tip.AddRow(Loc.T("Radar.Health"), health + " / " + max);
                // Only the hunting kinds get a colour on the state value, and both use the hunting
                // colour.
                tip.AddRow(Loc.T("Radar.State"), State(k), null, null,
                           k == Hunting || k == EliteHunting ? Colors[Hunting] : (Color?)null);
                return tip;
            }
            if (_hoverTr != null)
            {
                // The constants 17 for traders and 29 for fish keep their stamps apart from each
                // other when the target hash and distance step match.
                int stamp = 17 + (int)(d * 0.5f) * 131 + Loc.Stamp.GetHashCode() + who;
                if (_tip.Version == stamp) return _tip;
                Tip tip = _tip.Reset(TraderName(_hoverTr), stamp);
                tip.TitleColor = Colors[Merchant];
                tip.Icon = Icons.Get("coins");
                tip.Sub  = KindName(Merchant) + " · " + Loc.Dist(d);
                return tip;
            }
            if (_hoverF != null)
            {
                ItemDrop drop = _hoverF.GetComponent<ItemDrop>();
                // A fish without an ItemDrop counts as quality 1, and each quality level above 1
                // adds one star to the subtitle.
                int q = drop != null ? drop.m_itemData.m_quality : 1;
                int stamp = 29 + q * 7 + (int)(d * 0.5f) * 131 + Loc.Stamp.GetHashCode() + who;
                if (_tip.Version == stamp) return _tip;
                Tip tip = _tip.Reset(Localization.instance.Localize(_hoverF.m_name), stamp);
                tip.TitleColor = Colors[Swimmer];
                tip.Icon = drop != null ? drop.m_itemData.GetIcon() : null;
                tip.Sub  = KindName(Swimmer) + (q > 1 ? " · " + new string('★', q - 1) : "") + " · " + Loc.Dist(d);
                return tip;
            }
            return null;
        }

        /// <summary>
        /// Boss, Hostile and Elite all fall through to the calm text.
        /// </summary>
        private static string State(byte kind)
        {
            switch (kind)
            {
                case Hunting: case EliteHunting: return Loc.T("Radar.StateHunting");   // painted hunting-red, above
                case Pet:      return Loc.T("Radar.StateTamed");
                case Neutral: case Merchant: return Loc.T("Radar.StatePeaceful");
                case Animal:   return Loc.T("Radar.StateWild");
                default:       return Loc.T("Radar.StateCalm");
            }
        }

        /// <summary>
        /// Hostile, and any unlisted code, gets the generic monster label.
        /// </summary>
        public static string KindName(byte kind)
        {
            switch (kind)
            {
                case Animal:   return Loc.T("Radar.KindAnimal");
                case Pet:      return Loc.T("Radar.KindTamed");
                case Neutral:  return Loc.T("Radar.KindNeutral");
                case Merchant: return Loc.T("Radar.KindTrader");
                case Hunting:  return Loc.T("Radar.KindHunting");
                case Elite: case EliteHunting: return Loc.T("Radar.KindElite");
                case Boss:     return Loc.T("Radar.KindBoss");
                case Swimmer:  return Loc.T("Radar.KindFish");
                default:       return Loc.T("Radar.KindMonster");
            }
        }

        /// <summary>
        /// Per-prefab icon cache for tooltips. Null entries are stored too, so a creature with no
        /// trophy is searched only once.
        /// </summary>
        private static readonly Dictionary<string, Sprite> Faces = new Dictionary<string, Sprite>(64);

        /// <summary>The icon of a trophy the creature drops, else of the item named "Trophy" plus its
        /// prefab name, else null. Cached per prefab name, misses included.</summary>
        private static Sprite Face(GameObject go)
        {
            // The first trophy among the creature's drop prefabs wins; if none is found, the
            // database is asked for an item named "Trophy" plus the prefab name.
            string name = Utils.GetPrefabName(go);
            Sprite cached;
            if (Faces.TryGetValue(name, out cached)) return cached;

            Sprite s = null;
            CharacterDrop cd = go.GetComponent<CharacterDrop>();
            if (cd != null)
                for (int i = 0; i < cd.m_drops.Count && s == null; i++)
                {
                    GameObject prefab = cd.m_drops[i].m_prefab;
                    ItemDrop id = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                    if (id != null && id.m_itemData.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Trophy)
                        s = id.m_itemData.GetIcon();
                }

            if (s == null && ObjectDB.instance != null)
            {
                GameObject prefab = ObjectDB.instance.GetItemPrefab("Trophy" + name);
                ItemDrop id = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                if (id != null) s = id.m_itemData.GetIcon();
            }

            Faces[name] = s;
            return s;
        }

        /// <summary>The body sprite for a kind: a badge for bosses and merchants, a diamond for
        /// elites, a fish shape for swimmers, else a disc.</summary>
        public static Sprite SpriteOf(byte kind)
        {
            // Used by Dress for the body image, so the body sprite changes whenever a slot changes
            // kind.
            switch (kind)
            {
                case Boss: case Merchant: return Sprites.Badge;
                case Elite: case EliteHunting: return Sprites.Diamond;
                case Swimmer:  return Sprites.FishShape;
                default:       return Sprites.Disc;
            }
        }

        /// <summary>Ring colours: the pulse on hunting kinds, the halo on a boss.</summary>
        private static readonly Color Ping = new Color(1.00f, 0.36f, 0.24f);
        /// <summary>
        /// Ping colours the rings of the two hunting kinds and Halo the boss ring, before Animate
        /// fades their alpha.
        /// </summary>
        private static readonly Color Halo = Palette.Gold;
    }
}
