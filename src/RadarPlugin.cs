using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using LanlaNia.Components;
using UnityEngine;

namespace LanlaNia.Radar
{
    /// <summary>
    /// The plug-in the loader creates: binds the settings Blips reads, keeps the one Blips and ticks
    /// it every frame.
    /// </summary>
    [BepInPlugin(Guid, "Radar", "1.0.0")]
    public sealed class RadarPlugin : BaseUnityPlugin
    {
        public const string Guid = "lanlania.radar";

        public static ConfigEntry<bool>  On;
        public static ConfigEntry<bool>  LargeMap;
        /// <summary>Metres; Blips caps it by the server's maximum.</summary>
        public static ConfigEntry<float> Range;
        public static ConfigEntry<bool>  Animals;
        public static ConfigEntry<bool>  Tamed;
        public static ConfigEntry<bool>  Neutral;
        public static ConfigEntry<bool>  Fish;

        /// <summary>Static, so a second start of the plug-in does not patch Trader.Start twice.</summary>
        private static Harmony _harmony;

        private Blips _blips;
        private readonly TipView _view = new TipView();

        /// <summary>The tooltip of the blip under the cursor on the fullscreen map.</summary>
        public TipView View { get { return _view; } }

        private void Awake()
        {
            On       = Config.Bind("Radar", "On", true, "Show the radar.");
            LargeMap = Config.Bind("Radar", "LargeMap", true, "Also draw blips on the fullscreen map.");
            Range    = Config.Bind("Radar", "Range", 150f, "Radius in metres.");
            Animals  = Config.Bind("Radar", "Animals", true, "Show animals.");
            Tamed    = Config.Bind("Radar", "Tamed", true, "Show tamed creatures.");
            Neutral  = Config.Bind("Radar", "Neutral", true, "Show neutral creatures and traders.");
            Fish     = Config.Bind("Radar", "Fish", true, "Show fish.");

            _blips = new Blips();

            if (_harmony == null)
            {
                _harmony = new Harmony(Guid);
                _harmony.Patch(AccessTools.Method(typeof(Trader), "Start"),
                               postfix: new HarmonyMethod(typeof(RadarPlugin), nameof(TraderStarted)));
            }

            // A filter or the range changing must not wait for the scan timer.
            Range.SettingChanged   += OnFilterChanged;
            Animals.SettingChanged += OnFilterChanged;
            Tamed.SettingChanged   += OnFilterChanged;
            Neutral.SettingChanged += OnFilterChanged;
            Fish.SettingChanged    += OnFilterChanged;
        }

        private void OnFilterChanged(object sender, System.EventArgs e)
        {
            _blips.Rescan();
        }

        private static void TraderStarted(Trader __instance)
        {
            Blips.Traders.Add(__instance);
        }

        private void Update()
        {
            _blips.Tick();

            System.Func<Tip> tipOf;
            RectTransform anchor = _blips.MapHover(Input.mousePosition, out tipOf);
            Tip tip = anchor != null ? tipOf() : null;
            if (tip != null) _view.Show(anchor, tip);
            else _view.Hide();
        }

        private void OnDestroy()
        {
            _blips.Clear();
            _view.Hide();
        }
    }
}
