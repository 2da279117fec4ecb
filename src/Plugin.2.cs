/*
 * Runs a rod-aware fishing HUD with synthesized audio cues, reaching game types only by reflection
 * on their names at runtime. Update throttles a world scan that rebuilds the nearby, wildlife,
 * seaAnimalsWildlife and seaAnimalsThreats lists and the serpent flags. OnGUI only reads those
 * lists and flags, so what is drawn can trail the world by up to one refresh interval. Audio comes
 * from two Harmony patches, whose static callbacks reach the live plugin through audioInstance,
 * plus polling probes run from Update. Catch celebrations come from comparing inventory fish
 * totals between scans, and an edit mode lets the panel be dragged and its position saved to
 * config.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace BraraRex
{
    /// <summary>
    /// One plugin component whose fields hold both the bound config entries and the state shared
    /// between Update, LateUpdate, OnGUI and the static audio callbacks.
    /// </summary>
    [BepInPlugin("jaybird.myfishingguide", "My Fishing Guide", "0.11.22")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Float settings, all bound in Awake. Most have a range at bind time, and their uses clamp
        /// again with the same bounds, e.g. boatRange is clamped to 50-300 wherever it is read.
        /// savedX and savedY use -1 to mean the panel has not been dragged, which makes positioning
        /// fall back to mapRightInset and topOffset.
        /// </summary>
        private ConfigEntry<float> refresh, boatRange, boatRefresh, boatAlertCooldown, scale, mapRightInset, topOffset, panelWidth, savedX, savedY, catchDuration;
        private ConfigEntry<bool> darkBackdropEnabled;
        private ConfigEntry<float> darkBackdropOpacity;
        private ConfigEntry<KeyboardShortcut> editKey;
        /// <summary>
        /// editMode is toggled by the move key and decides whether the panel takes the cursor;
        /// dragging is true only between a left mouse-down on the title strip and the matching
        /// mouse-up.
        /// </summary>
        private bool editMode, dragging;
        /// <summary>
        /// Cursor state captured when edit mode starts; EndEditMode puts it back only while
        /// guideOwnsCursor is set.
        /// </summary>
        private bool oldCursorVisible;
        private CursorLockMode oldCursorLock;
        private Vector2 dragOffset;
        /// <summary>
        /// False until one inventory snapshot is stored in lastFishCounts. While false,
        /// CheckNewCatches records totals without celebrating, so fish already carried when the rod
        /// is equipped are not mistaken for fresh catches.
        /// </summary>
        private bool catchBaselineReady;
        /// <summary>
        /// Text of the current celebration; it shows until Time.time reaches catchTextUntil, both
        /// in the top banner and in place of shore advice.
        /// </summary>
        private string catchText;
        private float catchTextUntil;
        /// <summary>
        /// Rising counter; taken modulo CatchSayings.Length it walks the sayings in order, so
        /// consecutive catches get different lines.
        /// </summary>
        private int catchSayingsIndex;
        /// <summary>
        /// Rod state from the previous Update, used to detect the frame the rod gets equipped.
        /// </summary>
        private bool rodPreviouslyEquipped;
        /// <summary>
        /// Per-name fish totals from the previous inventory check; cleared and refilled after each
        /// check.
        /// </summary>
        private readonly Dictionary<string, int> lastFishCounts = new Dictionary<string, int>();
        private ConfigEntry<int> maxRows, titleFont, fishFont, boatMinFish;
        private ConfigEntry<bool> showUnknown;
        /// <summary>
        /// Time.time at which the next scan may run; writing 0 forces a scan on the next Update.
        /// </summary>
        private float nextScan;
        /// <summary>
        /// Rebuilt from scratch on each scan tick: nearby holds vanilla fish grouped by name,
        /// wildlife holds RtD creatures grouped by display name, seaAnimalsWildlife holds
        /// SeaAnimals creatures grouped by name, and seaAnimalsThreats holds one ungrouped entry
        /// per untamed predator.
        /// </summary>
        private readonly List<Entry> nearby = new List<Entry>(), wildlife = new List<Entry>(), seaAnimalsWildlife = new List<Entry>(), seaAnimalsThreats = new List<Entry>();
        /// <summary>
        /// Set by the scans. aboardShipForWarnings is true whenever a ship is found under the
        /// player, even with no rod and nobody at the helm.
        /// </summary>
        private bool serpentNearby, bonemawNearby, aboardShipForWarnings;
        private ConfigEntry<bool> showSeaThreatWarnings;
        private GUIStyle threatTitleStyle, threatDetailStyle, wildlifeCautionStyle;
        /// <summary>
        /// selectedBait stays null when no bait-named item is found, and is compared as text
        /// against Entry.bait.
        /// </summary>
        private string currentBiome = "Meadows", selectedBait;
        /// <summary>
        /// Both start from the checks in Awake and can switch to true later in Update if the plugin
        /// shows up in the loaded plugin table; nothing sets them back to false.
        /// </summary>
        private bool rtDOceanLoaded, seaAnimalsLoaded;
        private ConfigEntry<bool> enableSeaAnimals;
        private ConfigEntry<float> adviceCycle;
        /// <summary>
        /// Fish type, looked up lazily in Update and reused once found.
        /// </summary>
        private Type fishType;
        /// <summary>
        /// Styles are built lazily inside OnGUI, because Unity's GUI functions and GUI.skin are
        /// usable only there, and are rebuilt when the font size settings change.
        /// </summary>
        private GUIStyle headerStyle, rowStyle, baitStyle, iconStyle, actionStyle;
        private GUIStyle spiritStyle, rangeStyle, celebrationStyle;
        /// <summary>
        /// True from the start of edit mode until EndEditMode hands the cursor back.
        /// </summary>
        private bool guideOwnsCursor;
        private string lastIconBait;
        /// <summary>
        /// Starts far in the past so the first scout announcement is not held back by the cooldown,
        /// which is at most 180 s.
        /// </summary>
        private float lastScoutAnnouncement = -999f;
        private readonly Dictionary<string, int> boatLastCounts = new Dictionary<string, int>();
        private Sprite cachedBaitIcon;
        /// <summary>
        /// Makes the missing-Fish-type warning appear in the log once.
        /// </summary>
        private bool warned;
        /// <summary>
        /// Shore scan radius, the threshold for the "within rod range" marks in boat mode, and the
        /// distance within which a bobber counts as the player's own in the audio fallbacks.
        /// </summary>
        private const float FishingRodRangeMeters = 25f;
        /// <summary>
        /// Harmony instance under its own id, so UnpatchSelf in OnDestroy removes just the audio
        /// patches.
        /// </summary>
        private Harmony audioHarmony;
        private ConfigEntry<bool> audioEnabled, audioDiagnostics;
        private AudioClip biteClip, hookClip, splashClip, catchClip;
        private ConfigEntry<float> biteVolume, splashVolume;
        /// <summary>
        /// A 2D source added to the plugin's GameObject; every cue goes through PlayOneShot, so
        /// overlapping cues mix rather than cut each other off.
        /// </summary>
        private AudioSource audioOneShot;
        /// <summary>
        /// Fish object last seen on the followed bobber; a switch to a different non-null fish
        /// plays the hook cue.
        /// </summary>
        private object trackedHookedFish;
        /// <summary>
        /// Timestamps that debounce the cues. Starting at -100 lets the first cue of each kind play
        /// at once. lastBiteAt also opens the 12 s follow window in DetectHookAndReel.
        /// </summary>
        private float lastHookAt = -100f, lastBiteAt = -100f, lastSplashAt = -100f, lastFightAt = -100f;
        /// <summary>
        /// When preferredBait last changed; PrimaryTarget holds the old bait's target for 15 s
        /// after this.
        /// </summary>
        private float preferredBaitChangedAt = -100f;
        /// <summary>
        /// True while struggle evidence is recent; the splash plays only when this goes from false
        /// to true.
        /// </summary>
        private bool fighting;
        /// <summary>
        /// nextAudioProbe limits ProbeHookedFish to one run per StruggleProbeInterval;
        /// nextHookProbe limits DetectHookAndReel to one run per HookProbeInterval.
        /// </summary>
        private float nextAudioProbe, nextHookProbe;
        private const float HookProbeInterval = 0.5f;
        private const float StruggleProbeInterval = 0.75f;
        /// <summary>
        /// Limits probe error logging to one warning per 15 s.
        /// </summary>
        private float lastAudioErrorAt = -100f;
        /// <summary>
        /// Makes the missing static float collection warning log once.
        /// </summary>
        private bool loggedMissingLocalFloat;
        /// <summary>
        /// True when the rod is equipped, the player is on a ship and some player is at that ship's
        /// helm. It selects the scan radius, the refresh interval and the scout layout.
        /// </summary>
        private bool boatMode;
        private Transform boatTransform;
        /// <summary>
        /// scoutMessage survives between scans, so a message stays on screen until a new
        /// announcement replaces it; lastScoutKey holds the target, bearing and count-bucket key of
        /// the last announcement.
        /// </summary>
        private string scoutMessage;
        private string lastScoutKey;
        /// <summary>
        /// Static handle used by the static Harmony callbacks, which get no plugin reference; set
        /// in Awake and cleared in OnDestroy.
        /// </summary>
        private static Plugin audioInstance;
        private static readonly HashSet<string> SeaThreatPrefabs = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Shark", "GreatWhiteShark", "HammerheadShark", "Megalodon", "MurkPod",
            "BoneFish", "BoneSquid", "LuminousLooker", "Squid",
            "Reptile", "ReptileWanderer", "MirLizard", "MirRake", "Belzor"
        };
        /// <summary>
        /// Built from SeaThreatPrefabs with the same DisplayCreatureName transform that
        /// ScanRtDWildlife applies to entry names, so "GreatWhiteShark" becomes "Great White Shark"
        /// in both places. Static initializers run in text order, so this has to stay below
        /// SeaThreatPrefabs, or it would read a null set.
        /// </summary>
        private static readonly HashSet<string> SeaThreatNames = new HashSet<string>(SeaThreatPrefabs.Select(DisplayCreatureName), StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Instance members of any visibility; used by Member and by most of the reflective method
        /// lookups.
        /// </summary>
        private static readonly BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        /// <summary>
        /// Creature names, after the _RtD suffix and any Animal_ prefix are removed, that
        /// ScanRtDWildlife accepts; other prefabs carrying the suffix are ignored.
        /// </summary>
        private static readonly HashSet<string> RtDWildlife = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Cod", "Crab", "Dolphin", "GreatWhiteShark", "HammerheadShark", "HumpbackWhale",
            "Manta", "Marlin", "Orca", "SpermWhale", "Squid", "Tuna", "Turtle",
            // Other RtDOcean-spawned sea creatures intentionally reported even though RtDOcean
            // may not provide fish drops for all of them.
            "Shark", "Megalodon", "MurkPod", "BoneFish", "BoneSquid", "LuminousLooker",
            "CatFish", "CatFishWanderer", "Reptile", "ReptileWanderer", "MirLizard", "MirRake", "Belzor"
        };
        /// <summary>
        /// Exact SeaAnimals prefab name, with "(Clone)" stripped, mapped to its display name;
        /// ScanSeaAnimalsWildlife skips any prefab missing from this table.
        /// </summary>
        private static readonly Dictionary<string, string> SeaAnimalsPrefabs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "SA_Orca", "Orca" },
            { "SA_Dolphin", "Dolphin" },
            { "SA_Crocodile", "Crocodile" },
            { "SA_WhiteShark", "White Shark" },
            { "SA_BlueShark", "Blue Shark" },
            { "SA_HammerHeadShark", "Hammerhead Shark" },
            { "SA_TigerShark", "Tiger Shark" },
            { "SA_WhaleShark", "Whale Shark" },
            { "SA_RightWhale", "Right Whale" },
            { "SA_HumboldtSquid", "Humboldt Squid" },
            { "SA_LeatherbackSeaTurtle", "Leatherback Sea Turtle" },
            { "SA_BlueTurtle", "Blue Turtle" },
            { "SA_GreenTurtle", "Green Turtle" },
            { "SA_RedTurtle", "Red Turtle" },
            { "SA_YellowTurtle", "Yellow Turtle" }
        };
        // Only these species trigger boat cautions; the other SeaAnimals prefabs appear in the wildlife list only.
        private static readonly HashSet<string> SeaAnimalsBoatThreatPrefabs = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SA_Crocodile", "SA_WhiteShark", "SA_BlueShark", "SA_HammerHeadShark", "SA_TigerShark", "SA_HumboldtSquid"
        };
        /// <summary>
        /// Read in order through catchSayingsIndex, one line per detected catch.
        /// </summary>
        private static readonly string[] CatchSayings =
        {
            "A fine catch, Viking! The waters have rewarded your patience.",
            "Well hooked! That's a fish worth a fisher's tale.",
            "By Odin's favor, you've brought one home!",
            "Steady hands and a sharp hook. Nicely done!",
            "There's supper in the boat tonight, Viking!",
            "The sea gives up another of its secrets. Well caught!",
            "A patient fisher never returns empty-handed forever. Well done!",
            "Ha! That one won't be stealing your bait again!",
            "Your line was true and your timing better. A worthy catch!",
            "Even the old skalds would smile at that catch.",
            "A good day for the hook and line. Keep your luck alive!",
            "Another fish for the storybook, and perhaps the cooking fire.",
            "The waters tested you, and you prevailed!",
            "That fish chose the wrong Viking to challenge!",
            "A splendid catch! May the next one be just as eager.",
            "Well played! The sea has paid its dues today."
        };
        /// <summary>
        /// Bait of the current shore target, kept so PrimaryTarget can stick with it briefly.
        /// </summary>
        private string preferredBait;
        private static readonly string[] DifferentBaitAdvice =
        {
            "That bait may tempt a different catch, but these waters usually favor {0}.",
            "A fisher knows when to change the hook. You might have better luck with {0} here.",
            "An unusual choice for these shores! Consider trying {0} instead.",
            "Perhaps your bait will surprise us. Still, I'd pack {0} for these waters."
        };
        private static readonly string[] RtDOceanAdvice =
        {
            "The ocean teems with unfamiliar life. Watch for catchable fish and choose bait suited to your quarry.",
            "These waters hold more than the old fishing tales describe. Keep your tackle ready and observe what takes the hook.",
            "A seasoned fisher studies the catch before choosing bait. Not every creature in these seas can be caught on a line.",
            "The sea has new surprises, Viking. Try your usual ocean bait, but do not mistake every swimming beast for a fish."
        };
        /// <summary>
        /// Indexed by the advice cycle counter in OnGUI while a vanilla serpent is nearby.
        /// </summary>
        private static readonly string[] SerpentAdvice =
        {
            "BY ODIN'S BEARD! A sea serpent lurks nearby. Forget the bait: ready a harpoon and your ship!",
            "That shadow is no fish! A serpent hunt calls for a harpoon, strong arms, and a stout vessel.",
            "Mind the waves, Viking! No fishing bait will tame a sea serpent. Prepare for battle!",
            "The sea itself has teeth today. Keep your harpoon close and your crew closer!"
        };

        /// <summary>
        /// Binds all settings, sets up audio, then records which optional creature plugins are
        /// loaded.
        /// </summary>
        void Awake()
        {
            // Bind returns the stored value when one exists. AcceptableValueRange makes BepInEx
            // clamp out-of-range values, and the code clamps again where each value is used.
            refresh = base.Config.Bind("Detection", "RefreshSeconds", 3f, new ConfigDescription("Shore scan interval (1-10 seconds).", new AcceptableValueRange<float>(1f, 10f)));
            boatRange = base.Config.Bind("Boat Scout", "RangeMeters", 150f, new ConfigDescription("Boat scouting radius (50-300 meters; fish must be loaded in the world).", new AcceptableValueRange<float>(50f, 300f)));
            boatRefresh = base.Config.Bind("Boat Scout", "RefreshSeconds", 3f, new ConfigDescription("Seconds between boat scans (1-15; default 3).", new AcceptableValueRange<float>(1f, 15f)));
            boatAlertCooldown = base.Config.Bind("Boat Scout", "MessageCooldownSeconds", 45f, new ConfigDescription("Minimum seconds between new spirit scouting messages (15-180).", new AcceptableValueRange<float>(15f, 180f)));
            boatMinFish = base.Config.Bind("Boat Scout", "MinimumFishAlert", 3, new ConfigDescription("Minimum fish required for a scouting announcement (1-10).", new AcceptableValueRange<int>(1, 10)));
            maxRows = base.Config.Bind("Display", "MaxFishRows", 8, new ConfigDescription("Maximum fish species shown (1-20).", new AcceptableValueRange<int>(1, 20)));
            scale = base.Config.Bind("Display", "UIScale", 1f, new ConfigDescription("HUD scale (0.6-2).", new AcceptableValueRange<float>(0.6f, 2f)));
            titleFont = base.Config.Bind("Display", "TitleFontSize", 22, new ConfigDescription("Title font size (12-40).", new AcceptableValueRange<int>(12, 40)));
            fishFont = base.Config.Bind("Display", "FishFontSize", 19, new ConfigDescription("Fish and bait font size (12-36).", new AcceptableValueRange<int>(12, 36)));
            // Has no range. For example, on a 1920-pixel-wide screen the default 1297 puts the
            // panel's left edge at 623 pixels.
            mapRightInset = base.Config.Bind("Display", "RightInsetPixels", 1297f, "Distance from right screen edge to left side of guide at scale 1; increase to move left.");
            topOffset = base.Config.Bind("Display", "TopOffsetPixels", 110f, "Legacy guide top position; overridden after dragging.");
            savedX = base.Config.Bind("Display", "SavedPositionX", -1f, "Absolute screen X after dragging (-1 uses legacy RightInsetPixels).");
            savedY = base.Config.Bind("Display", "SavedPositionY", -1f, "Absolute screen Y after dragging (-1 uses legacy TopOffsetPixels).");
            // The key toggles edit mode only while a rod is equipped or edit mode is already on,
            // as Update checks.
            editKey = base.Config.Bind("Display", "MoveGuideKey", new KeyboardShortcut(KeyCode.F8), "Press F8 with rod equipped to unlock the mouse and drag the guide; F8 saves and restores gameplay.");
            catchDuration = base.Config.Bind("Advice", "CatchMessageSeconds", 9f, new ConfigDescription("Catch message duration (1-30 seconds).", new AcceptableValueRange<float>(1f, 30f)));
            panelWidth = base.Config.Bind("Display", "AdviceWidthPixels", 560f, new ConfigDescription("Guide width (280-850 pixels).", new AcceptableValueRange<float>(280f, 850f)));
            darkBackdropEnabled = base.Config.Bind("Display", "DarkBackdropEnabled", true, "Draw a dark translucent panel behind the guide for readability against bright ocean and sky.");
            darkBackdropOpacity = base.Config.Bind("Display", "DarkBackdropOpacity", 0.82f, new ConfigDescription("Dark guide panel opacity (0.25-0.95).", new AcceptableValueRange<float>(0.25f, 0.95f)));
            adviceCycle = base.Config.Bind("Advice", "VariationSeconds", 35f, new ConfigDescription("Advice variation interval (8-180 seconds).", new AcceptableValueRange<float>(8f, 180f)));
            showUnknown = base.Config.Bind("Display", "ShowUnknownBait", true, "Show fish even when bait data cannot be resolved.");
            showSeaThreatWarnings = base.Config.Bind("Safety", "ShowSeaThreatWarnings", true, "Show a prominent warning for sea serpents and Bonemaw, plus compact cautions for selected predators from RtDOcean or SeaAnimals. Does not affect AI or damage.");
            enableSeaAnimals = base.Config.Bind("SeaAnimals", "EnableIntegration", true, "Show nearby SeaAnimals wildlife. Sharks, Humboldt Squid and Crocodile trigger cautions; Orca and Whale Shark remain peaceful sightings. SeaAnimals is optional.");
            audioEnabled = base.Config.Bind("Fishing Audio", "Enabled", true, "Enable fishing bite, hook, struggle and catch celebration audio cues.");
            audioDiagnostics = base.Config.Bind("Fishing Audio", "Diagnostics", true, "Log fishing audio hook events and ownership decisions to BepInEx log for troubleshooting.");
            biteVolume = base.Config.Bind("Fishing Audio", "BiteVolume", 0.42f, new ConfigDescription("Bite plink volume (0-1).", new AcceptableValueRange<float>(0f,1f)));
            splashVolume = base.Config.Bind("Fishing Audio", "SplashVolume", 0.35f, new ConfigDescription("Struggle splash volume (0-1).", new AcceptableValueRange<float>(0f,1f)));
            // Set before SetupFishingAudio, so the patched callbacks can reach this instance as
            // soon as the patches are live.
            audioInstance = this;
            // A failure during audio setup only logs a warning, so the plugin keeps loading; clips
            // or patches created before the failure are left in place.
            try { SetupFishingAudio(); }
            catch (Exception ex) { Logger.LogWarning("Fishing audio disabled: " + ex.Message); }
            // Matches the ocean plugin by GUID or by display name, case-insensitively, treating
            // null metadata as empty.
            rtDOceanLoaded = BepInEx.Bootstrap.Chainloader.PluginInfos.Values.Any(info =>
                (info.Metadata.GUID ?? "").Equals("soloredis.rtdocean", StringComparison.OrdinalIgnoreCase) ||
                (info.Metadata.Name ?? "").Equals("RtDOcean", StringComparison.OrdinalIgnoreCase));
            seaAnimalsLoaded = IsSeaAnimalsInstalled();
            Logger.LogInfo("My Fishing Guide 0.11.22 loaded. Fishing mode: " + (rtDOceanLoaded ? "RtDOcean + vanilla" : "vanilla") + (seaAnimalsLoaded && enableSeaAnimals.Value ? " + SeaAnimals wildlife" : "") + ".");
        }

        /// <summary>
        /// Builds four mono clips at 44.1 kHz from formulas, then patches the nibble RPC and the
        /// fish escape check so bites and struggles can trigger sounds.
        /// </summary>
        private void SetupFishingAudio()
        {
            // spatialBlend 0 makes the source 2D, so cues play at the same volume wherever the
            // camera is.
            audioOneShot = gameObject.AddComponent<AudioSource>();
            audioOneShot.playOnAwake = false; audioOneShot.spatialBlend = 0f;
            // Bite plink: a sine whose phase term sweeps its pitch down from 1450 as t grows,
            // multiplied by exp(-22t) so it dies away within the 0.28 s clip of 12348 samples.
            biteClip = MakeAudio("Guide bite plink", 0.28f, 44100, t => (float)(Math.Sin(2*Math.PI*(1450-780*t)*t) * Math.Exp(-22*t) * 0.65));
            // Hook set: an upward pitch sweep from 610 mixed with a little seeded noise, decaying
            // by exp(-15t) over 0.32 s.
            hookClip = MakeAudio("Guide hook set", 0.32f, 44100, t => (float)((Math.Sin(2*Math.PI*(610+900*t)*t)*0.38 + Noise(t,43)*0.11) * Math.Exp(-15*t)));
            // Struggle splash: mostly noise over a faint 1120 tone, decaying more slowly with
            // exp(-7t) across 0.52 s.
            splashClip = MakeAudio("Guide struggle splash", 0.52f, 44100, t => (float)((Math.Sin(2*Math.PI*1120*t)*0.20 + Noise(t,77)*0.60) * Math.Exp(-7*t)));
            // Rhythmic Viking fanfare for auto-catch: rapid horn arpeggio plus drums.
            catchClip = MakeAudio("Guide Viking catch fanfare", 1.55f, 44100, t => {
                // Three horn notes start at 0, 0.30 and 0.91 s. The start, freq and dur arrays are
                // read with the same index k, so they must stay the same length and order.
                double v=0; double[] start={0,0.30,0.91};
                double[] freq={196,246.94,293.66}; double[] dur={0.36,0.43,0.58};
                for(int k=0;k<start.Length;k++){ double lt=t-start[k]; if(lt>=0&&lt<dur[k]){
                    // Envelope is a linear rise over 0.045 s times a linear fall over the final
                    // 0.14 s. For example, note 0 at lt=0.0225 gives attack 0.5 and release 1, so
                    // env is 0.5.
                    double attack=Math.Min(1,lt/0.045), release=Math.Min(1,(dur[k]-lt)/0.14), env=attack*release;
                    // Four harmonics weighted 0.27, 0.14, 0.07 and 0.025 give a brassy tone; one
                    // note peaks at most at 0.505 before the envelope.
                    double p=2*Math.PI*freq[k]*lt; v+=env*(0.27*Math.Sin(p)+0.14*Math.Sin(2*p)+0.07*Math.Sin(3*p)+0.025*Math.Sin(4*p));
                }}
                // Two drum hits at 0.58 and 0.79 s, each lasting 0.24 s: a thump whose pitch falls
                // from 100, plus a short noise snap with its own seed per hit.
                double drums=0; double[] beat={0.58,0.79};
                for(int k=0;k<beat.Length;k++){ double lt=t-beat[k]; if(lt>=0&&lt<0.24){ double pitch=Math.Sin(2*Math.PI*(100-48*lt)*lt)*Math.Exp(-18*lt)*0.42; double snap=Noise((float)(t+k*0.37),137+k*13)*Math.Exp(-70*lt)*0.16; drums+=pitch+snap; }}
                // Limited to ±0.90 ahead of MakeAudio's own ±1 clamp, because horn notes and drums
                // that overlap can add past 1.
                return (float)Math.Max(-0.90, Math.Min(0.90, v+drums));
            });
            audioHarmony = new Harmony("jaybird.myfishingguide.audio");
            // Both types are resolved by simple name across the loaded assemblies; either may be
            // null, and then the matching patch is skipped with a warning.
            var floatType = AccessType("FishingFloat"); var fishType = AccessType("Fish");
            // Takes the first method named RPC_Nibble, whatever its parameters.
            var nibble = floatType?.GetMethods(Flags).FirstOrDefault(m => m.Name == "RPC_Nibble");
            var escaping = fishType?.GetMethod("IsEscaping", Flags, null, Type.EmptyTypes, null);
            // OnNibble is a prefix, so it runs before the RPC body. It returns void, so the
            // original still runs.
            if (nibble != null) { audioHarmony.Patch(nibble, prefix: new HarmonyMethod(typeof(Plugin).GetMethod(nameof(OnNibble), BindingFlags.NonPublic|BindingFlags.Static))); Logger.LogInfo("Fishing audio: patched " + nibble.DeclaringType.FullName + "." + nibble.Name); }
            else Logger.LogWarning("Fishing audio: RPC_Nibble not found; bite plink unavailable.");
            // OnEscaping is a postfix so it can read the original's bool result through __result.
            if (escaping != null) { audioHarmony.Patch(escaping, postfix: new HarmonyMethod(typeof(Plugin).GetMethod(nameof(OnEscaping), BindingFlags.NonPublic|BindingFlags.Static))); Logger.LogInfo("Fishing audio: patched " + escaping.DeclaringType.FullName + "." + escaping.Name); }
            else Logger.LogWarning("Fishing audio: Fish.IsEscaping not found; struggle cues unavailable.");
            Logger.LogInfo("Fishing audio: clips initialized (bite=" + (biteClip != null) + ", hook=" + (hookClip != null) + ", splash=" + (splashClip != null) + ").");
        }
        /// <summary>
        /// Seeded value noise: t is cut into 1/19000 s steps, a scaled sine of step plus seed is
        /// reduced to its fractional part in [0,1) and mapped to [-1,1). The same seed and t give
        /// the same value, so the clips come out identical on each launch.
        /// </summary>
        private static float Noise(float t, int seed){ double x=seed+Math.Floor(t*19000f); double n=Math.Sin(x*12.9898)*43758.5453; return (float)((n-Math.Floor(n))*2-1); }
        /// <summary>
        /// Samples wave at i/rate for each index below seconds*rate, clamps to ±1 and fills a
        /// non-streamed mono clip. SetData is found by reflection on its (float[], int) overload;
        /// if that is missing it throws, and Awake's catch turns that into a warning.
        /// </summary>
        private static AudioClip MakeAudio(string name, float seconds, int rate, Func<float,float> wave)
        {
            // The sample count truncates: 1.55 s at 44100 Hz gives 68355 samples.
            int total=(int)(seconds*rate); float[] samples=new float[total];
            for(int i=0;i<total;i++) samples[i]=Mathf.Clamp(wave((float)i/rate),-1f,1f);
            AudioClip clip=AudioClip.Create(name,total,1,rate,false);
            var m=typeof(AudioClip).GetMethod("SetData",new[]{typeof(float[]),typeof(int)});
            if(m==null) throw new MissingMethodException("AudioClip.SetData(float[], int) is unavailable.");
            m.Invoke(clip,new object[]{samples,0}); return clip;
        }
        /// <summary>
        /// Decides whether a bobber belongs to the local player, trying three clues in turn. Member
        /// returns on the first name that exists even when its value is null, so a present but
        /// empty float field on the player falls through to the owner check.
        /// </summary>
        private static bool LocalFloat(object fishingFloat)
        {
            if(fishingFloat == null) return false;
            var player = AccessType("Player")?.GetField("m_localPlayer", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(null);
            if(player == null) return false;
            // Direct reference from the local player is the safest ownership test.
            object direct = Member(player, "m_fishingFloat", "m_fishingBobber", "m_fishingFloatInstance");
            // When the player exposes a float reference, reference identity alone decides and no
            // other clue is consulted.
            if(direct != null) return direct == fishingFloat;
            object owner = Member(fishingFloat, "m_owner", "m_player", "m_ownerPlayer", "m_ownerCharacter");
            if(owner != null) return owner == player;
            object floatOwnerId = Member(fishingFloat, "m_ownerID", "m_ownerId");
            object playerId = Member(player, "m_playerID", "m_playerId");
            // The IDs come back boxed, so Equals compares their values, where == on object would
            // compare two box references.
            return floatOwnerId != null && playerId != null && floatOwnerId.Equals(playerId);
        }
        /// <summary>
        /// Harmony prefix for RPC_Nibble. __instance is the bobber getting the nibble, typed object
        /// because its type is known only at runtime; it reaches plugin state through
        /// audioInstance.
        /// </summary>
        private static void OnNibble(object __instance)
        {
            var p = audioInstance; if(p == null || !p.audioEnabled.Value) return;
            bool localFloat = LocalFloat(__instance);
            // The diagnostic also reports whether the local player currently exposes a float
            // reference, which helps when ownership checks fail.
            if(p.audioDiagnostics.Value) p.Logger.LogInfo("Fishing audio: RPC_Nibble invoked; local float=" + localFloat + "; player float=" + (Member(AccessType("Player")?.GetField("m_localPlayer", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(null), "m_fishingFloat", "m_fishingBobber", "m_fishingFloatInstance") != null) + ".");
            // Fallback when ownership cannot be proven: a bobber within FishingRodRangeMeters of
            // the player counts as local, e.g. one 18 m away is accepted and one 30 m away is
            // rejected.
            if(!localFloat)
            {
                var instanceComponent=__instance as Component;
                var playerComponent=AccessType("Player")?.GetField("m_localPlayer", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(null) as Component;
                localFloat=instanceComponent!=null && playerComponent!=null && Vector3.Distance(instanceComponent.transform.position, playerComponent.transform.position) < FishingRodRangeMeters;
                if(localFloat && p.audioDiagnostics.Value) p.Logger.LogInfo("Fishing audio: nearby bobber fallback accepted (ComfyFishing compatibility candidate).");
            }
            if(!localFloat) return;
            // Debounces bites: two nibble RPCs 0.4 s apart give one plink.
            if(Time.time - p.lastBiteAt < 0.65f) return;
            // Also read by DetectHookAndReel, which follows nearby floats more loosely for 12 s
            // after this.
            p.lastBiteAt=Time.time;
            if(p.audioOneShot!=null && p.biteClip!=null) p.audioOneShot.PlayOneShot(p.biteClip,p.biteVolume.Value);
        }
        /// <summary>
        /// Harmony postfix for Fish.IsEscaping. __instance is the fish and __result its answer;
        /// only a true result goes on to look for the bobber that holds this fish.
        /// </summary>
        private static void OnEscaping(object __instance, bool __result)
        {
            var p = audioInstance; if(p == null || !p.audioEnabled.Value || !__result) return;
            var floatType = AccessType("FishingFloat"); if(floatType == null) return;
            object activeFloats=null;
            // Takes the first static field on the float type that is enumerable and non-null, in
            // reflection order, and treats it as the list of floats to search.
            foreach(var field in floatType.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)) if(typeof(IEnumerable).IsAssignableFrom(field.FieldType)) { activeFloats=field.GetValue(null); if(activeFloats != null) break; }
            var floatCollection=activeFloats as IEnumerable;
            if(floatCollection == null) { if(p.audioDiagnostics.Value && !p.loggedMissingLocalFloat) { p.loggedMissingLocalFloat=true; p.Logger.LogWarning("Fishing audio: no static FishingFloat collection; using instance probe for hooked fish instead."); } return; }
            foreach(var item in floatCollection)
            {
                // Acts only when the float is local and its hooked-fish member is this very fish
                // object; the comparison is by reference.
                if(LocalFloat(item) && Member(item,"m_fish","m_hookedFish")==__instance)
                {
                    p.lastFightAt=Time.time;
                    // The splash plays on entering the fighting state and at most once per 0.8 s;
                    // later calls only refresh lastFightAt.
                    if(!p.fighting && Time.time-p.lastSplashAt>0.8f) { p.lastSplashAt=Time.time; if(p.audioOneShot!=null && p.splashClip!=null) p.audioOneShot.PlayOneShot(p.splashClip,p.splashVolume.Value); }
                    p.fighting=true; return;
                }
            }
        }
        /// <summary>
        /// Polling counterpart to OnEscaping, run at most every 0.75 s. It finds the scene's active
        /// FishingFloat objects, keeps local ones with a hooked fish, and calls that fish's
        /// IsEscaping through reflection.
        /// </summary>
        private void ProbeHookedFish()
        {
            if(!audioEnabled.Value || Time.time < nextAudioProbe) return;
            nextAudioProbe=Time.time + StruggleProbeInterval;
            try {
                var floatType=AccessType("FishingFloat"); if(floatType==null) return;
                // FindObjectsOfType walks the loaded scene, so its cost rises with the number of
                // objects; the 0.75 s throttle limits how often it runs.
                foreach(object fishingFloat in UnityEngine.Object.FindObjectsOfType(floatType))
                {
                    if(!LocalFloat(fishingFloat)) continue;
                    object fish=Member(fishingFloat,"m_fish","m_hookedFish"); if(fish==null) continue;
                    bool escaping=false;
                    var escapingMethod=fish.GetType().GetMethod("IsEscaping", Flags, null, Type.EmptyTypes, null);
                    // A null or non-bool return counts as not escaping.
                    if(escapingMethod!=null) { object value=escapingMethod.Invoke(fish,null); escaping=value is bool && (bool)value; }
                    if(escaping)
                    {
                        lastFightAt=Time.time;
                        if(!fighting && Time.time-lastSplashAt>0.8f) { lastSplashAt=Time.time; if(audioDiagnostics.Value) Logger.LogInfo("Fishing audio: local hooked fish struggling; splash and tension starting."); if(audioOneShot!=null && splashClip!=null) audioOneShot.PlayOneShot(splashClip,splashVolume.Value); }
                        // Stops at the first local fish found struggling.
                        fighting=true; break;
                    }
                }
            } catch(Exception ex) { if(audioDiagnostics.Value && Time.time-lastAudioErrorAt>15f){ lastAudioErrorAt=Time.time; Logger.LogWarning("Fishing audio probe: " + ex.Message); } }
        }

        /// <summary>
        /// Picks one bobber to follow and plays the hook cue when the fish on it changes.
        /// UpdateFishingAudio calls it every HookProbeInterval.
        /// </summary>
        private void DetectHookAndReel()
        {
            try {
                var player=AccessType("Player")?.GetField("m_localPlayer", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(null) as Component;
                var floatType=AccessType("FishingFloat");
                // Clearing trackedHookedFish here means the next hooked fish counts as new and
                // gets the cue.
                if(player==null || floatType==null) { trackedHookedFish=null; return; }
                object followedFloat=null; float nearest=float.MaxValue;
                // For 12 s after a local bite plink, any float within range is followed even when
                // ownership cannot be proven.
                bool recentLocalNibble=Time.time-lastBiteAt < 12f;
                foreach(object candidateObject in UnityEngine.Object.FindObjectsOfType(floatType))
                {
                    var candidate=candidateObject as Component; if(candidate==null) continue;
                    float distance=Vector3.Distance(player.transform.position, candidate.transform.position);
                    if(distance > FishingRodRangeMeters) continue;
                    // ComfyFishing 0.3.5 continues casting and manipulating multiple local floats.
                    // During this bounded post-bite window, follow the nearest in-range local float.
                    if(LocalFloat(candidateObject) || recentLocalNibble)
                    {
                        // The nearest qualifying float wins; with floats at 10 m and 20 m, the 10
                        // m one is followed.
                        if(distance < nearest) { followedFloat=candidateObject; nearest=distance; }
                    }
                }
                if(followedFloat==null) { trackedHookedFish=null; return; }
                object fish=Member(followedFloat,"m_fish","m_hookedFish");
                // The cue plays when the fish turns non-null or changes to another object, no more
                // than once per 0.7 s; losing the fish (null) plays nothing.
                if(fish!=null && fish!=trackedHookedFish && Time.time-lastHookAt>0.7f)
                {
                    lastHookAt=Time.time;
                    // The hook cue reuses biteVolume; there is no separate hook volume setting.
                    if(audioEnabled.Value && audioOneShot!=null && hookClip!=null) audioOneShot.PlayOneShot(hookClip,biteVolume.Value);
                    if(audioDiagnostics.Value) Logger.LogInfo("Fishing audio: hooked fish observed; hook confirmation played.");
                }
                // Stored even when null, so hooking any fish later, including the same one again,
                // plays the cue.
                trackedHookedFish=fish;
            } catch(Exception ex) { if(audioDiagnostics.Value && Time.time-lastAudioErrorAt>15f){ lastAudioErrorAt=Time.time; Logger.LogWarning("Fishing audio cast probe: " + ex.Message); } }
        }

        /// <summary>
        /// Per-frame audio entry point from Update. With audio off or no rod it clears the tracked
        /// fish and the fighting flag, so the next session starts from scratch.
        /// </summary>
        private void UpdateFishingAudio(bool hasRod)
        {
            if(audioEnabled == null || !audioEnabled.Value || !hasRod) { trackedHookedFish=null; fighting=false; return; }
            if(Time.time >= nextHookProbe)
            {
                nextHookProbe=Time.time + HookProbeInterval; DetectHookAndReel();
            }
            ProbeHookedFish();
            // fighting drops 0.35 s after the last struggle evidence from either OnEscaping or
            // ProbeHookedFish, which lets the next struggle play the splash again.
            if(Time.time - lastFightAt >= 0.35f) fighting=false;
        }

        /// <summary>
        /// Reflective getter that tries each name in order: a field of that name wins, else a
        /// property without index parameters. It returns as soon as one exists, even if its value
        /// is null. An exception for one name is swallowed and the next name is tried; a null
        /// object or no match gives null.
        /// </summary>
        private static object Member(object obj, params string[] names)
        {
            if (obj == null) return null;
            var t = obj.GetType();
            foreach (var n in names)
            {
                try {
                    var f = t.GetField(n, Flags);
                    if (f != null) return f.GetValue(obj);
                    var p = t.GetProperty(n, Flags);
                    if (p != null && p.GetIndexParameters().Length == 0) return p.GetValue(obj, null);
                } catch { }
            }
            return null;
        }
        /// <summary>
        /// Item display name: localized m_shared.m_name when present, else the name of a nested
        /// m_itemData, else the GameObject name without "(Clone)", e.g. "Perch(Clone)" gives
        /// "Perch".
        /// </summary>
        private static string ItemName(object item)
        {
            if (item == null) return null;
            string name = Member(Member(item, "m_shared"), "m_name") as string;
            if (!string.IsNullOrEmpty(name)) return Localize(name);
            var itemData = Member(item, "m_itemData");
            // The itemData != item guard stops endless recursion when an object's m_itemData
            // points back to itself.
            if (itemData != null && itemData != item) return ItemName(itemData);
            var component = item as Component;
            return component != null ? component.gameObject.name.Replace("(Clone)", "") : null;
        }
        /// <summary>
        /// Runs the text through the game's Localization instance (static property or field
        /// "instance") when it exists. If the type, instance or method is missing, or any step
        /// throws, the text comes back unchanged.
        /// </summary>
        private static string Localize(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            try {
                var type = AccessType("Localization");
                var instance = type.GetProperty("instance", BindingFlags.Static | BindingFlags.Public)?.GetValue(null, null)
                             ?? type.GetField("instance", BindingFlags.Static | BindingFlags.Public)?.GetValue(null);
                var method = type.GetMethod("Localize", new[] { typeof(string) });
                if (instance != null && method != null) return (string)method.Invoke(instance, new object[] { value });
            } catch { }
            return value;
        }
        /// <summary>
        /// Returns the first type with this full name found across the loaded assemblies, in
        /// AppDomain order; bare names find only types in the global namespace. Nothing is cached,
        /// so each call searches again.
        /// </summary>
        private static Type AccessType(string name)
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            { var t = a.GetType(name, false); if (t != null) return t; }
            return null;
        }
        /// <summary>
        /// True when the local player's right-hand item or current weapon looks like a fishing rod.
        /// playerPos is filled whenever the player exists, even when the result is false, and is
        /// zero otherwise.
        /// </summary>
        private static bool RodEquipped(out Vector3 playerPos)
        {
            playerPos = Vector3.zero;
            try
            {
                var playerType = AccessType("Player"); if (playerType == null) return false;
                object player = playerType.GetField("m_localPlayer", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(null);
                var playerComponent = player as Component; if (playerComponent == null) return false;
                playerPos = playerComponent.transform.position;
                // The right-hand item is checked first, then the current weapon; null items are
                // skipped and the first match returns.
                foreach (var request in new[] { "GetRightItem", "GetCurrentWeapon" })
                {
                    var method = playerType.GetMethod(request, Flags, null, Type.EmptyTypes, null);
                    var item = method?.Invoke(player, null); if (item == null) continue;
                    var name = ItemName(item) ?? "";
                    var drop = Member(Member(item, "m_dropPrefab"), "name") as string ?? "";
                    // Case-insensitive substring tests on the item's localized name or on its drop
                    // prefab's name.
                    if (name.IndexOf("fishing rod", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        drop.IndexOf("FishingRod", StringComparison.OrdinalIgnoreCase) >= 0)
                        return true;
                }
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Reads the baits a fish accepts by probing several possible field names. Returns the
        /// names as a comma-separated list, or "Unknown" when none resolve.
        /// </summary>
        private static string BaitFor(object fish)
        {
            foreach (var field in new[] { "m_baits", "m_bait", "m_baitItem", "m_requiredBait", "m_baitItems" })
            {
                // Fields are tried in order, and the first that yields at least one name decides;
                // e.g. if m_baits is an empty list, m_bait is tried next.
                var raw = Member(fish, field); if (raw == null) continue;
                var values = new List<string>();
                var it = raw as IEnumerable;
                // Strings are excluded from the enumerable path because a string enumerates as
                // characters.
                if (it != null && !(raw is string))
                    foreach (var b in it)
                    {
                        // A list element may wrap its bait in one of these members; if none exist,
                        // the element itself is named. Duplicate names are dropped, so two "Heavy
                        // Fishing Bait" entries give one.
                        string n = ItemName(Member(b, "m_bait", "m_item", "m_itemData", "m_baitItem") ?? b);
                        if (!string.IsNullOrWhiteSpace(n) && !values.Contains(n)) values.Add(n);
                    }
                else
                { string n = ItemName(raw); if (!string.IsNullOrWhiteSpace(n)) values.Add(n); }
                if (values.Count > 0) return string.Join(", ", values.ToArray());
            }
            // "Unknown" is a sentinel that Update, PrimaryTarget and AlternativeBaits compare
            // against as text.
            return "Unknown";
        }
        /// <summary>
        /// Decides whether an inventory item counts toward catch totals: a drop prefab carrying a
        /// Fish component, or an exact case-insensitive match against a list of fish names.
        /// </summary>
        private static bool IsCatchableFishItem(object item)
        {
            string name = ItemName(item) ?? "";
            // Baits are never counted as catches.
            if (name.IndexOf("bait", StringComparison.OrdinalIgnoreCase) >= 0) return false;
            var drop = Member(item, "m_dropPrefab") as GameObject;
            // Both the Fish type and the drop prefab must resolve; otherwise only the name list
            // below can accept the item.
            if (drop != null) { var fishType=AccessType("Fish"); if (fishType != null && drop.GetComponent(fishType) != null) return true; }
            // The compact vanilla-fish name list includes RTD Pufferfish/Giant Herring without exposing drop prefabs.
            foreach (var known in new[] { "Perch", "Pike", "Tuna", "Coral Cod", "Pufferfish", "Anglerfish", "Giant Herring", "Trollfish", "Grouper", "Magmafish", "Northern Salmon", "Tetra", "Misty Fish", "Mistyfish" })
                if (string.Equals(name, known, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }
        /// <summary>
        /// Sums catchable fish stacks per name, compares them with the last snapshot and celebrates
        /// the first name whose total grew. Update calls it only on scan ticks with the rod
        /// equipped, so a catch is noticed up to one refresh interval late.
        /// </summary>
        private void CheckNewCatches()
        {
            try
            {
                var playerType = AccessType("Player");
                object player = playerType?.GetField("m_localPlayer", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(null);
                object inventoryObject = playerType?.GetMethod("GetInventory", Flags, null, Type.EmptyTypes, null)?.Invoke(player, null);
                var items = Member(inventoryObject, "m_inventory") as IEnumerable;
                // If the inventory cannot be read, the baseline is dropped, so the next good read
                // only records totals.
                if (items == null) { catchBaselineReady = false; return; }
                var counts = new Dictionary<string, int>();
                foreach (var item in items)
                {
                    if (!IsCatchableFishItem(item)) continue;
                    string name = ItemName(item); if (string.IsNullOrEmpty(name)) continue;
                    // A missing or non-int m_stack counts as one item.
                    object stackResult = Member(item, "m_stack"); int stack = stackResult is int ? (int)stackResult : 1;
                    // Stacks of one fish are added up, e.g. stacks of 20 and 3 Perch give 23.
                    counts[name] = (counts.ContainsKey(name) ? counts[name] : 0) + stack;
                }
                if (catchBaselineReady)
                {
                    foreach (var current in counts)
                    {
                        int previous; lastFishCounts.TryGetValue(current.Key, out previous);
                        // Only a rise counts; eating or dropping fish lowers totals silently. A
                        // name absent before counts from 0, so a first Pike gives 1 > 0 and
                        // triggers the celebration.
                        if (current.Value > previous)
                        {
                            catchText = CatchSayings[catchSayingsIndex % CatchSayings.Length];
                            catchSayingsIndex++;
                            // Every celebration lasts CatchMessageSeconds (1-30 s).
                            catchTextUntil = Time.time + Mathf.Clamp(catchDuration.Value, 1f, 30f);
                            Logger.LogInfo("Fish added to inventory: " + current.Key + "; showing catch advice.");
                            if(audioEnabled.Value && audioOneShot!=null && catchClip!=null) {
                                audioOneShot.PlayOneShot(catchClip,0.70f);
                                if(audioDiagnostics.Value) Logger.LogInfo("Fishing audio: inventory fish Viking horn-and-drum fanfare played (auto-catch compatible).");
                            }
                            // One celebration per check, even when several species rose in the
                            // same interval.
                            break;
                        }
                    }
                }
                // The snapshot is replaced after comparing, so each rise is celebrated once.
                lastFishCounts.Clear();
                foreach (var pair in counts) lastFishCounts[pair.Key] = pair.Value;
                catchBaselineReady = true;
            }
            catch (Exception ex) { Logger.LogDebug("Catch inventory check: " + ex.Message); }
        }
        /// <summary>
        /// LateUpdate runs after all Update calls in a frame, so in edit mode it reapplies an
        /// unlocked, visible cursor after anything changed it earlier in that frame.
        /// </summary>
        void LateUpdate()
        {
            if (editMode) { Cursor.lockState = CursorLockMode.None; Cursor.visible = true; }
        }
        /// <summary>
        /// Removes this plugin's audio patches, releases the static handle only if it still points
        /// here, and destroys the runtime-created clips.
        /// </summary>
        void OnDestroy()
        {
            if(audioHarmony != null) audioHarmony.UnpatchSelf();
            if(audioInstance==this) audioInstance=null;
            // Clips made with AudioClip.Create belong to no scene object, so they are destroyed
            // here explicitly.
            if(biteClip != null) Destroy(biteClip); if(splashClip != null) Destroy(splashClip); if(hookClip != null) Destroy(hookClip); if(catchClip != null) Destroy(catchClip);
        }
        /// <summary>
        /// Leaving edit mode on disable puts the cursor back and saves the position.
        /// </summary>
        void OnDisable()
        {
            if (editMode) EndEditMode();
        }
        /// <summary>
        /// Leaves edit mode and saves config. A second call only resets the flags and saves again;
        /// the cursor is restored once, because guideOwnsCursor is cleared here.
        /// </summary>
        private void EndEditMode()
        {
            editMode = false;
            dragging = false;
            if (guideOwnsCursor)
            {
                Cursor.lockState = oldCursorLock;
                Cursor.visible = oldCursorVisible;
                guideOwnsCursor = false;
            }
            // Persists savedX and savedY, which dragging updates.
            base.Config.Save();
        }

        /// <summary>
        /// Shared record for fish rows, wildlife rows and threat entries: bait and icon are set
        /// only for fish, direction only in boat mode, and count stays 0 in seaAnimalsThreats.
        /// </summary>
        class Entry { public string name, bait; public float distance; public Sprite icon; public int count; public string direction; }
        /// <summary>
        /// Height of the panel as last drawn. The backdrop is painted before rows are measured, so
        /// it uses this value and a height change shows one frame later.
        /// </summary>
        private float lastGuidePanelHeight = 300f;

        private static Color BaitColor(string bait)
        {
            string b = (bait ?? "").ToLowerInvariant();
            if (b.Contains("heavy")) return new Color(0.36f, 0.73f, 1.00f);
            if (b.Contains("misty")) return new Color(0.79f, 0.62f, 1.00f);
            if (b.Contains("hot")) return new Color(1.00f, 0.53f, 0.27f);
            if (b.Contains("frost") || b.Contains("cold")) return new Color(0.55f, 0.94f, 1.00f);
            if (b.Contains("sticky") || b.Contains("stingy")) return new Color(1.00f, 0.76f, 0.35f);
            if (b.Contains("moss") || b.Contains("bait")) return new Color(0.64f, 0.85f, 0.48f);
            return new Color(0.87f, 0.81f, 0.66f);
        }

        private Sprite FindBaitIcon(string bait)
        {
            if (bait == lastIconBait) return cachedBaitIcon;
            lastIconBait = bait; cachedBaitIcon = null;
            if (string.IsNullOrWhiteSpace(bait)) return null;
            try
            {
                var dbType = AccessType("ObjectDB");
                var instance = dbType?.GetField("instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(null);
                var items = Member(instance, "m_items") as IEnumerable; if (items == null) return null;
                foreach (var raw in items)
                {
                    var obj = raw as GameObject; if (obj != null)
                    {
                        var dropType = AccessType("ItemDrop");
                        if (dropType == null) break;
                        var drop = obj.GetComponent(dropType); if (drop == null) continue;
                        var itemData = Member(drop, "m_itemData");
                        if (!string.Equals(ItemName(itemData), bait, StringComparison.OrdinalIgnoreCase)) continue;
                        var icons = Member(Member(itemData, "m_shared"), "m_icons") as Sprite[];
                        if (icons == null || icons.Length == 0) break;
                        cachedBaitIcon = icons[0]; break;
                    }
                }
            }
            catch { }
            return cachedBaitIcon;
        }

        /// <summary>
        /// Finds a sprite for a fish: first from an ItemDrop on the fish object itself, then by
        /// scanning ObjectDB items for a matching localized name or prefab name. Returns null on
        /// any failure.
        /// </summary>
        private Sprite FindFishIcon(Component fish, string fishName)
        {
            try
            {
                var dropType = AccessType("ItemDrop");
                if (dropType != null)
                {
                    var direct = fish.GetComponent(dropType);
                    var icon = IconFromItemDrop(direct); if (icon != null) return icon;
                }
                var dbType = AccessType("ObjectDB");
                var instance = dbType?.GetField("instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(null);
                var items = Member(instance, "m_items") as IEnumerable; if (items == null || dropType == null) return null;
                // The scene object's name without "(Clone)", compared with ObjectDB prefab names.
                string prefab = fish.gameObject.name.Replace("(Clone)", "").Trim();
                foreach (var raw in items)
                {
                    var obj = raw as GameObject; if (obj == null) continue;
                    var drop = obj.GetComponent(dropType); if (drop == null) continue;
                    var item = Member(drop, "m_itemData"); string name = ItemName(item);
                    // An item qualifies when either its localized name matches the fish name or
                    // its prefab name matches, both case-insensitively.
                    if (!string.Equals(name, fishName, StringComparison.OrdinalIgnoreCase) && !string.Equals(obj.name, prefab, StringComparison.OrdinalIgnoreCase)) continue;
                    var icon = IconFromItemDrop(drop); if (icon != null) return icon;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// First icon of the drop's item data, or null when the chain is missing or the array is
        /// empty.
        /// </summary>
        private static Sprite IconFromItemDrop(object drop)
        {
            var icons = Member(Member(Member(drop, "m_itemData"), "m_shared"), "m_icons") as Sprite[];
            if (icons == null || icons.Length == 0) return null;
            return icons[0];
        }

        /// <summary>
        /// Draws just the sprite's region of its texture by turning textureRect into normalized
        /// UVs; e.g. rect (64,0,64,64) on a 256x256 texture gives UV (0.25,0,0.25,0.25).
        /// </summary>
        private static void DrawSprite(Rect bounds, Sprite sprite)
        {
            if (sprite == null || sprite.texture == null) return;
            var r = sprite.textureRect;
            var uv = new Rect(r.x / sprite.texture.width, r.y / sprite.texture.height, r.width / sprite.texture.width, r.height / sprite.texture.height);
            GUI.DrawTextureWithTexCoords(bounds, sprite.texture, uv);
        }

        /// <summary>
        /// Finds the ship under the local player: first from ship-returning methods, then from ship
        /// fields, then by walking up the player's transform parents to a Ship component. Null when
        /// none is found or a step throws.
        /// </summary>
        private static Transform GetPlayerShip()
        {
            try
            {
                var playerType = AccessType("Player"); if (playerType == null) return null;
                object player = playerType.GetField("m_localPlayer", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(null);
                var playerComponent = player as Component; if (playerComponent == null) return null;
                foreach (var request in new[] { "GetStandingOnShip", "GetControlledShip" })
                {
                    object result = playerType.GetMethod(request, Flags, null, Type.EmptyTypes, null)?.Invoke(player, null);
                    var component = result as Component; if (component != null) return component.transform;
                    var obj = result as GameObject; if (obj != null) return obj.transform;
                }
                var direct = Member(player, "m_standingOnShip", "m_ship") as Component;
                if (direct != null) return direct.transform;
                var shipType = AccessType("Ship");
                if (shipType != null)
                {
                    // Walks up from the player's own transform and returns the first ancestor with
                    // a Ship component, which covers players parented to a deck.
                    for (Transform t = playerComponent.transform; t != null; t = t.parent)
                    {
                        var s = t.GetComponent(shipType);
                        if (s != null) return s.transform;
                    }
                }
            }
            catch { }
            return null;
        }
        /// <summary>
        /// True when any player in s_players, not just the local one, controls this ship or holds a
        /// ship controller belonging to it.
        /// </summary>
        private static bool HelmOccupied(Transform ship)
        {
            if (ship == null) return false;
            try
            {
                var playerType = AccessType("Player"); if (playerType == null) return false;
                var players = playerType.GetField("s_players", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(null) as IEnumerable;
                if (players == null) return false;
                foreach (object player in players)
                {
                    if (player == null) continue;
                    object attached = playerType.GetMethod("GetControlledShip", Flags, null, Type.EmptyTypes, null)?.Invoke(player, null);
                    if (SameShip(attached, ship)) return true;
                    object controller = playerType.GetMethod("GetDoodadController", Flags, null, Type.EmptyTypes, null)?.Invoke(player, null);
                    var component = controller as Component;
                    // The controller is recognized by a case-insensitive type-name substring
                    // "ShipControll", then matched to its parent Ship.
                    if (component != null && component.GetType().Name.IndexOf("ShipControll", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        var shipType = AccessType("Ship");
                        if (shipType != null && SameShip(component.GetComponentInParent(shipType), ship)) return true;
                    }
                }
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Treats a GameObject or Component as the same ship when its transform is the ship or any
        /// child of it.
        /// </summary>
        private static bool SameShip(object candidate, Transform ship)
        {
            var obj=candidate as GameObject; if(obj!=null) return obj.transform==ship || obj.transform.IsChildOf(ship);
            var comp=candidate as Component; return comp!=null && (comp.transform==ship || comp.transform.IsChildOf(ship));
        }
        /// <summary>
        /// Names the side of the ship a fish is on, from the angle between the ship's flattened
        /// forward and right vectors and the flattened direction to the fish.
        /// </summary>
        private static string BoatBearing(Transform ship, Vector3 fishPosition)
        {
            if (ship == null) return "nearby";
            Vector3 to = fishPosition - ship.position; to.y = 0;
            // Within 1 m horizontally (squared length under 1) the fish is "alongside", which also
            // avoids normalizing a near-zero vector.
            if (to.sqrMagnitude < 1f) return "alongside";
            Vector3 forward = ship.forward; forward.y=0;
            Vector3 right = ship.right; right.y=0;
            float forwardDot = Vector3.Dot(forward.normalized, to.normalized);
            float sideDot = Vector3.Dot(right.normalized, to.normalized);
            // 0.7 is about cos 45.6°, so ahead and astern each cover roughly a 91° cone; the rest
            // is split by the sign of the right-vector dot. A fish 10 m straight to the right
            // gives forwardDot 0 and sideDot 1, which is starboard.
            if (forwardDot > 0.7f) return "ahead";
            if (forwardDot < -0.7f) return "astern";
            return sideDot > 0f ? "starboard" : "port";
        }
        /// <summary>
        /// Builds the boat-mode line: a quiet message below the minimum count, else a new
        /// announcement of the nearest fish or creature once the key changes and the cooldown has
        /// passed.
        /// </summary>
        private void UpdateScoutMessage()
        {
            // The total counts fish plus both wildlife lists, so wildlife alone can reach the
            // minimum.
            int total = nearby.Sum(f=>f.count)+wildlife.Sum(f=>f.count)+seaAnimalsWildlife.Sum(f=>f.count); int minimum = Mathf.Clamp(boatMinFish.Value,1,10);
            if (total < minimum) { scoutMessage="The waters are quiet, Viking. I'll keep watch for fish and wildlife."; lastScoutKey=null; return; }
            var best = nearby.Concat(wildlife).Concat(seaAnimalsWildlife).OrderBy(f=>f.distance).FirstOrDefault(); if (best == null) return;
            string direction = best.direction ?? "nearby";
            // Integer division groups totals by 3: 6, 7 and 8 share bucket 2 while 9 moves to 3,
            // so small count swings do not re-announce.
            string key = best.name + ":" + direction + ":" + (total / 3);
            // A new announcement needs a changed key and an elapsed cooldown; otherwise the
            // previous message stays.
            if (key != lastScoutKey && Time.time - lastScoutAnnouncement >= Mathf.Clamp(boatAlertCooldown.Value,15f,180f))
            {
                // Wildlife gets a helmsman warning; fish get a rod-range note when within
                // FishingRodRangeMeters, else a steering hint.
                scoutMessage = "By Odin! " + best.name + " " + direction + ", " + best.distance.ToString("0") + (wildlife.Contains(best) || seaAnimalsWildlife.Contains(best) ? " m away. Tell the helmsman: wildlife ahead!" : (" m away" + (best.distance<=FishingRodRangeMeters ? " - Within Fishing Rod Range!" : ". Tell the helmsman to steer toward the fish!")));
                lastScoutKey = key; lastScoutAnnouncement = Time.time;
            }
            if (string.IsNullOrEmpty(scoutMessage)) scoutMessage = "Keep your eyes on the waves, Viking. The spirit watches for fish.";
        }
        /// <summary>
        /// Per frame: audio, edit-mode toggling, ship and boat-mode detection, then a throttled
        /// scan that rebuilds the lists OnGUI draws.
        /// </summary>
        void Update()
        {
            Vector3 playerPos; bool rod = RodEquipped(out playerPos);
            UpdateFishingAudio(rod);
            // IsDown is true only on the frame the key goes down, so each press flips edit mode
            // once.
            if (editKey.Value.IsDown() && (rod || editMode))
            {
                if (editMode)
                {
                    EndEditMode();
                }
                else
                {
                    // Cursor state is saved before being overridden, so EndEditMode can restore
                    // it.
                    oldCursorVisible = Cursor.visible;
                    oldCursorLock = Cursor.lockState;
                    guideOwnsCursor = true;
                    editMode = true; dragging = false;
                    Cursor.lockState = CursorLockMode.None; Cursor.visible = true;
                }
            }
            // Unequipping the rod ends edit mode even without the key.
            if (!rod && editMode) EndEditMode();
            // Re-arms the catch baseline on the equip frame, so fish gained while the rod was away
            // are not celebrated.
            if (rod && !rodPreviouslyEquipped) catchBaselineReady = false;
            rodPreviouslyEquipped = rod;
            var ship = GetPlayerShip();
            aboardShipForWarnings = ship != null;
            // Boat mode needs a rod, a ship under the player and someone at that ship's helm.
            bool activeBoatMode = rod && ship != null && HelmOccupied(ship);
            // A mode switch forces an immediate rescan, so the lists use the new radius right
            // away.
            if (boatMode != activeBoatMode) nextScan = 0;
            boatMode = activeBoatMode; boatTransform = ship;
            // Throttle: everything below runs once per refresh interval.
            if (Time.time < nextScan) return;
            // E.g. with RefreshSeconds 3 the shore scan repeats every 3 s; boat mode uses the
            // separate 1-15 s setting.
            nextScan = Time.time + (boatMode ? Mathf.Clamp(boatRefresh.Value, 1f, 15f) : Mathf.Clamp(refresh.Value, 1f, 10f));
            // Results are cleared before scanning, so creatures that left range disappear at the
            // next tick.
            nearby.Clear(); wildlife.Clear(); seaAnimalsWildlife.Clear(); seaAnimalsThreats.Clear(); serpentNearby = false; bonemawNearby = false; selectedBait = null;
            Vector3 pos = playerPos;
            // Without a rod, only threat and wildlife scans run, and only while aboard with
            // warnings on and a known player position; otherwise the lists stay empty.
            if (!rod)
            {
                // Non-fishing safety monitor: no guide clutter, but danger remains visible while aboard or driving.
                if (aboardShipForWarnings && showSeaThreatWarnings.Value && TryLocalPlayerPosition(out pos))
                {
                    ScanSerpentThreats(pos);
                    // Re-checked here by GUID alone, so a plugin registered after Awake is still
                    // picked up.
                    if (!rtDOceanLoaded) rtDOceanLoaded = BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey("soloredis.rtdocean");
                    if (rtDOceanLoaded) ScanRtDWildlife(pos);
                    if (enableSeaAnimals.Value) { if (!seaAnimalsLoaded) seaAnimalsLoaded=IsSeaAnimalsInstalled(); if (seaAnimalsLoaded) ScanSeaAnimalsWildlife(pos); }
                }
                return;
            }
            // Catches are checked before the scans, on the same throttle.
            CheckNewCatches();
            currentBiome = ReadBiome(); selectedBait = ReadSelectedBait(); ScanSerpentThreats(pos);
            if (!rtDOceanLoaded) rtDOceanLoaded = BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey("soloredis.rtdocean");
            if (rtDOceanLoaded) ScanRtDWildlife(pos);
            if (enableSeaAnimals.Value) { if (!seaAnimalsLoaded) seaAnimalsLoaded=IsSeaAnimalsInstalled(); if (seaAnimalsLoaded) ScanSeaAnimalsWildlife(pos); }
            if (fishType == null) fishType = AccessType("Fish");
            // Without the Fish type, boat mode still builds its scout message from the wildlife
            // lists.
            if (fishType == null) { if(!warned){ Logger.LogWarning("Fish class not found; vanilla fish scan unavailable."); warned=true; } if(boatMode) UpdateScoutMessage(); return; }
            try
            {
                foreach (var o in UnityEngine.Object.FindObjectsOfType(fishType))
                {
                    var c = o as Component;
                    if (c == null || !c.gameObject.activeInHierarchy) continue;
                    // Distance is horizontal only, so a fish 20 m away across the surface and 15 m
                    // deep counts as 20 m.
                    Vector3 dv = c.transform.position - pos; float d = new Vector2(dv.x, dv.z).magnitude;
                    if (d > (boatMode ? Mathf.Clamp(boatRange.Value, 50f, 300f) : FishingRodRangeMeters)) continue;
                    string name = Localize(Member(o, "m_name") as string); if (string.IsNullOrWhiteSpace(name)) name = c.gameObject.name.Replace("(Clone)", "");
                    string bait = BaitFor(o);
                    // Fish with unresolved bait are dropped when ShowUnknownBait is off.
                    if (bait == "Unknown" && !showUnknown.Value) continue;
                    Entry duplicate = nearby.FirstOrDefault(f => string.Equals(f.name, name, StringComparison.OrdinalIgnoreCase));
                    // Same-named fish merge into one row: count goes up, the nearest instance
                    // supplies distance, icon and bearing, and a real bait replaces "Unknown".
                    if (duplicate != null) { duplicate.count++; if (d < duplicate.distance) { duplicate.distance = d; duplicate.icon=FindFishIcon(c,name); duplicate.direction = boatMode ? BoatBearing(boatTransform, c.transform.position) : null; } if (duplicate.bait == "Unknown" && bait != "Unknown") duplicate.bait = bait; continue; }
                    nearby.Add(new Entry { name = name, bait = bait, distance = d, icon=FindFishIcon(c,name), count = 1, direction = boatMode ? BoatBearing(boatTransform, c.transform.position) : null });
                }
                // Ascending distance; OnGUI shows the first MaxFishRows entries.
                nearby.Sort((a,b)=>a.distance.CompareTo(b.distance));
                if (boatMode) UpdateScoutMessage();
            }
            catch (Exception e) { Logger.LogWarning("Fish scan failed: " + e.Message); }
        }
        /// <summary>
        /// True when the named UI class has a static instance and either its IsVisible returns true
        /// or its root object is active. False when anything is missing or throws.
        /// </summary>
        private static bool IsWindowOpen(string className)
        {
            try
            {
                var type = AccessType(className); if (type == null) return false;
                object instance = type.GetField("instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(null)
                               ?? type.GetField("m_instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(null);
                if (instance == null) return false;
                var method = type.GetMethod("IsVisible", Flags, null, Type.EmptyTypes, null);
                // IsVisible is used only when it returns bool; otherwise the active state of a
                // root member decides.
                if (method != null && method.ReturnType == typeof(bool)) return (bool)method.Invoke(instance, null);
                object root = Member(instance, "m_root", "m_panel", "m_inventoryRoot");
                var go = root as GameObject; if (go != null) return go.activeInHierarchy;
                var comp = root as Component; if (comp != null) return comp.gameObject.activeInHierarchy;
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Text of the player's current biome from GetCurrentBiome, or "Unknown" when the player or
        /// method is missing or the call throws.
        /// </summary>
        private static string ReadBiome()
        {
            try
            {
                var playerType=AccessType("Player"); object player=playerType?.GetField("m_localPlayer",BindingFlags.Static|BindingFlags.Public|BindingFlags.NonPublic)?.GetValue(null);
                var method=playerType?.GetMethod("GetCurrentBiome",Flags,null,Type.EmptyTypes,null); object b=method?.Invoke(player,null);
                if(b!=null) return b.ToString();
            }
            catch { }
            return "Unknown";
        }
        /// <summary>
        /// Fills pos with the local player's position and returns true when the player component
        /// exists; otherwise pos is zero and false is returned.
        /// </summary>
        private static bool TryLocalPlayerPosition(out Vector3 pos)
        {
            pos = Vector3.zero;
            try { var player=AccessType("Player")?.GetField("m_localPlayer",BindingFlags.Static|BindingFlags.Public|BindingFlags.NonPublic)?.GetValue(null) as Component; if(player!=null){ pos=player.transform.position; return true; } }
            catch { }
            return false;
        }

        /// <summary>
        /// Puts a space between a lowercase letter and the capital after it, e.g. "HammerheadShark"
        /// gives "Hammerhead Shark"; runs of capitals stay together, since the pattern needs a
        /// lowercase letter first.
        /// </summary>
        private static string DisplayCreatureName(string key)
        {
            return Regex.Replace(key, "([a-z])([A-Z])", "$1 $2");
        }

        /// <summary>
        /// Adds creatures from the ocean plugin, recognized by the _RtD prefab suffix, to wildlife,
        /// grouped by display name with counts and the nearest distance.
        /// </summary>
        private void ScanRtDWildlife(Vector3 pos)
        {
            Type characterType = AccessType("Character"); if(characterType == null) return;
            // Uses the wide boat radius whenever the player is aboard, even without a helmsman; on
            // shore it uses rod range.
            float range = boatMode || aboardShipForWarnings ? Mathf.Clamp(boatRange.Value,50f,300f) : FishingRodRangeMeters;
            try {
                foreach (var o in UnityEngine.Object.FindObjectsOfType(characterType)) {
                    var c = o as Component; if (c == null || !c.gameObject.activeInHierarchy) continue;
                    string prefab = c.gameObject.name.Replace("(Clone)", "").Trim();
                    if (!prefab.EndsWith("_RtD", StringComparison.OrdinalIgnoreCase)) continue;
                    // Drops the 4 characters of "_RtD".
                    string creature = prefab.Substring(0, prefab.Length - 4);
                    // RtD_SpawnSystem has two naming families: Animal_Manta and reptile/monster
                    // prefabs such as Shark_RtD or Reptile_RtD. Normalize Animal_ families and
                    // keep the RtD suffix check to avoid matching unrelated same-named assets.
                    if (creature.StartsWith("Animal_", StringComparison.OrdinalIgnoreCase)) creature = creature.Substring(7);
                    if (!RtDWildlife.Contains(creature)) continue;
                    Vector3 dv = c.transform.position - pos; float d = new Vector2(dv.x,dv.z).magnitude;
                    if (d > range) continue;
                    string name = DisplayCreatureName(creature);
                    Entry wildlifeEntry = wildlife.FirstOrDefault(w => string.Equals(w.name, name, StringComparison.OrdinalIgnoreCase));
                    // Grouped by display name, case-insensitively; the nearest instance supplies
                    // distance and bearing.
                    if (wildlifeEntry == null) wildlife.Add(new Entry { name = name, count = 1, distance = d, direction = boatMode ? BoatBearing(boatTransform, c.transform.position) : null });
                    else { wildlifeEntry.count++; if (d < wildlifeEntry.distance) { wildlifeEntry.distance=d; wildlifeEntry.direction=boatMode ? BoatBearing(boatTransform, c.transform.position):null; } }
                }
                wildlife.Sort((a,b)=>a.distance.CompareTo(b.distance));
            } catch (Exception e) { Logger.LogWarning("RtDOcean wildlife scan failed: " + e.Message); }
        }
        /// <summary>
        /// True when a loaded plugin's name, with spaces removed, equals "SeaAnimals", or its GUID,
        /// with underscores and hyphens removed, contains "seaanimals"; e.g. a GUID like
        /// "author.Sea-Animals" matches.
        /// </summary>
        private static bool IsSeaAnimalsInstalled()
        {
            return BepInEx.Bootstrap.Chainloader.PluginInfos.Values.Any(info =>
                (info.Metadata.Name ?? "").Replace(" ", "").Equals("SeaAnimals", StringComparison.OrdinalIgnoreCase) ||
                (info.Metadata.GUID ?? "").Replace("_", "").Replace("-", "").IndexOf("seaanimals", StringComparison.OrdinalIgnoreCase) >= 0);
        }
        /// <summary>
        /// Calls the character's IsTamed through reflection; false when the method is missing, is
        /// not bool, or throws.
        /// </summary>
        private static bool IsTamedCharacter(Component c)
        {
            try { var t=c.GetType(); var m=t.GetMethod("IsTamed", Flags, null, Type.EmptyTypes, null); if(m!=null && m.ReturnType==typeof(bool)) return (bool)m.Invoke(c,null); }
            catch { }
            return false;
        }
        /// <summary>
        /// Adds SeaAnimals creatures found in the prefab table to seaAnimalsWildlife, grouped by
        /// name, and logs each untamed predator separately in seaAnimalsThreats.
        /// </summary>
        private void ScanSeaAnimalsWildlife(Vector3 pos)
        {
            Type characterType = AccessType("Character"); if(characterType == null) return;
            float range = boatMode || aboardShipForWarnings ? Mathf.Clamp(boatRange.Value,50f,300f) : FishingRodRangeMeters;
            try {
                foreach (var o in UnityEngine.Object.FindObjectsOfType(characterType)) {
                    var c = o as Component; if (c == null || !c.gameObject.activeInHierarchy) continue;
                    string prefab = c.gameObject.name.Replace("(Clone)", "").Trim();
                    string name; if (!SeaAnimalsPrefabs.TryGetValue(prefab, out name)) continue;
                    Vector3 dv=c.transform.position-pos; float d=new Vector2(dv.x,dv.z).magnitude; if(d>range) continue;
                    // Tamed encounters remain peaceful sightings and do not become boat-safety warnings.
                    if (SeaAnimalsBoatThreatPrefabs.Contains(prefab) && !IsTamedCharacter(c)) seaAnimalsThreats.Add(new Entry { name=name, distance=d, direction=boatMode?BoatBearing(boatTransform,c.transform.position):null });
                    Entry entry=seaAnimalsWildlife.FirstOrDefault(w=>string.Equals(w.name,name,StringComparison.OrdinalIgnoreCase));
                    if(entry==null) seaAnimalsWildlife.Add(new Entry{name=name,count=1,distance=d,direction=boatMode?BoatBearing(boatTransform,c.transform.position):null});
                    else { entry.count++; if(d<entry.distance){entry.distance=d;entry.direction=boatMode?BoatBearing(boatTransform,c.transform.position):null;} }
                }
                seaAnimalsWildlife.Sort((a,b)=>a.distance.CompareTo(b.distance));
            } catch (Exception e) { Logger.LogWarning("SeaAnimals wildlife scan failed: " + e.Message); }
        }

        /// <summary>
        /// Sets the serpent and bonemaw flags for matching characters within a fixed 110 m
        /// horizontal radius, independent of boatRange. Bonemaw needs both substrings in the name;
        /// the vanilla serpent needs the exact name. Exceptions are ignored, leaving the flags as
        /// far as they were set.
        /// </summary>
        private void ScanSerpentThreats(Vector3 pos)
        {
            Type characterType = AccessType("Character"); if (characterType == null) return;
            try { foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(characterType)) {
                Component c=o as Component; if(c==null||!c.gameObject.activeInHierarchy)continue; string n=c.gameObject.name.Replace("(Clone)","").Trim();
                bool bonemaw = n.IndexOf("bonemaw",StringComparison.OrdinalIgnoreCase)>=0 && n.IndexOf("serpent",StringComparison.OrdinalIgnoreCase)>=0;
                bool vanilla = string.Equals(n,"Serpent",StringComparison.OrdinalIgnoreCase);
                if(!bonemaw && !vanilla)continue; Vector3 dv=c.transform.position-pos; if(new Vector2(dv.x,dv.z).magnitude>110f)continue;
                // Stops once both flags are set, since further matches could change nothing.
                if(bonemaw)bonemawNearby=true; else serpentNearby=true; if(serpentNearby&&bonemawNearby)break; }}
            catch {}
        }

        /// <summary>
        /// Returns the name of the bait in use: first from any GetAmmoItem overload, then from an
        /// equipped inventory item, in both cases only when the name contains "bait". Null when
        /// nothing qualifies.
        /// </summary>
        private static string ReadSelectedBait()
        {
            try
            {
                var playerType = AccessType("Player");
                object player = playerType?.GetField("m_localPlayer", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(null);
                if (player == null) return null;
                object rod = playerType.GetMethod("GetRightItem", Flags, null, Type.EmptyTypes, null)?.Invoke(player, null);
                // Each GetAmmoItem overload is tried: parameterless ones directly, one-parameter
                // ones only when the rod fits the parameter type; others give null. Exceptions per
                // overload are swallowed.
                foreach (var method in playerType.GetMethods(Flags))
                {
                    if (method.Name != "GetAmmoItem") continue;
                    var parameters = method.GetParameters();
                    try {
                        object item = parameters.Length == 0 ? method.Invoke(player, null)
                                     : parameters.Length == 1 && rod != null && parameters[0].ParameterType.IsInstanceOfType(rod) ? method.Invoke(player, new[] { rod }) : null;
                        string name = ItemName(item);
                        // The "bait" check stops other ammo names from being reported as bait.
                        if (!string.IsNullOrEmpty(name) && name.IndexOf("bait", StringComparison.OrdinalIgnoreCase) >= 0) return name;
                    } catch { }
                }
                // Fallback: the first equipped inventory item whose name contains "bait".
                var inventoryObject = playerType.GetMethod("GetInventory", Flags, null, Type.EmptyTypes, null)?.Invoke(player, null);
                var items = Member(inventoryObject, "m_inventory") as IEnumerable;
                if (items != null)
                    foreach (var item in items)
                    {
                        object equipped = Member(item, "m_equipped");
                        if (!(equipped is bool) || !(bool)equipped) continue;
                        string name = ItemName(item);
                        if (!string.IsNullOrEmpty(name) && name.IndexOf("bait", StringComparison.OrdinalIgnoreCase) >= 0) return name;
                    }
            }
            catch { }
            return null;
        }
        private static string ExpectedBait(string biome)
        {
            switch ((biome ?? "").ToLowerInvariant())
            {
                case "meadows": return "Fishing Bait";
                case "blackforest": return "Mossy Fishing Bait";
                case "swamp": return "Sticky Fishing Bait";
                case "ocean": return "Heavy Fishing Bait";
                case "plains": return "Stingy Fishing Bait";
                case "mistlands": return "Misty Fishing Bait";
                case "ashlands": return "Hot Fishing Bait";
                case "deepnorth": return "Frosty Fishing Bait";
                case "mountain": return "Cold Fishing Bait";
                default: return null;
            }
        }

        /// <summary>
        /// Orders baited fish by distance, then larger count, then name. For example, with Heavy
        /// bait chosen at t=100 and a closer Sticky school appearing at t=110, the Heavy entry is
        /// still returned; from t=115 on, the closest wins.
        /// </summary>
        private Entry PrimaryTarget()
        {
            // Single-line shore guidance should focus on the nearest baited fish so the suggested
            // bait is never contradicted by unrelated schools farther out. Keep a newly chosen
            // nearby target briefly stable after selecting its bait, so the line does not thrash
            // between similar schools during rapid fishing.
            var targetable=nearby.Where(f=>!string.IsNullOrWhiteSpace(f.bait)&&!f.bait.Equals("Unknown",StringComparison.OrdinalIgnoreCase)).OrderBy(f=>f.distance).ThenByDescending(f=>f.count).ThenBy(f=>f.name).ToList();
            // With nothing targetable, preferredBait is cleared, so the next target starts its own
            // 15 s hold.
            Entry best=targetable.FirstOrDefault(); if(best==null){preferredBait=null;return null;}
            Entry stable=targetable.FirstOrDefault(f=>string.Equals(f.bait,preferredBait,StringComparison.OrdinalIgnoreCase));
            // The hold runs 15 s from the last bait change; it is not extended while the same bait
            // stays preferred.
            if(stable!=null && Time.time-preferredBaitChangedAt<15f) return stable;
            if(!string.Equals(preferredBait,best.bait,StringComparison.OrdinalIgnoreCase)) { preferredBait=best.bait; preferredBaitChangedAt=Time.time; }
            return best;
        }
        /// <summary>
        /// Baits wanted by other nearby fish, ordered by school size then distance, excluding the
        /// primary's bait and "Unknown", de-duplicated case-insensitively. Null when none remain.
        /// </summary>
        private string AlternativeBaits(Entry primary)
        {
            if (primary == null) return null;
            var distinct=nearby.Where(f=>f!=primary&&!string.IsNullOrWhiteSpace(f.bait)&&!f.bait.Equals("Unknown",StringComparison.OrdinalIgnoreCase)).OrderByDescending(f=>f.count).ThenBy(f=>f.distance).Select(f=>f.bait).Where(b=>!b.Equals(primary.bait,StringComparison.OrdinalIgnoreCase)).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
            return distinct.Length>0 ? string.Join(", ", distinct) : null;
        }
        /// <summary>
        /// required may be the comma list built by BaitFor, so any member can match, e.g. "cold
        /// fishing bait" matches "Heavy Fishing Bait, Cold Fishing Bait".
        /// </summary>
        private static bool BaitMatches(string selected, string required)
        {
            if (string.IsNullOrWhiteSpace(selected) || string.IsNullOrWhiteSpace(required)) return false;
            return required.Split(',').Any(b => string.Equals(b.Trim(), selected.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        private static string[] Advice(string biome)
        {
            string b = biome.ToLowerInvariant();
            switch (b)
            {
                case "meadows": return new[] { "Gentle waters are a fine place to begin. Ordinary Fishing Bait should serve you well.", "A patient hand and ordinary Fishing Bait may bring a pleasant catch here.", "These quiet shores favor simple tackle. Try ordinary Fishing Bait." };
                case "blackforest": return new[] { "The forest waters reward a watchful eye. Mossy Fishing Bait is worth trying.", "Among the dark pines, I'd cast with Mossy Fishing Bait.", "A good fishing spot, perhaps. Keep Mossy Fishing Bait at hand." };
                case "swamp": return new[] { "Murky water hides curious catches. Try Sticky Fishing Bait.", "The bog is no place for clean boots, but Sticky Fishing Bait may pay off.", "Cast carefully in these marshes. Sticky Fishing Bait is a sound choice." };
                case "ocean": return new[] { "Open water calls for sturdier tackle. Heavy Fishing Bait is a good choice.", "The deep may hold tuna and coral cod. I'd bring Heavy Fishing Bait.", "Far from shore, patience and Heavy Fishing Bait may be rewarded.", "These rolling seas look promising. Try Heavy Fishing Bait." };
                case "plains": return new[] { "The warm shores invite a cast. Stingy Fishing Bait is worth a try.", "There may be fine fishing along these plains. Bring Stingy Fishing Bait.", "Keep an eye on the waterline. Stingy Fishing Bait should serve." };
                case "mistlands": return new[] { "The mist conceals more than rocks. Misty Fishing Bait may reveal a catch.", "Trust your line where your eyes cannot. Try Misty Fishing Bait.", "These veiled waters demand patience and Misty Fishing Bait." };
                case "ashlands": return new[] { "Hot shores and perilous waters. Bring Hot Fishing Bait, and mind your footing.", "Even here a fisher may find fortune. Hot Fishing Bait is the choice.", "I'd not linger by these flames, but Hot Fishing Bait may tempt a catch." };
                case "deepnorth": return new[] { "Ice and silence surround us. Frosty Fishing Bait may be worth a cast.", "A hardy fisher needs patience here. Try Frosty Fishing Bait.", "The frozen coast keeps its secrets. Pack Frosty Fishing Bait." };
                case "mountain": return new[] { "Cold waters demand care. Cold Fishing Bait may be worth trying.", "The mountain streams are unforgiving. Keep Cold Fishing Bait ready.", "A chilly place for fishing. Cold Fishing Bait is a sensible start." };
                default: return new[] { "Unfamiliar waters, friend. Watch what bites before choosing your bait.", "Every shore has its secrets. Study the water before you cast." };
            }
        }

        /// <summary>
        /// Nearest threat from RtD wildlife entries whose names are in SeaThreatNames together with
        /// untamed SeaAnimals predators; null when there are none.
        /// </summary>
        private Entry ClosestSeaThreat()
        {
            return wildlife.Where(w=>SeaThreatNames.Contains(w.name)).Concat(seaAnimalsThreats).OrderBy(w=>w.distance).FirstOrDefault();
        }

        /// <summary>
        /// Priority is bonemaw, then serpent, then the closest predator; the bearing is appended
        /// only in boat mode.
        /// </summary>
        private string SeaThreatMessage(Entry closest)
        {
            if (bonemawNearby) return "BONEMAW DETECTED - Your ship is in danger. Ready weapons and prepare to evade!";
            if (serpentNearby) return "SEA SERPENT DETECTED - Your ship may be in danger. Ready weapons and prepare to evade!";
            if (closest == null) return null;
            return "Caution: " + closest.name + " nearby - " + closest.distance.ToString("0") + " m" + (boatMode && !string.IsNullOrEmpty(closest.direction) ? " " + closest.direction : "") + ". Keep watch and steer clear.";
        }

        /// <summary>
        /// Draws the catch saying as a centered banner near the top of the screen until
        /// catchTextUntil, fading out at the end.
        /// </summary>
        private void DrawCatchCelebration()
        {
            if (string.IsNullOrEmpty(catchText) || Time.time >= catchTextUntil) return;
            // Hidden while one of these windows is open, but the timer keeps running.
            if (IsWindowOpen("InventoryGui") || IsWindowOpen("Menu") || IsWindowOpen("StoreGui") || IsWindowOpen("TextInput")) return;
            if (celebrationStyle == null) celebrationStyle = new GUIStyle(GUI.skin.label)
            {
                alignment=TextAnchor.MiddleCenter, fontSize=29, fontStyle=FontStyle.BoldAndItalic, wordWrap=true,
                normal={textColor=new Color(1f,0.91f,0.30f,1f)}
            };
            // Fades over the last 0.8 s: with 0.4 s left, alpha is 0.5.
            float alpha=Mathf.Clamp01((catchTextUntil-Time.time)/0.8f);
            Color oldColor=GUI.color; GUI.color=new Color(1f,1f,1f,alpha);
            string celebration="✦ "+catchText+" ✦";
            // E.g. on a 1920-pixel screen the width is min(1651.2, 1050) = 1050.
            float width=Mathf.Min(Screen.width*0.86f,1050f), height=celebrationStyle.CalcHeight(new GUIContent(celebration),width);
            GUI.Label(new Rect((Screen.width-width)/2f, Screen.height*0.18f, width, Mathf.Max(75f,height+12f)), celebration, celebrationStyle);
            GUI.color=oldColor;
        }

        /// <summary>
        /// Draws a single warning bar at the panel's anchor, used when the player is aboard without
        /// a rod.
        /// </summary>
        private void DrawBoatSafetyOnly()
        {
            var threat=ClosestSeaThreat();
            string message=SeaThreatMessage(threat); if(string.IsNullOrEmpty(message)) return;
            float scaleValue=Mathf.Clamp(scale.Value,0.6f,2f);
            float width=Mathf.Clamp(panelWidth.Value,280f,850f);
            // Dividing by the scale cancels the scaled GUI.matrix, so the bar lands at the same
            // pixel position as the main panel.
            float x=Mathf.Max(8f, (savedX.Value >= 0f ? savedX.Value : Screen.width-mapRightInset.Value)/scaleValue);
            float y=Mathf.Max(8f, (savedY.Value >= 0f ? savedY.Value : topOffset.Value)/scaleValue);
            int oldDepth=GUI.depth; Matrix4x4 oldMatrix=GUI.matrix; Color oldColor=GUI.color;
            try {
                GUI.depth=0; GUI.matrix=Matrix4x4.Scale(new Vector3(scaleValue,scaleValue,1));
                // A new style is built on each call, since this path does not share the cached
                // styles.
                var warning=new GUIStyle(GUI.skin.label){fontSize=Mathf.Clamp(fishFont.Value,12,36),fontStyle=FontStyle.Bold,wordWrap=true,normal={textColor=Color.white}};
                float height=Mathf.Max(45f,warning.CalcHeight(new GUIContent(message),width-24f)+20f);
                // Serpent or bonemaw gets a darker red than predator cautions.
                GUI.color=serpentNearby||bonemawNearby ? new Color(0.35f,0.075f,0.085f,0.95f) : new Color(0.40f,0.12f,0.10f,0.94f);
                GUI.DrawTexture(new Rect(x,y,width,height),Texture2D.whiteTexture);
                GUI.color=oldColor;
                GUI.Label(new Rect(x+12f,y+9f,width-24f,height-12f),message,warning);
            } finally { GUI.depth=oldDepth; GUI.matrix=oldMatrix; GUI.color=oldColor; }
        }

        /// <summary>
        /// Unity calls OnGUI once per GUI event, so the work here repeats for layout, input and
        /// repaint events in the same frame.
        /// </summary>
        void OnGUI()
        {
            DrawCatchCelebration();
            Vector3 unused;
            // Without a rod and outside edit mode, only the boat safety bar can appear.
            if (!editMode && !RodEquipped(out unused))
            {
                // Boat drivers without a rod fishing would otherwise never receive sea-monster warnings.
                if (showSeaThreatWarnings.Value && aboardShipForWarnings && ((serpentNearby || bonemawNearby) || ClosestSeaThreat() != null) && !IsWindowOpen("InventoryGui") && !IsWindowOpen("Menu") && !IsWindowOpen("StoreGui") && !IsWindowOpen("TextInput")) DrawBoatSafetyOnly();
                return;
            }
            // Open game windows hide the panel, except in edit mode, so dragging still works.
            if (!editMode && (IsWindowOpen("InventoryGui") || IsWindowOpen("Menu") || IsWindowOpen("StoreGui") || IsWindowOpen("TextInput"))) return;
            float scaleValue = Mathf.Clamp(scale.Value, 0.6f, 2f);
            int titleSize = Mathf.Clamp(titleFont.Value, 12, 40), rowSize = Mathf.Clamp(fishFont.Value, 12, 36);
            // Styles are rebuilt only when the clamped font sizes change.
            if (headerStyle == null || headerStyle.fontSize != titleSize || rowStyle.fontSize != rowSize)
            {
                headerStyle = new GUIStyle(GUI.skin.label){fontSize=titleSize,fontStyle=FontStyle.Bold, normal={textColor=Color.white}};
                rowStyle = new GUIStyle(GUI.skin.label){fontSize=rowSize,wordWrap=true, normal={textColor=Color.white}};
                baitStyle = new GUIStyle(GUI.skin.label){fontSize=rowSize,fontStyle=FontStyle.Bold,wordWrap=true};
                iconStyle = new GUIStyle(GUI.skin.label){fontSize=rowSize+3,fontStyle=FontStyle.Bold};
                spiritStyle = new GUIStyle(GUI.skin.label){fontSize=Mathf.Clamp(rowSize+3,15,40),fontStyle=FontStyle.BoldAndItalic,wordWrap=true,normal={textColor=new Color(1f,0.92f,0.24f)}};
                rangeStyle = new GUIStyle(GUI.skin.label){fontSize=Mathf.Clamp(rowSize-1,12,34),fontStyle=FontStyle.Bold,alignment=TextAnchor.MiddleLeft,normal={textColor=new Color(0.5f,1f,0.6f)}};
                actionStyle = new GUIStyle(GUI.skin.label){fontSize=Mathf.Clamp(rowSize-2,13,32),fontStyle=FontStyle.Bold,wordWrap=true,alignment=TextAnchor.MiddleLeft};
                threatTitleStyle = new GUIStyle(GUI.skin.label){fontSize=Mathf.Clamp(rowSize+4,17,40),fontStyle=FontStyle.Bold,wordWrap=true,normal={textColor=new Color(1f,0.88f,0.72f)}};
                threatDetailStyle = new GUIStyle(GUI.skin.label){fontSize=Mathf.Clamp(rowSize,13,36),fontStyle=FontStyle.Bold,wordWrap=true,normal={textColor=Color.white}};
                wildlifeCautionStyle = new GUIStyle(GUI.skin.label){fontSize=Mathf.Clamp(rowSize-2,12,30),fontStyle=FontStyle.Normal,wordWrap=true,normal={textColor=new Color(1f,0.83f,0.55f)}};
            }
            bool celebrating = Time.time < catchTextUntil && !string.IsNullOrEmpty(catchText);
            Entry threat = ClosestSeaThreat();
            bool threatAlert = (serpentNearby || bonemawNearby || threat != null);
            string threatMessage = threatAlert ? SeaThreatMessage(threat) : null;
            // Bait is a separate prompt. Keep the rotating line a friendly guide/scout message,
            // ensuring that line and rod reflect the scan rather than an unverified bait tip.
            Entry primary = PrimaryTarget(); string primaryBait = primary == null ? null : primary.bait;
            string alternativeBaits = AlternativeBaits(primary);
            string advice;
            int cycle=(int)(Time.time/Mathf.Max(8f,adviceCycle.Value));
            // Priority: bonemaw, serpent, closest predator, boat scout message, empty-water lines,
            // unknown bait, no bait equipped, matching bait, then wrong bait.
            if (bonemawNearby) advice="BONEMAW! That monster can tear into your ship. Ready weapons and steer clear!";
            else if (serpentNearby) advice=SerpentAdvice[cycle%SerpentAdvice.Length];
            else if (threat != null) advice="By Odin, "+threat.name+" lurks nearby! Guard your ship, Viking, and prepare to turn away!";
            else if (boatMode) advice=scoutMessage ?? "Keep a sharp eye on the waves, Viking. The spirit watches with you.";
            else if (nearby.Count==0)
            {
                if (wildlife.Count>0 || seaAnimalsWildlife.Count>0)
                {
                    string[] lines={"By Odin, creatures stir in these waters. Keep your eyes keen!","The sea has secrets beyond the hook, Viking. Watch the waves!","I spy life beneath the surface. A watchful hunter finds the way."};
                    advice=lines[cycle%lines.Length];
                }
                else
                {
                    string[] lines={"Not a fin stirs near us. Shall we seek richer waters?","The sea keeps its fish hidden today, Viking. Sail on!","Patience, friend. Even Odin cannot summon fish to an empty shore."};
                    advice=lines[cycle%lines.Length];
                }
            }
            else if (string.IsNullOrEmpty(primaryBait))
            {
                string[] lines={"Fish swim close, but their taste in bait is a mystery to me!","I sense fish nearby, Viking. Let us learn what tempts them."};
                advice=lines[cycle%lines.Length];
            }
            else if (string.IsNullOrWhiteSpace(selectedBait))
            {
                string[] lines={"A hook without bait? Even Thor would struggle! Ready your "+primaryBait+".","The fish are waiting, Viking. Equip "+primaryBait+" and tempt your fortune!"};
                advice=lines[cycle%lines.Length];
            }
            else if(BaitMatches(selectedBait, primaryBait))
            {
                string[] lines={"A fine choice of bait, Viking! Now let the sea decide our fortune.","That bait suits our nearest quarry. Cast true, and may Odin smile!","You've chosen wisely, friend. Let the fish come to us."};
                advice=lines[cycle%lines.Length];
            }
            else
            {
                string[] lines={"That bait may not tempt our nearest fish. Try "+primaryBait+", Viking!","The sea whispers of "+primaryBait+". Change your bait and cast again!"};
                advice=lines[cycle%lines.Length];
            }
            // On shore, the celebration replaces the advice line while it lasts.
            if (celebrating && !boatMode) advice = catchText;
            // Scaling the whole GUI.matrix means every rectangle below is in unscaled units.
            Matrix4x4 oldMatrix = GUI.matrix; GUI.matrix = Matrix4x4.Scale(new Vector3(scaleValue, scaleValue, 1));
            int oldDepth=GUI.depth;
            try {
                // IMGUI otherwise draws in early Unity GUI order, allowing opaque threat bars
                // to cover this Overlay window. Keep only this guide's draw commands nearest the
                // camera; input above still executes first, preserving drag handling.
                GUI.depth=0;
            // E.g. with a 1920-pixel screen, the default inset 1297 and scale 1, x is 623; at
            // scale 2 it is 311.5 units, which still draws at pixel 623. Both axes are kept at
            // least 8 units from the edge.
            float x = Mathf.Max(8f, (savedX.Value >= 0f ? savedX.Value : Screen.width - mapRightInset.Value) / scaleValue), y = Mathf.Max(8f, (savedY.Value >= 0f ? savedY.Value : topOffset.Value) / scaleValue), width = Mathf.Clamp(panelWidth.Value, 280f, 850f), titleH=titleSize+12f;
            var panelOuter=new Rect(x,y,width,titleH+8f);
            if (editMode)
            {
                // The edit-mode outline has a fixed height of 170 units, whatever the panel
                // height.
                GUI.Box(new Rect(x-5,y-5,width+10,170),"");
                Event e=Event.current;
                // A left click inside the title strip starts a drag; dragOffset keeps the grab
                // point under the mouse.
                if(e.type==EventType.MouseDown && e.button==0 && panelOuter.Contains(e.mousePosition)) { dragging=true; dragOffset=e.mousePosition-new Vector2(x,y); e.Use(); }
                else if(e.type==EventType.MouseDrag && dragging && e.button==0)
                {
                    // Keeps the panel on screen, e.g. with a 1920-pixel screen, scale 1 and width
                    // 560, x stays within 8-1360.
                    float newX=Mathf.Clamp(e.mousePosition.x-dragOffset.x,8f,Mathf.Max(8f,Screen.width/scaleValue-width));
                    float newY=Mathf.Clamp(e.mousePosition.y-dragOffset.y,8f,Mathf.Max(8f,Screen.height/scaleValue-100f));
                    // Stored in pixels (times scale) to match the read path, which divides by
                    // scale.
                    savedX.Value=newX*scaleValue; savedY.Value=newY*scaleValue; e.Use();
                }
                else if(e.type==EventType.MouseUp && dragging && e.button==0) { dragging=false; Config.Save(); e.Use(); }
            }
            // Input above is handled on each event; drawing below runs only on Repaint.
            if (Event.current.type != EventType.Repaint) return;
            if (darkBackdropEnabled.Value)
            {
                Color oldColor=GUI.color;
                GUI.color=new Color(0.035f,0.085f,0.13f,Mathf.Clamp(darkBackdropOpacity.Value,0.25f,0.95f));
                // Uses the height measured on the previous repaint, at least 160 units.
                GUI.DrawTexture(new Rect(x-12,y-8,width+24,Mathf.Max(160f,lastGuidePanelHeight)),Texture2D.whiteTexture);
                GUI.color=oldColor;
            }
            headerStyle.normal.textColor=new Color(1f,0.84f,0.52f);
            GUI.Label(new Rect(x, y, 30, titleH), "◆", headerStyle);
            GUI.Label(new Rect(x + 28, y, width - 28, titleH), editMode ? "My Fishing Guide  [DRAG | F8 SAVE]" : (boatMode ? "My Fishing Guide - FISH SCOUT" : "My Fishing Guide"), headerStyle);
            // Shore-only bait guidance (baits are unrelated to RtDOcean boat/ship scouting).
            string advicePrefix="Tips from your Spirit Fishing Guide";
            string displayedAdvice="\"" + advice + "\"";
            // Heights come from CalcHeight, so wrapped advice text pushes everything below it
            // down.
            float headerHeight=Mathf.Max(24f,Mathf.Ceil(headerStyle.CalcHeight(new GUIContent(advicePrefix),width-8f))+4f);
            float adviceHeight=Mathf.Max(38f, Mathf.Ceil(spiritStyle.CalcHeight(new GUIContent(displayedAdvice),width-8f))+8f);
            GUI.Label(new Rect(x, y+titleH, width, headerHeight), advicePrefix, headerStyle);
            GUI.Label(new Rect(x, y+titleH+headerHeight, width, adviceHeight+6f), displayedAdvice, spiritStyle);
            // yy is the running vertical position; each block below advances it by its own height
            // plus a gap.
            float yy = y+titleH+headerHeight+adviceHeight+14f;
            if (showSeaThreatWarnings.Value && threatAlert)
            {
                Color oldColor=GUI.color;
                if (serpentNearby || bonemawNearby)
                {
                    string title=bonemawNearby?"DANGER - BONEMAW NEARBY":"DANGER - SEA SERPENT NEARBY";
                    float inner=width-24f;
                    float h1=Mathf.Ceil(threatTitleStyle.CalcHeight(new GUIContent(title),inner))+7f;
                    float h2=Mathf.Ceil(threatDetailStyle.CalcHeight(new GUIContent(threatMessage),inner))+10f;
                    // The danger box is at least 72 units tall, whatever the text length.
                    float h=Mathf.Max(72f,h1+h2+18f);
                    GUI.color=new Color(0.35f,0.075f,0.085f,0.97f); GUI.DrawTexture(new Rect(x,yy,width,h),Texture2D.whiteTexture); GUI.color=oldColor;
                    GUI.Label(new Rect(x+12,yy+7,inner,h1),title,threatTitleStyle);
                    GUI.Label(new Rect(x+12,yy+h1+8,inner,h2),threatMessage,threatDetailStyle);
                    yy+=h+12f;
                }
                else if(threat!=null)
                {
                    // Wildlife is informative, not an imminent boat threat; keep it in the normal guide.
                    float caption=width-18f;
                    float captionHeight=Mathf.Ceil(wildlifeCautionStyle.CalcHeight(new GUIContent(threatMessage),caption));
                    float ch=Mathf.Max(29f,captionHeight+10f);
                    GUI.color=new Color(0.22f,0.17f,0.1f,0.82f); GUI.DrawTexture(new Rect(x,yy,width,ch),Texture2D.whiteTexture); GUI.color=oldColor;
                    GUI.Label(new Rect(x+9,yy+5,caption,captionHeight+2f),threatMessage,wildlifeCautionStyle);
                    yy+=ch+8f;
                }
            }
            // The bait action box appears only on shore, with a primary target and no threat or
            // celebration.
            if (!threatAlert && !celebrating && primary!=null && !boatMode)
            {
                // Three states: no bait equipped, the chosen bait matches the target, or a change
                // is needed.
                string action=string.IsNullOrWhiteSpace(selectedBait)?"EQUIP BAIT: "+primaryBait:(BaitMatches(selectedBait,primaryBait)?"BAIT READY: "+primaryBait:"CHANGE BAIT: "+primaryBait);
                Color actionColor=string.IsNullOrWhiteSpace(selectedBait)?new Color(1f,0.84f,0.35f):(BaitMatches(selectedBait,primaryBait)?new Color(0.5f,1f,0.55f):new Color(1f,0.56f,0.3f));
                string alsoMatchingText = alternativeBaits==null ? null : "Other nearby fish may prefer: "+alternativeBaits;
                var detail=new GUIStyle(actionStyle){fontSize=Mathf.Clamp(rowSize-5,11,28),fontStyle=FontStyle.Normal,wordWrap=true,alignment=TextAnchor.UpperLeft};
                detail.normal.textColor=new Color(0.5f,1f,0.55f);
                // Zero height when there are no alternative baits, so the box shrinks to the
                // action line.
                float detailHeight=alsoMatchingText==null?0f:Mathf.Max(20f,Mathf.Ceil(detail.CalcHeight(new GUIContent(alsoMatchingText),width-22f))+8f);
                float actionHeight=Mathf.Max(30f,Mathf.Ceil(actionStyle.CalcHeight(new GUIContent(action),width-22f))+10f);
                GUI.Box(new Rect(x,yy,width,actionHeight+detailHeight),"");
                actionStyle.normal.textColor=actionColor;
                GUI.Label(new Rect(x+11,yy+3,width-22,actionHeight-5),action,actionStyle);
                if (alsoMatchingText!=null) GUI.Label(new Rect(x+11,yy+actionHeight,width-22,detailHeight),alsoMatchingText,detail);
                yy+=actionHeight+detailHeight+9f;
                string nearestInfo="Nearest: "+primary.name+" ("+primary.distance.ToString("0")+" m, x"+primary.count+")";
                float nearestHeight=Mathf.Ceil(rowStyle.CalcHeight(new GUIContent(nearestInfo),width-8f))+7f;
                GUI.Label(new Rect(x+3,yy,width-8,nearestHeight),nearestInfo,rowStyle);
                yy+=nearestHeight+8f;
            }
            baitStyle.normal.textColor = Color.white; iconStyle.normal.textColor = Color.white;
            string heading = !boatMode ? ("Nearby fish ("+FishingRodRangeMeters.ToString("0")+" m)") : ("Fish scouting (" + Mathf.Clamp(boatRange.Value,50f,300f).ToString("0") + " m; " + Mathf.Clamp(boatRefresh.Value,1f,15f).ToString("0") + "s scan)");
            float headingHeight=Mathf.Ceil(baitStyle.CalcHeight(new GUIContent(heading),width));
            headingHeight=Mathf.Max(headingHeight,rowSize+12f);
            GUI.Label(new Rect(x,yy,width,headingHeight),heading,baitStyle);
            yy+=headingHeight+12f;
            int count = 0;
            foreach (var fish in nearby)
            {
                // Post-increment: with MaxFishRows 8, the ninth entry breaks the loop; count is
                // then above zero, so the empty message shows only when nearby is empty.
                if (count++ >= Mathf.Max(1, maxRows.Value)) break;
                string bait = string.IsNullOrWhiteSpace(fish.bait) ? "Unknown bait" : fish.bait;
                // In boat mode the row text also carries bearing and distance; the same string is
                // measured here and drawn below.
                float nameWidth=Mathf.Max(80f,width-48f), nameHeight=Mathf.Max(rowSize+10f,Mathf.Ceil(rowStyle.CalcHeight(new GUIContent(fish.name+"  × "+fish.count+(boatMode?" - "+fish.direction+" ("+fish.distance.ToString("0")+"m)":"")),nameWidth))+8f);
                float baitHeight=Mathf.Max(rowSize+10f,Mathf.Ceil(baitStyle.CalcHeight(new GUIContent("Bait: "+bait),nameWidth))+8f);
                float rowHeight=Mathf.Max(40f,nameHeight+baitHeight+12f);
                // A diamond stands in for a missing icon.
                if (fish.icon != null) DrawSprite(new Rect(x+2,yy+3,28,28), fish.icon); else GUI.Label(new Rect(x+2, yy, 28, 30), "◆", iconStyle);
                GUI.Label(new Rect(x+38, yy, nameWidth, nameHeight), fish.name+"  × "+fish.count+(boatMode?" - "+fish.direction+" ("+fish.distance.ToString("0")+"m)":""), rowStyle);
                GUI.Label(new Rect(x+38,yy+nameHeight+4f,nameWidth,baitHeight),"Bait: "+bait,baitStyle);
                yy += rowHeight + 5;
                // In boat mode, fish within rod range get an extra highlighted line.
                if(boatMode && fish.distance<=FishingRodRangeMeters)
                {
                    string textInRange="WITHIN FISHING ROD RANGE";
                    float rangeHeight=Mathf.Max(28f,Mathf.Ceil(rangeStyle.CalcHeight(new GUIContent(textInRange),nameWidth))+8f);
                    GUI.Box(new Rect(x+36,yy,width-40,rangeHeight),""); GUI.Label(new Rect(x+46,yy+2,width-56,rangeHeight-3),textInRange,rangeStyle); yy+=rangeHeight+5;
                }
                yy += 5;
            }
            if (count == 0)
            {
                float heightMinimum=Mathf.Max(rowSize+12f,Mathf.Ceil(rowStyle.CalcHeight(new GUIContent("No rod-catchable fish detected"),width-5f))+8f);
                GUI.Label(new Rect(x+3, yy, width - 5, heightMinimum), "No rod-catchable fish detected", rowStyle); yy = yy + heightMinimum + 10;
            }
            if (wildlife.Count > 0)
            {
                string inform="RtDOcean wildlife";
                // baitStyle is shared, so its color is set for the header and put back to white
                // afterwards.
                baitStyle.normal.textColor=new Color(1f,0.78f,0.42f);
                float headerHeightLocal=Mathf.Ceil(baitStyle.CalcHeight(new GUIContent(inform),width))+12f;
                GUI.Label(new Rect(x,yy,width,headerHeightLocal),inform,baitStyle); yy+=headerHeightLocal+6;
                baitStyle.normal.textColor=Color.white; int shown=0;
                // Rows whose names are in SeaThreatNames are drawn reddish; rowStyle's color is
                // reset after each row because the fish rows share it.
                foreach (var w in wildlife) { if(shown++>=Mathf.Max(1,maxRows.Value))break; string row=w.name+"  × "+w.count+"  - "+w.distance.ToString("0")+" m" + (boatMode ? " "+w.direction:""); float rowHeightLocal=Mathf.Ceil(rowStyle.CalcHeight(new GUIContent(row),width-12))+10f; rowStyle.normal.textColor=SeaThreatNames.Contains(w.name)?new Color(1f,0.52f,0.42f):Color.white; GUI.Label(new Rect(x+4,yy,width-12,rowHeightLocal),row,rowStyle); rowStyle.normal.textColor=Color.white; yy+=rowHeightLocal+5; }
            }
            if (seaAnimalsWildlife.Count > 0)
            {
                baitStyle.normal.textColor=new Color(0.55f,0.85f,1f);
                float header=Mathf.Ceil(baitStyle.CalcHeight(new GUIContent("SeaAnimals wildlife"),width))+12f;
                GUI.Label(new Rect(x,yy,width,header),"SeaAnimals wildlife",baitStyle); yy+=header+6;
                baitStyle.normal.textColor=Color.white; int shown=0;
                // A row turns reddish when any threat entry shares its name, so a species with one
                // untamed member is marked even if the others are tamed.
                foreach(var w in seaAnimalsWildlife){ if(shown++>=Mathf.Max(1,maxRows.Value))break; string row=w.name+"  × "+w.count+"  - "+w.distance.ToString("0")+" m" + (boatMode ? " "+w.direction : ""); float rh=Mathf.Ceil(rowStyle.CalcHeight(new GUIContent(row),width-12))+10f; rowStyle.normal.textColor=seaAnimalsThreats.Any(t=>string.Equals(t.name,w.name,StringComparison.OrdinalIgnoreCase))?new Color(1f,0.52f,0.42f):Color.white; GUI.Label(new Rect(x+4,yy,width-12,rh),row,rowStyle); rowStyle.normal.textColor=Color.white; yy+=rh+5; }
            }
            // Stored for the next repaint's backdrop, at least 160 units.
            lastGuidePanelHeight=Mathf.Max(160f, yy-y+14f);
            } finally { GUI.matrix = oldMatrix; GUI.depth=oldDepth; }
        }
    }
}
