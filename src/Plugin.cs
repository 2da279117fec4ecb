/*
 * While the local player holds a fishing rod, this plugin scans the loaded world on a timer and
 * draws an on-screen guide with bait advice, sea-threat warnings and a panel the player can drag.
 * Update drives it: it detects the rod and picks shore or boat mode from whether anyone steers the
 * player's ship. On each scan tick it rebuilds the shared lists (nearby, wildlife,
 * seaAnimalsWildlife, seaAnimalsThreats) and the serpent flags, which OnGUI reads every frame
 * until the next tick. Game types and members are reached only through AccessType and Member, so a
 * missing member mostly gives null, "Unknown" or false instead of an exception. Synthesized clips
 * play from two Harmony patches, which reach the plugin through the static audioInstance, and from
 * timed probes in UpdateFishingAudio. Catches are found by comparing the inventory's fish counts
 * between scans.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;

namespace BraraRex
{
    /// <summary>
    /// The audio patches in SetupFishingAudio use this GUID plus ".audio" as their Harmony id, so
    /// OnDestroy's UnpatchSelf removes only those patches.
    /// </summary>
    [BepInPlugin("obdaren.myfishingguide", "My Fishing Guide", "0.11.26")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Float settings bound in Awake. Most readers clamp the value again with Mathf.Clamp to
        /// the range in its description, so an out-of-range value in the config file still gives a
        /// bounded interval, radius or width. savedX and savedY hold absolute screen pixels, not
        /// scaled GUI units, and -1 means the panel was never dragged.
        /// </summary>
        private ConfigEntry<float> refresh, boatRange, boatRefresh, boatAlertCooldown, scale, mapRightInset, topOffset, panelWidth, savedX, savedY, catchDuration;
        private ConfigEntry<bool> darkBackdropEnabled;
        private ConfigEntry<float> darkBackdropOpacity;
        private ConfigEntry<KeyboardShortcut> editKey;
        /// <summary>
        /// editMode is the F8 drag state. dragging is true only from a left mouse-down on the title
        /// row until the matching mouse-up. oldCursorVisible and oldCursorLock hold the game's
        /// cursor state from the moment edit mode began, and EndEditMode restores it.
        /// </summary>
        private bool editMode, dragging, oldCursorVisible;
        private CursorLockMode oldCursorLock;
        /// <summary>
        /// Mouse position minus the panel's top-left corner at mouse-down, in scaled GUI units, so
        /// the panel keeps its grip point under the pointer instead of jumping its corner there.
        /// </summary>
        private Vector2 dragOffset;
        /// <summary>
        /// Species keys that count as sea threats, in the form left after ScanRtDWildlife strips
        /// the clone suffix, the _RtD suffix and the Animal_ prefix. A key must also be in
        /// RtDWildlife, or no creature of that species is ever scanned.
        /// </summary>
        private static readonly HashSet<string> SeaThreatPrefabs = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "Shark", "GreatWhiteShark", "HammerheadShark", "Megalodon", "MurkPod", "BoneFish", "BoneSquid", "LuminousLooker", "Squid", "Reptile", "ReptileWanderer", "MirLizard", "MirRake", "Belzor"
        };
        /// <summary>
        /// Display-name form of SeaThreatPrefabs, compared with Entry.name, which ScanRtDWildlife
        /// also builds through DisplayCreatureName; for example "GreatWhiteShark" becomes "Great
        /// White Shark". Static initializers run in textual order, so this field must stay below
        /// SeaThreatPrefabs, or its Select would run on a null set and the type would fail to
        /// initialize.
        /// </summary>
        private static readonly HashSet<string> SeaThreatNames = new HashSet<string>(
            SeaThreatPrefabs.Select(DisplayCreatureName), StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Catch-celebration state. catchBaselineReady stays false until one inventory snapshot is
        /// stored, and is reset when the rod is equipped again. catchText shows until Time.time
        /// reaches catchTextUntil, and catchSayingsIndex rotates through CatchSayings.
        /// </summary>
        private bool catchBaselineReady; private string catchText; private float catchTextUntil; private int catchSayingsIndex;
        /// <summary>
        /// Rod state from the previous Update, used only to detect the frame on which the rod is
        /// equipped.
        /// </summary>
        private bool rodPreviouslyEquipped;
        /// <summary>
        /// Localized fish item name mapped to the total stack count from the previous inventory
        /// snapshot. CheckNewCatches compares against it and then replaces it wholesale.
        /// </summary>
        private readonly Dictionary<string, int> lastFishCounts = new Dictionary<string, int>();
        /// <summary>
        /// Chosen in order by catchSayingsIndex modulo the array length, so a saying repeats only
        /// after all sixteen have been shown.
        /// </summary>
        private static readonly string[] CatchSayings = {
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
        private static readonly string[] DifferentBaitAdvice = {
            "That bait may tempt a different catch, but these waters usually favor {0}.",
            "A fisher knows when to change the hook. You might have better luck with {0} here.",
            "An unusual choice for these shores! Consider trying {0} instead.",
            "Perhaps your bait will surprise us. Still, I'd pack {0} for these waters."
        };
        private static readonly string[] RtDOceanAdvice = {
            "The ocean teems with unfamiliar life. Watch for catchable fish and choose bait suited to your quarry.",
            "These waters hold more than the old fishing tales describe. Keep your tackle ready and observe what takes the hook.",
            "A seasoned fisher studies the catch before choosing bait. Not every creature in these seas can be caught on a line.",
            "The sea has new surprises, Viking. Try your usual ocean bait, but do not mistake every swimming beast for a fish."
        };
        /// <summary>
        /// Caps the fish, wildlife and seaAnimals sections in OnGUI separately, so the panel can
        /// show up to three times this many rows.
        /// </summary>
        private ConfigEntry<int> maxRows;
        /// <summary>
        /// boatMinFish counts fish plus both wildlife lists in UpdateScoutMessage. showUnknown,
        /// when false, drops fish whose BaitFor result is "Unknown" before they are merged.
        /// </summary>
        private ConfigEntry<int> titleFont, fishFont, boatMinFish; private ConfigEntry<bool> showUnknown;
        /// <summary>
        /// Instance lookups include non-public members because the game's fields are read by name.
        /// Static lookups such as m_localPlayer add BindingFlags.Static to this set.
        /// </summary>
        private static readonly BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        /// <summary>
        /// Time.time at which Update next rebuilds the lists. Setting it to 0 forces a scan on the
        /// next frame.
        /// </summary>
        private float nextScan;
        /// <summary>
        /// Cached after the first successful lookup. While it stays null, Update tries the lookup
        /// again on every scan tick.
        /// </summary>
        private Type fishType;
        /// <summary>
        /// The styles are created lazily inside OnGUI, because GUI.skin can only be read there.
        /// They are rebuilt together when the title or fish font size setting changes.
        /// </summary>
        private GUIStyle headerStyle;
        private GUIStyle rowStyle, baitStyle, iconStyle, actionStyle, spiritStyle, rangeStyle, celebrationStyle;
        private GUIStyle threatTitleStyle, threatDetailStyle, wildlifeCautionStyle;
        /// <summary>
        /// True only while edit mode has changed the cursor, so EndEditMode restores the saved
        /// cursor state once and never overwrites one it did not capture.
        /// </summary>
        private bool guideOwnsCursor;
        private string lastIconBait;
        private Sprite cachedBaitIcon;
        /// <summary>
        /// Makes the missing-Fish-type warning log only once per session instead of on every scan.
        /// </summary>
        private bool warned;
        /// <summary>
        /// True when any player steers the ship the local player is on (HelmOccupied). It switches
        /// the fish radius to the boat range, the title to scout mode and the advice to
        /// scoutMessage.
        /// </summary>
        private bool boatMode;
        private bool serpentNearby;
        private bool bonemawNearby;
        /// <summary>
        /// True whenever the player stands on or controls a ship, even with no one at the helm. It
        /// widens the threat and wildlife scan radius to the boat range.
        /// </summary>
        private bool aboardShipForWarnings;
        private bool previousSafetyRod;
        private ConfigEntry<bool> showSeaThreatWarnings;
        /// <summary>
        /// Reference for BoatBearing directions. It is null on shore, so bearings fall back to the
        /// player's own facing.
        /// </summary>
        private Transform boatTransform;
        private string scoutMessage;
        /// <summary>
        /// Starts far in the past so the cooldown in UpdateScoutMessage never blocks the first
        /// announcement.
        /// </summary>
        private float lastScoutAnnouncement = -999f;
        /// <summary>
        /// Fish radius on foot. It also flags fish within casting reach in boat mode and limits
        /// bobber distance in the audio code.
        /// </summary>
        private const float FishingRodRangeMeters = 25f;
        /// <summary>
        /// Last announced "name:direction:bucket" key from UpdateScoutMessage. It is cleared when
        /// the waters go quiet, so the next sighting counts as new.
        /// </summary>
        private string lastScoutKey;
        private readonly Dictionary<string, int> boatLastCounts = new Dictionary<string, int>();
        private Harmony audioHarmony;
        private ConfigEntry<bool> audioEnabled;
        private ConfigEntry<bool> audioDiagnostics;
        private AudioClip catchClip;
        private ConfigEntry<float> biteVolume, splashVolume;
        private AudioSource audioOneShot;
        private AudioClip biteClip, hookClip, splashClip;
        /// <summary>
        /// Hooked-fish object seen by the last hook probe. A hook sound plays only when a different
        /// non-null object appears.
        /// </summary>
        private object trackedHookedFish;
        /// <summary>
        /// True while a struggle was reported within the last 0.35 seconds. Splash sounds play only
        /// on a transition into this state.
        /// </summary>
        private bool fighting;
        private float nextAudioProbe;
        private float nextHookProbe;
        /// <summary>
        /// These start 100 seconds in the past so debounce checks such as Time.time - lastBiteAt
        /// &lt; 0.65f pass on the first event after load.
        /// </summary>
        private float lastHookAt = -100f, lastBiteAt = -100f, lastSplashAt = -100f, lastFightAt = -100f;
        /// <summary>
        /// When PrimaryTarget last switched preferredBait; the recommendation holds for 15 seconds
        /// from here.
        /// </summary>
        private float preferredBaitChangedAt = -100f;
        private float lastAudioErrorAt = -100f;
        /// <summary>
        /// A hook probe runs at most twice per second, and the struggle probe (next line) at most
        /// every 0.75 seconds, to limit FindObjectsOfType calls.
        /// </summary>
        private const float HookProbeInterval = 0.5f;
        private const float StruggleProbeInterval = 0.75f;
        /// <summary>
        /// Makes the missing static-float-collection warning log only once.
        /// </summary>
        private bool loggedMissingLocalFloat;
        /// <summary>
        /// Harmony calls OnNibble and OnEscaping as static methods, so they reach this plugin's
        /// clips and settings through this reference. Awake sets it before patching, and OnDestroy
        /// clears it.
        /// </summary>
        private static Plugin audioInstance;
        /// <summary>
        /// Rebuilt on each scan tick and read by OnGUI every frame in between. nearby holds fish
        /// merged by name; wildlife holds creatures matched by ScanRtDWildlife; seaAnimalsWildlife
        /// holds creatures matched by ScanSeaAnimalsWildlife. seaAnimalsThreats holds one unmerged
        /// entry per hostile creature, serpents included.
        /// </summary>
        private List<Entry> nearby = new List<Entry>(), wildlife = new List<Entry>(), seaAnimalsWildlife = new List<Entry>(), seaAnimalsThreats = new List<Entry>();
        private string currentBiome = "Meadows";
        /// <summary>
        /// Localized name of the equipped bait from ReadSelectedBait, or null when none is found.
        /// </summary>
        private string selectedBait;
        /// <summary>
        /// Bait of the fish PrimaryTarget chose last; it keeps the recommendation steady between
        /// scans.
        /// </summary>
        private string preferredBait;
        /// <summary>
        /// These flags are set in Awake and checked again in Update while false, so a plugin
        /// registered after this one still turns its scan on.
        /// </summary>
        private bool rtDOceanLoaded;
        private bool seaAnimalsLoaded;
        private ConfigEntry<bool> enableSeaAnimals;
        private ConfigEntry<float> adviceCycle;
        /// <summary>
        /// Whether the previous scan already saw that threat, so a detection logs once when the
        /// threat appears instead of on every scan.
        /// </summary>
        private bool serpentLogged;
        private bool bonemawLogged;
        /// <summary>
        /// Time before which scan errors stay silent; one warning per 30 seconds at most.
        /// </summary>
        private float nextSerpentScanError;
        /// <summary>
        /// Time before which the threat-HUD diagnostic stays silent; LogThreatHud logs every 15
        /// seconds at most.
        /// </summary>
        private float nextThreatHudLog;
        /// <summary>
        /// Species keys ScanRtDWildlife accepts. A creature not listed here is ignored even if its
        /// prefab name ends in _RtD.
        /// </summary>
        private static readonly HashSet<string> RtDWildlife = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "Cod", "Crab", "Dolphin", "GreatWhiteShark", "HammerheadShark", "HumpbackWhale", "Manta", "Marlin", "Orca", "SpermWhale", "Squid", "Tuna", "Turtle", "Shark", "Megalodon", "MurkPod", "BoneFish", "BoneSquid", "LuminousLooker", "CatFish", "CatFishWanderer", "Reptile", "ReptileWanderer", "MirLizard", "MirRake", "Belzor"
        };
        /// <summary>
        /// Exact prefab names (clone suffix removed, any letter case) mapped to display names.
        /// OnGUI colours a sighting row by matching these display names against seaAnimalsThreats.
        /// </summary>
        private static readonly Dictionary<string, string> SeaAnimalsPrefabs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
            {"SA_Orca", "Orca"}, {"SA_Dolphin", "Dolphin"}, {"SA_Crocodile", "Crocodile"}, {"SA_WhiteShark", "White Shark"},
            {"SA_BlueShark", "Blue Shark"}, {"SA_HammerHeadShark", "Hammerhead Shark"}, {"SA_TigerShark", "Tiger Shark"},
            {"SA_WhaleShark", "Whale Shark"}, {"SA_RightWhale", "Right Whale"}, {"SA_HumboldtSquid", "Humboldt Squid"},
            {"SA_LeatherbackSeaTurtle", "Leatherback Sea Turtle"}, {"SA_BlueTurtle", "Blue Turtle"}, {"SA_GreenTurtle", "Green Turtle"},
            {"SA_RedTurtle", "Red Turtle"}, {"SA_YellowTurtle", "Yellow Turtle"}
        };
        /// <summary>
        /// Subset of SeaAnimalsPrefabs keys that also add a threat entry when the creature is not
        /// tamed. The other prefabs appear only as peaceful sightings.
        /// </summary>
        private static readonly HashSet<string> SeaAnimalsBoatThreatPrefabs = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "SA_Crocodile", "SA_WhiteShark", "SA_BlueShark", "SA_HammerHeadShark", "SA_TigerShark", "SA_HumboldtSquid"
        };
        /// <summary>
        /// Rotated by the same time-based index as the other advice, so the serpent line changes
        /// every VariationSeconds.
        /// </summary>
        private static readonly string[] SerpentAdvice = {
            "BY ODIN'S BEARD! A sea serpent lurks nearby. Forget the bait: ready a harpoon and your ship!",
            "That shadow is no fish! A serpent hunt calls for a harpoon, strong arms, and a stout vessel.",
            "Mind the waves, Viking! No fishing bait will tame a sea serpent. Prepare for battle!",
            "The sea itself has teeth today. Keep your harpoon close and your crew closer!"
        };
        private void Awake()
        {
            // Each ranged setting is bound with AcceptableValueRange; the same bounds appear again
            // wherever the value is read.
            refresh = Config.Bind("Detection", "RefreshSeconds", 3f, new ConfigDescription("Shore scan interval (1-10 seconds).", new AcceptableValueRange<float>(1f, 10f)));
            boatRange = Config.Bind("Boat Scout", "RangeMeters", 150f, new ConfigDescription("Boat scouting radius (50-300 meters; fish must be loaded in the world).", new AcceptableValueRange<float>(50f, 300f)));
            boatRefresh = Config.Bind("Boat Scout", "RefreshSeconds", 3f, new ConfigDescription("Seconds between boat scans (1-15; default 3).", new AcceptableValueRange<float>(1f, 15f)));
            boatAlertCooldown = Config.Bind("Boat Scout", "MessageCooldownSeconds", 45f, new ConfigDescription("Minimum seconds between new spirit scouting messages (15-180).", new AcceptableValueRange<float>(15f, 180f)));
            boatMinFish = Config.Bind("Boat Scout", "MinimumFishAlert", 3, new ConfigDescription("Minimum fish required for a scouting announcement (1-10).", new AcceptableValueRange<int>(1, 10)));
            maxRows = Config.Bind("Display", "MaxFishRows", 8, new ConfigDescription("Maximum fish species shown (1-20).", new AcceptableValueRange<int>(1, 20)));
            scale = Config.Bind("Display", "UIScale", 1f, new ConfigDescription("HUD scale (0.6-2).", new AcceptableValueRange<float>(0.6f, 2f)));
            titleFont = Config.Bind("Display", "TitleFontSize", 22, new ConfigDescription("Title font size (12-40).", new AcceptableValueRange<int>(12, 40)));
            fishFont = Config.Bind("Display", "FishFontSize", 19, new ConfigDescription("Fish and bait font size (12-36).", new AcceptableValueRange<int>(12, 36)));
            mapRightInset = Config.Bind("Display", "RightInsetPixels", 1297f, "Distance from right screen edge to left side of guide at scale 1; increase to move left.");
            topOffset = Config.Bind("Display", "TopOffsetPixels", 110f, "Legacy guide top position; overridden after dragging.");
            savedX = Config.Bind("Display", "SavedPositionX", -1f, "Absolute screen X after dragging (-1 uses legacy RightInsetPixels).");
            savedY = Config.Bind("Display", "SavedPositionY", -1f, "Absolute screen Y after dragging (-1 uses legacy TopOffsetPixels).");
            editKey = Config.Bind("Display", "MoveGuideKey", new KeyboardShortcut(KeyCode.F8), "Press F8 with rod equipped to unlock the mouse and drag the guide; F8 saves and restores gameplay.");
            catchDuration = Config.Bind("Advice", "CatchMessageSeconds", 9f, new ConfigDescription("Catch message duration (1-30 seconds).", new AcceptableValueRange<float>(1f, 30f)));
            panelWidth = Config.Bind("Display", "AdviceWidthPixels", 560f, new ConfigDescription("Guide width (280-850 pixels).", new AcceptableValueRange<float>(280f, 850f)));
            darkBackdropEnabled = Config.Bind("Display", "DarkBackdropEnabled", true, "Draw a dark translucent panel behind the guide for readability against bright ocean and sky.");
            darkBackdropOpacity = Config.Bind("Display", "DarkBackdropOpacity", 0.82f, new ConfigDescription("Dark guide panel opacity (0.25-0.95).", new AcceptableValueRange<float>(0.25f, 0.95f)));
            adviceCycle = Config.Bind("Advice", "VariationSeconds", 35f, new ConfigDescription("Advice variation interval (8-180 seconds).", new AcceptableValueRange<float>(8f, 180f)));
            showUnknown = Config.Bind("Display", "ShowUnknownBait", true, "Show fish even when bait data cannot be resolved.");
            showSeaThreatWarnings = Config.Bind("Safety", "ShowSeaThreatWarnings", true, "While a fishing rod is equipped, show warnings for Sea Serpents, Bonemaws and supported marine predators. Does not affect AI or damage.");
            // SeaAnimals integration defaults to enabled; nothing is listed unless SeaAnimals creatures are nearby.
            enableSeaAnimals = Config.Bind("SeaAnimals", "EnableIntegration", true, "Show nearby SeaAnimals wildlife. Sharks, Humboldt Squid and Crocodile trigger cautions; Orca and Whale Shark remain peaceful sightings. SeaAnimals is optional.");
            audioEnabled = Config.Bind("Fishing Audio", "Enabled", true, "Enable fishing bite, hook, struggle and catch celebration audio cues.");
            audioDiagnostics = Config.Bind("Fishing Audio", "Diagnostics", true, "Log fishing audio hook events and ownership decisions to BepInEx log for troubleshooting.");
            biteVolume = Config.Bind("Fishing Audio", "BiteVolume", 0.42f, new ConfigDescription("Bite plink volume (0-1).", new AcceptableValueRange<float>(0f, 1f)));
            splashVolume = Config.Bind("Fishing Audio", "SplashVolume", 0.35f, new ConfigDescription("Struggle splash volume (0-1).", new AcceptableValueRange<float>(0f, 1f)));
            // audioInstance is set before SetupFishingAudio so patched callbacks that fire right
            // away already find the plugin. A failure in clip creation or patching only logs a
            // warning; the guide keeps working without sound.
            audioInstance = this; try { SetupFishingAudio(); } catch (Exception ex) { Logger.LogWarning("Fishing audio disabled: " + ex.Message); }
            // Matches the plugin by GUID or display name at load. Update repeats a GUID-only check
            // while the flag is false.
            rtDOceanLoaded = BepInEx.Bootstrap.Chainloader.PluginInfos.Values.Any(info => (info.Metadata.GUID ?? "").Equals("soloredis.rtdocean", StringComparison.OrdinalIgnoreCase) || (info.Metadata.Name ?? "").Equals("RtDOcean", StringComparison.OrdinalIgnoreCase));
            seaAnimalsLoaded = IsSeaAnimalsInstalled();
            Logger.LogInfo("My Fishing Guide 0.11.26 loaded. Fishing mode: " + (rtDOceanLoaded ? "RtDOcean + vanilla" : "vanilla") + (seaAnimalsLoaded && enableSeaAnimals.Value ? " + SeaAnimals wildlife" : "") + ".");
        }

        /// <summary>
        /// Builds four clips with MakeAudio, each a function of time t in seconds sampled at 44100
        /// Hz, then patches two game methods. The bite is a falling decaying tone, the hook a
        /// rising tone with noise, and the splash mostly noise. Math.Exp(-22f * t) leaves the bite
        /// near 0.002 of its start level at its 0.28 second end.
        /// </summary>
        private void SetupFishingAudio()
        {
            // spatialBlend 0 makes every cue 2D, so its volume does not depend on camera position.
            // playOnAwake false keeps the source silent until PlayOneShot.
            audioOneShot = gameObject.AddComponent<AudioSource>(); audioOneShot.playOnAwake = false; audioOneShot.spatialBlend = 0f;
            biteClip = MakeAudio("Guide bite plink", 0.28f, 44100, t => (float)(Math.Sin(2 * Math.PI * (1450f - 780f * t) * t) * Math.Exp(-22f * t) * .65));
            hookClip = MakeAudio("Guide hook set", 0.32f, 44100, t => (float)((Math.Sin(2 * Math.PI * (610f + 900f * t) * t) * .38 + Noise(t, 43) * .11) * Math.Exp(-15f * t)));
            splashClip = MakeAudio("Guide struggle splash", 0.52f, 44100, t => (float)((Math.Sin(2 * Math.PI * 1120f * t) * .2 + Noise(t, 77) * .6) * Math.Exp(-7f * t)));
            // Guide-owned Viking fanfare: three horn notes followed by two drum beats.
            catchClip = MakeAudio("Guide Viking catch fanfare", 1.55f, 44100, t => {
                double mix = 0;
                // Horn note n plays from starts[n] for lengths[n] seconds at freqs[n] Hz. Notes 0
                // and 1 overlap between 0.30 and 0.36 seconds, and the last note ends at 1.49
                // seconds, inside the 1.55 second clip.
                double[] starts = { 0.00, 0.30, 0.91 }; double[] freqs = { 196, 246.94, 293.66 }; double[] lengths = { 0.36, 0.43, 0.58 };
                for (int n = 0; n < starts.Length; n++) {
                    double u = t - starts[n];
                    if (u < 0 || u >= lengths[n]) continue;
                    // Attack ramps over 45 ms and release over the last 140 ms. For example, 20 ms
                    // into note 0 the envelope is min(1, 0.02/0.045) ≈ 0.44 times min(1,
                    // 0.34/0.14) = 1, so 0.44. Four harmonics with falling weights are summed.
                    double envelope = Math.Min(1, u / 0.045) * Math.Min(1, (lengths[n] - u) / 0.14);
                    double ph = 2 * Math.PI * freqs[n] * u;
                    mix += envelope * (.27 * Math.Sin(ph) + .14 * Math.Sin(2 * ph) + .07 * Math.Sin(3 * ph) + .025 * Math.Sin(4 * ph));
                }
                double drum = 0;
                double[] drumBeats = { 0.58, 0.79 };
                for (int n = 0; n < drumBeats.Length; n++) {
                    double u = t - drumBeats[n];
                    if (u < 0 || u >= 0.24) continue;
                    // Each 0.24 second beat is a falling tone decaying with exp(-18u), plus a
                    // noise strike decaying much faster with exp(-70u). The time offset and seed
                    // differ per beat, so the two strikes use different noise.
                    double body = Math.Sin(2 * Math.PI * (100 - 48 * u) * u) * Math.Exp(-18 * u) * .42;
                    double strike = Noise((float)(t + n * .37), 137 + n * 13) * Math.Exp(-70 * u) * .16;
                    drum += body + strike;
                }
                // Overlapping notes and drums can sum past 0.9, so the mix is limited here;
                // MakeAudio then clamps every sample to ±1 as well.
                return (float)Math.Max(-.9, Math.Min(.9, mix + drum));
            });
            audioHarmony = new Harmony("obdaren.myfishingguide.audio");
            Type floatType = AccessType("FishingFloat"); Type fishTypeLocal = AccessType("Fish");
            // Matched by name alone and the first overload taken, because the OnNibble prefix asks
            // only for __instance and needs none of the method's parameters.
            MethodInfo nibble = floatType?.GetMethods(Flags).FirstOrDefault(m => m.Name == "RPC_Nibble");
            MethodInfo escaping = fishTypeLocal?.GetMethod("IsEscaping", Flags, null, Type.EmptyTypes, null);
            // OnNibble is a prefix that returns void, so the original RPC always runs after it.
            // OnEscaping below is a postfix, so it can read the method's bool result as __result.
            if (nibble != null) { audioHarmony.Patch(nibble, new HarmonyMethod(typeof(Plugin).GetMethod("OnNibble", BindingFlags.NonPublic | BindingFlags.Static))); Logger.LogInfo("Fishing audio: patched " + nibble.DeclaringType.FullName + "." + nibble.Name); }
            else Logger.LogWarning("Fishing audio: RPC_Nibble not found; bite plink unavailable.");
            if (escaping != null) { audioHarmony.Patch(escaping, postfix: new HarmonyMethod(typeof(Plugin).GetMethod("OnEscaping", BindingFlags.NonPublic | BindingFlags.Static))); Logger.LogInfo("Fishing audio: patched " + escaping.DeclaringType.FullName + "." + escaping.Name); }
            else Logger.LogWarning("Fishing audio: Fish.IsEscaping not found; struggle cues unavailable.");
            Logger.LogInfo("Fishing audio: clips initialized (bite=" + (biteClip != null) + ", hook=" + (hookClip != null) + ", splash=" + (splashClip != null) + ").");
        }

        /// <summary>
        /// Audio is handled every frame before any early return. Then come edit-mode toggling,
        /// reset when the rod is put away, a boat-mode decision, and a throttled scan.
        /// </summary>
        private void Update()
        {
            Vector3 pos; bool rod = RodEquipped(out pos);
            UpdateFishingAudio(rod);
            // F8 can start edit mode only with the rod held, but it can always end it. Starting
            // captures the game's cursor state before unlocking the cursor so EndEditMode can
            // restore it.
            if (editKey.Value.IsDown()) { if (rod || editMode) { if (editMode) EndEditMode(); else { oldCursorVisible = Cursor.visible; oldCursorLock = Cursor.lockState; guideOwnsCursor = true; editMode = true; dragging = false; Cursor.lockState = CursorLockMode.None; Cursor.visible = true; } } }
            if (!rod && editMode) EndEditMode();
            // After the rod is equipped again, the next CheckNewCatches only records a baseline,
            // so fish gained while the rod was put away are not celebrated.
            if (rod && !rodPreviouslyEquipped) catchBaselineReady = false;
            rodPreviouslyEquipped = rod;
            // With no rod, every scan result and flag is cleared and nextScan is set to 0. The
            // guide then starts empty and scans at once when a rod is next equipped.
            if (!rod) { nearby.Clear(); wildlife.Clear(); seaAnimalsWildlife.Clear(); seaAnimalsThreats.Clear(); serpentNearby = false; bonemawNearby = false; serpentLogged = false; bonemawLogged = false; selectedBait = null; boatMode = false; aboardShipForWarnings = false; boatTransform = null; previousSafetyRod = false; nextScan = 0; catchText = null; catchTextUntil = 0; return; }
            Transform safetyShip = GetPlayerShip();
            aboardShipForWarnings = safetyShip != null;
            // Boat mode needs the rod, a ship under the player and someone at that ship's helm. A
            // change in mode or ship forces an immediate rescan, so the radius and bearings switch
            // without waiting for the interval.
            bool targetBoat = rod && safetyShip != null && HelmOccupied(safetyShip);
            if (boatMode != targetBoat || safetyShip != boatTransform || rod != previousSafetyRod) nextScan = 0f;
            previousSafetyRod = rod;
            boatMode = targetBoat; boatTransform = safetyShip;
            // Example: on shore with RefreshSeconds 3, a scan at Time.time 10 sets nextScan to 13.
            // In boat mode the Boat Scout interval is used instead.
            if (Time.time < nextScan) return; nextScan = Time.time + (boatMode ? Mathf.Clamp(boatRefresh.Value, 1f, 15f) : Mathf.Clamp(refresh.Value, 1f, 10f));
            // This is the only place seaAnimalsThreats is emptied. ScanSerpentThreats adds to it
            // first and ScanSeaAnimalsWildlife appends afterwards, so both kinds of threat survive
            // until the next tick.
            nearby.Clear(); wildlife.Clear(); seaAnimalsWildlife.Clear(); seaAnimalsThreats.Clear(); serpentNearby = false; bonemawNearby = false; selectedBait = null;
            // CheckNewCatches runs only on scan ticks, so a catch is noticed up to one interval
            // late.
            CheckNewCatches(); currentBiome = ReadBiome(); selectedBait = ReadSelectedBait(); ScanSerpentThreats(pos);
            if (!rtDOceanLoaded) rtDOceanLoaded = BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey("soloredis.rtdocean");
            if (rtDOceanLoaded) ScanRtDWildlife(pos);
            if (enableSeaAnimals.Value) { if (!seaAnimalsLoaded) seaAnimalsLoaded = IsSeaAnimalsInstalled(); if (seaAnimalsLoaded) ScanSeaAnimalsWildlife(pos); }
            // Without the Fish type the fish scan is skipped, but in boat mode the scout message
            // still updates from the wildlife lists.
            if (fishType == null) fishType = AccessType("Fish"); if (fishType == null) { if (!warned) Logger.LogWarning("Fish class not found; vanilla fish scan unavailable."); warned = true; if (boatMode) UpdateScoutMessage(); return; }
            // Distance is horizontal (x and z only), so depth does not count. Fish merge by name,
            // ignoring case: the count goes up, the nearest individual supplies distance, icon and
            // bearing, and a known bait replaces "Unknown". Example: Perch at 12 m and 20 m become
            // one row "x2" at 12 m.
            try { foreach (UnityEngine.Object o in FindObjectsOfType(fishType)) { Component c = o as Component; if (c == null || !c.gameObject.activeInHierarchy) continue; Vector3 delta = c.transform.position - pos; float dist = new Vector2(delta.x, delta.z).magnitude; if (dist > (boatMode ? Mathf.Clamp(boatRange.Value, 50f, 300f) : FishingRodRangeMeters)) continue; string name = Localize(Member(o, "m_name") as string); if (string.IsNullOrWhiteSpace(name)) name = c.gameObject.name.Replace("(Clone)", ""); string bait = BaitFor(o); if (bait == "Unknown" && !showUnknown.Value) continue; Entry existing = nearby.FirstOrDefault(f => string.Equals(f.name, name, StringComparison.OrdinalIgnoreCase)); if (existing != null) { existing.count++; if (dist < existing.distance) { existing.distance = dist; existing.icon = FindFishIcon(c, name); existing.direction = BoatBearing(boatTransform, c.transform.position); } if (existing.bait == "Unknown" && bait != "Unknown") existing.bait = bait; } else nearby.Add(new Entry { name = name, bait = bait, distance = dist, icon = FindFishIcon(c, name), count = 1, direction = BoatBearing(boatTransform, c.transform.position) }); }
            // Sorted nearest first; OnGUI shows rows in this order up to MaxFishRows, and
            // PrimaryTarget reorders its own copy. One failing object ends the whole pass, leaving
            // whatever was merged so far.
            nearby.Sort((a,b)=>a.distance.CompareTo(b.distance)); if (boatMode) UpdateScoutMessage(); } catch (Exception e) { Logger.LogWarning("Fish scan failed: " + e.Message); }
        }

        /// <summary>
        /// Reads the window class's static instance or m_instance field. It prefers a parameterless
        /// bool IsVisible; otherwise it checks whether the first m_root, m_panel or m_inventoryRoot
        /// member found is, or sits on, an active GameObject. A missing type, a failure or no
        /// usable member counts as closed, so the guide keeps drawing.
        /// </summary>
        private static bool IsWindowOpen(string className) { try { Type t=AccessType(className); if (t==null) return false; object o=t.GetField("instance",Flags|BindingFlags.Static)?.GetValue(null)??t.GetField("m_instance",Flags|BindingFlags.Static)?.GetValue(null); if (o==null) return false; MethodInfo visible=t.GetMethod("IsVisible",Flags,null,Type.EmptyTypes,null); if (visible!=null && visible.ReturnType==typeof(bool)) return (bool)visible.Invoke(o,null); object root=Member(o,"m_root","m_panel","m_inventoryRoot"); GameObject go=root as GameObject; if (go!=null) return go.activeInHierarchy; Component rootComponent=root as Component; return rootComponent!=null && rootComponent.gameObject.activeInHierarchy; } catch { } return false; }
        /// <summary>
        /// Returns the biome value's ToString, such as "Ocean", or "Unknown" when the player or the
        /// method cannot be reached.
        /// </summary>
        private static string ReadBiome() { try { Type pt=AccessType("Player"); object player=pt?.GetField("m_localPlayer",Flags|BindingFlags.Static)?.GetValue(null); object b=pt?.GetMethod("GetCurrentBiome",Flags,null,Type.EmptyTypes,null)?.Invoke(player,null); if (b!=null) return b.ToString(); } catch {} return "Unknown"; }
        private static bool TryLocalPlayerPosition(out Vector3 pos) { pos=Vector3.zero; try { Component c=AccessType("Player")?.GetField("m_localPlayer",Flags|BindingFlags.Static)?.GetValue(null) as Component; if (c!=null) { pos=c.transform.position; return true; } } catch {} return false; }
        /// <summary>
        /// Inserts a space at each lowercase-to-uppercase boundary: "HammerheadShark" becomes
        /// "Hammerhead Shark", and "MirRake" becomes "Mir Rake". Runs of capitals are not split.
        /// </summary>
        private static string DisplayCreatureName(string key) { return Regex.Replace(key, "([a-z])([A-Z])", "$1 $2"); }
        private void ScanRtDWildlife(Vector3 pos) {
            Type characterType = AccessType("Character"); if (characterType == null) return;
            // Uses the boat range whenever the player is aboard a ship, even when no one steers,
            // and otherwise the 25 m rod range.
            float range = boatMode || aboardShipForWarnings ? Mathf.Clamp(boatRange.Value, 50f, 300f) : FishingRodRangeMeters;
            try {
                foreach (UnityEngine.Object creature in FindObjectsOfType(characterType)) {
                    Component c = creature as Component; if (c == null || !c.gameObject.activeInHierarchy) continue;
                    // Only names ending in _RtD are considered. Example: "Animal_Shark_RtD(Clone)"
                    // becomes "Animal_Shark_RtD", dropping four characters gives "Animal_Shark",
                    // and dropping the seven-character prefix gives "Shark".
                    string rawName = c.gameObject.name.Replace("(Clone)", "").Trim(); if (!rawName.EndsWith("_RtD", StringComparison.OrdinalIgnoreCase)) continue;
                    string species = rawName.Substring(0, rawName.Length - 4); if (species.StartsWith("Animal_", StringComparison.OrdinalIgnoreCase)) species = species.Substring(7);
                    if (!RtDWildlife.Contains(species)) continue;
                    Vector3 d = c.transform.position - pos; float dist = new Vector2(d.x, d.z).magnitude; if (dist > range) continue;
                    // Merged by display name like the fish list: the count rises, and the nearest
                    // individual supplies distance and bearing.
                    string name = DisplayCreatureName(species); Entry existing = wildlife.FirstOrDefault(w => string.Equals(w.name, name, StringComparison.OrdinalIgnoreCase));
                    if (existing == null) wildlife.Add(new Entry { name = name, bait = null, count = 1, distance = dist, direction = BoatBearing(boatTransform, c.transform.position) });
                    else { existing.count++; if (dist < existing.distance) { existing.distance = dist; existing.direction = BoatBearing(boatTransform, c.transform.position); } }
                }
                wildlife.Sort((a,b)=>a.distance.CompareTo(b.distance));
            } catch (Exception ex) { Logger.LogWarning("RtDOcean wildlife scan failed: " + ex.Message); }
        }

        /// <summary>True when a mod named SeaAnimals is installed (by name or GUID).</summary>
        private static bool IsSeaAnimalsInstalled() => BepInEx.Bootstrap.Chainloader.PluginInfos.Values.Any(info => { string n = (info.Metadata.Name ?? "").Replace(" ", ""); return n.Equals("SeaAnimals", StringComparison.OrdinalIgnoreCase) || (info.Metadata.GUID ?? "").Replace("_", "").Replace("-", "").IndexOf("seaanimals", StringComparison.OrdinalIgnoreCase) >= 0; });

        /// <summary>Vanilla Character.IsTamed — true for creatures the player has tamed.</summary>
        private static bool IsTamedCharacter(Component c) {
            // IsTamed is looked up on the runtime type, so subclasses of the character work. Any
            // failure or missing method means not tamed, so the creature is still reported as a
            // threat.
            try { MethodInfo isTamed = c.GetType().GetMethod("IsTamed", Flags, null, Type.EmptyTypes, null); if (isTamed != null && isTamed.ReturnType == typeof(bool)) return (bool)isTamed.Invoke(c, null); }
            catch { }
            return false;
        }

        /// <summary>Read SeaAnimals' runtime wildlife through vanilla Character objects without a hard assembly dependency.</summary>
        private void ScanSeaAnimalsWildlife(Vector3 pos) {
            Type characterType = AccessType("Character"); if (characterType == null) return;
            // Same radius rule as ScanRtDWildlife: boat range while aboard, rod range on foot.
            float range = boatMode || aboardShipForWarnings ? Mathf.Clamp(boatRange.Value, 50f, 300f) : FishingRodRangeMeters;
            try {
                foreach (UnityEngine.Object creature in FindObjectsOfType(characterType)) {
                    Component c = creature as Component; if (c == null || !c.gameObject.activeInHierarchy) continue;
                    string rawName = c.gameObject.name.Replace("(Clone)", "").Trim();
                    // Needs an exact prefab-name match, ignoring case; unlike ScanRtDWildlife, no
                    // prefix or suffix is stripped.
                    if (!SeaAnimalsPrefabs.TryGetValue(rawName, out string name)) continue;
                    Vector3 d = c.transform.position - pos; float dist = new Vector2(d.x, d.z).magnitude; if (dist > range) continue;
                    // A threat entry is added per individual with the default count of 0, which
                    // SeaThreatMessage counts as at least 1. The same creature, tamed or not, is
                    // also merged into seaAnimalsWildlife, so it shows both in the warning box and
                    // in the sighting list.
                    if (SeaAnimalsBoatThreatPrefabs.Contains(rawName) && !IsTamedCharacter(c))
                        seaAnimalsThreats.Add(new Entry { name = name, distance = dist, direction = BoatBearing(boatTransform, c.transform.position) });
                    Entry existing = seaAnimalsWildlife.FirstOrDefault(w => string.Equals(w.name, name, StringComparison.OrdinalIgnoreCase));
                    if (existing == null) seaAnimalsWildlife.Add(new Entry { name = name, bait = null, count = 1, distance = dist, direction = BoatBearing(boatTransform, c.transform.position) });
                    else { existing.count++; if (dist < existing.distance) { existing.distance = dist; existing.direction = BoatBearing(boatTransform, c.transform.position); } }
                }
                seaAnimalsWildlife.Sort((a,b)=>a.distance.CompareTo(b.distance));
            } catch (Exception ex) { Logger.LogWarning("SeaAnimals wildlife scan failed: " + ex.Message); }
        }

        private void ScanSerpentThreats(Vector3 pos) {
            Type characterType = AccessType("Character");
            if (characterType == null) return;
            // Serpents are searched out to 110 m on foot, farther than fish, so a warning can come
            // before the creature is close; aboard a ship the boat range applies.
            float range = boatMode || aboardShipForWarnings ? Mathf.Clamp(boatRange.Value, 50f, 300f) : 110f;
            try {
                foreach (UnityEngine.Object creature in FindObjectsOfType(characterType)) {
                    Component c = creature as Component;
                    if (c == null || !c.gameObject.activeInHierarchy) continue;
                    string rawName = c.gameObject.name.Replace("(Clone)", "").Trim();
                    string localized = Member(c, "m_name") as string ?? "";
                    string compact = rawName.Replace("_", "").Replace(" ", "");
                    // A Bonemaw is recognized by its compact prefab name, by a localization key,
                    // or by both words appearing anywhere in the prefab name. If both tests match,
                    // threatName picks Bonemaw, so one creature is never counted twice.
                    bool bonemaw = compact.Equals("BonemawSerpent", StringComparison.OrdinalIgnoreCase)
                        || localized.Equals("$enemy_bonemaw", StringComparison.OrdinalIgnoreCase)
                        || localized.Equals("$enemy_bonemawserpent", StringComparison.OrdinalIgnoreCase)
                        || (rawName.IndexOf("bonemaw", StringComparison.OrdinalIgnoreCase) >= 0 && rawName.IndexOf("serpent", StringComparison.OrdinalIgnoreCase) >= 0);
                    bool serpent = compact.Equals("Serpent", StringComparison.OrdinalIgnoreCase) || compact.Equals("SeaSerpent", StringComparison.OrdinalIgnoreCase)
                        || localized.Equals("$enemy_serpent", StringComparison.OrdinalIgnoreCase) || localized.Equals("$enemy_seaserpent", StringComparison.OrdinalIgnoreCase);
                    if (!bonemaw && !serpent) continue;
                    // Tamed serpents are skipped, so they never raise a warning.
                    if (IsTamedCharacter(c)) continue;
                    Vector3 d = c.transform.position - pos;
                    float dist = new Vector2(d.x, d.z).magnitude;
                    if (dist > range) continue;
                    string threatName = bonemaw ? "Bonemaw" : "Sea Serpent";
                    // Added to the same list as the other marine threats, so ClosestSeaThreat and
                    // the warning box cover serpents without special cases.
                    seaAnimalsThreats.Add(new Entry { name = threatName, count = 1, distance = dist, direction = BoatBearing(boatTransform, c.transform.position) });
                    if (bonemaw) {
                        // serpentLogged and bonemawLogged hold the previous scan's result, and the
                        // nearby flag becomes true after the first hit. So at most one line logs
                        // per threat kind, and only on the scan where it first appears.
                        if (!bonemawLogged && !bonemawNearby) Logger.LogInfo("Sea threat: Bonemaw detected; prefab=" + rawName + "; name=" + localized + "; distance=" + dist.ToString("F1") + "m");
                        bonemawNearby = true;
                    } else {
                        if (!serpentLogged && !serpentNearby) Logger.LogInfo("Sea threat: Serpent detected; prefab=" + rawName + "; name=" + localized + "; distance=" + dist.ToString("F1") + "m");
                        serpentNearby = true;
                    }
                }
                // Carries this scan's result into the next one for the log rule above.
                serpentLogged = serpentNearby; bonemawLogged = bonemawNearby;
            } catch (Exception ex) { if (Time.time >= nextSerpentScanError) { nextSerpentScanError = Time.time + 30f; Logger.LogWarning("Sea serpent threat scan failed: " + ex); } }
        }

        /// <summary>
        /// Tries every GetAmmoItem overload: the parameterless one, or a one-parameter one when the
        /// right-hand item fits its parameter type. Any name containing "bait" wins. Otherwise it
        /// takes the first equipped inventory item with "bait" in its name, and returns null if
        /// none is found or anything fails.
        /// </summary>
        private static string ReadSelectedBait() {
            try {
                Type pt=AccessType("Player");
                object player=pt?.GetField("m_localPlayer",Flags|BindingFlags.Static)?.GetValue(null);
                if (player==null) return null;
                // Prefer the ammo item for the right-hand item, then inventory equipment state.
                object right=pt.GetMethod("GetRightItem",Flags,null,Type.EmptyTypes,null)?.Invoke(player,null);
                foreach (MethodInfo meth in pt.GetMethods(Flags)) {
                    if (meth.Name!="GetAmmoItem") continue;
                    var ps=meth.GetParameters();
                    // The inner try lets one failing overload fall through to the others instead
                    // of ending the whole lookup.
                    try { string n=ItemName(ps.Length==0?meth.Invoke(player,null):(ps.Length==1 && right!=null && ps[0].ParameterType.IsInstanceOfType(right)?meth.Invoke(player,new object[]{right}):null)); if (!string.IsNullOrEmpty(n) && n.IndexOf("bait",StringComparison.OrdinalIgnoreCase)>=0) return n; } catch {}
                }
                object inv=pt.GetMethod("GetInventory",Flags,null,Type.EmptyTypes,null)?.Invoke(player,null); IEnumerable items=Member(inv,"m_inventory") as IEnumerable;
                if (items!=null) foreach (object item in items) { object eq=Member(item,"m_equipped"); if (eq is bool && (bool)eq) { string n=ItemName(item); if(!string.IsNullOrEmpty(n)&&n.IndexOf("bait",StringComparison.OrdinalIgnoreCase)>=0) return n; } }
            } catch {}
            return null;
        }
        private static string ExpectedBait(string biome) {
            switch ((biome ?? "").ToLowerInvariant()) {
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
        /// Only fish with a known bait count. The nearest comes first, with ties broken by larger
        /// count and then by name.
        /// </summary>
        private Entry PrimaryTarget()
        {
            // Prefer the nearest fish with known bait; keep recommending the same bait for 15 seconds
            // so the advice does not flicker between species on every scan.
            var resolved = nearby.Where(f => !string.IsNullOrWhiteSpace(f.bait) && !f.bait.Equals("Unknown", StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => f.distance).ThenByDescending(f => f.count).ThenBy(f => f.name).ToList();
            Entry firstResolved = resolved.FirstOrDefault();
            // With no known bait the preference is cleared, so the next resolved fish takes effect
            // at once instead of waiting out the 15 seconds.
            if (firstResolved == null) { preferredBait = null; return null; }
            Entry sameAsPreferred = resolved.FirstOrDefault(f => string.Equals(f.bait, preferredBait, StringComparison.OrdinalIgnoreCase));
            // Example: Tuna at 10 m sets its bait at t=100. At t=105 a Perch needing another bait
            // appears at 8 m, but Tuna still matches preferredBait, so Tuna stays. At t=115 the
            // window has passed, the Perch takes over and the timer restarts.
            if (sameAsPreferred != null && Time.time - preferredBaitChangedAt < 15f) return sameAsPreferred;
            if (!string.Equals(preferredBait, firstResolved.bait, StringComparison.OrdinalIgnoreCase)) { preferredBait = firstResolved.bait; preferredBaitChangedAt = Time.time; }
            return firstResolved;
        }
        private string AlternativeBaits(Entry primary)
        {
            if (primary == null) return null;
            // Excludes the primary entry and any entry whose bait string equals the primary's,
            // most numerous first. Example: primary needs "Fishing Bait", others need "Heavy
            // Fishing Bait" twice and "Mossy Fishing Bait"; the result is "Heavy Fishing Bait,
            // Mossy Fishing Bait". Comma lists are compared as whole strings.
            string[] others = nearby.Where(f => f != primary && !string.IsNullOrWhiteSpace(f.bait) && !f.bait.Equals("Unknown", StringComparison.OrdinalIgnoreCase)).OrderByDescending(f => f.count).ThenBy(f => f.distance).Select(f => f.bait).Where(b => !b.Equals(primary.bait, StringComparison.OrdinalIgnoreCase)).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
            return others.Length > 0 ? string.Join(", ", others) : null;
        }
        private static bool BaitMatches(string selected, string required) {
            // Empty input on either side never matches, so a missing bait reads as a mismatch
            // rather than a match.
            if (string.IsNullOrWhiteSpace(selected) || string.IsNullOrWhiteSpace(required)) return false;
            // Fish data commonly lists valid alternatives, e.g. "Heavy Fishing Bait, Fishing Bait".
            // Do not penalize those equal alternatives with a different-bait warning.
            return required.Split(',').Any(b => string.Equals(b.Trim(), selected.Trim(), StringComparison.OrdinalIgnoreCase));
        }
        private static string[] Advice(string biome)
        {
            switch (biome.ToLowerInvariant())
            {
                case "meadows": return new[]{"Gentle waters are a fine place to begin. Ordinary Fishing Bait should serve you well.","A patient hand and ordinary Fishing Bait may bring a pleasant catch here.","These quiet shores favor simple tackle. Try ordinary Fishing Bait."};
                case "blackforest": return new[]{"The forest waters reward a watchful eye. Mossy Fishing Bait is worth trying.","Among the dark pines, I'd cast with Mossy Fishing Bait.","A good fishing spot, perhaps. Keep Mossy Fishing Bait at hand."};
                case "swamp": return new[]{"Murky water hides curious catches. Try Sticky Fishing Bait.","The bog is no place for clean boots, but Sticky Fishing Bait may pay off.","Cast carefully in these marshes. Sticky Fishing Bait is a sound choice."};
                case "ocean": return new[]{"Open water calls for sturdier tackle. Heavy Fishing Bait is a good choice.","The deep may hold tuna and coral cod. I'd bring Heavy Fishing Bait.","Far from shore, patience and Heavy Fishing Bait may be rewarded.","These rolling seas look promising. Try Heavy Fishing Bait."};
                case "plains": return new[]{"The warm shores invite a cast. Stingy Fishing Bait is worth a try.","There may be fine fishing along these plains. Bring Stingy Fishing Bait.","Keep an eye on the waterline. Stingy Fishing Bait should serve."};
                case "mistlands": return new[]{"The mist conceals more than rocks. Misty Fishing Bait may reveal a catch.","Trust your line where your eyes cannot. Try Misty Fishing Bait.","These veiled waters demand patience and Misty Fishing Bait."};
                case "ashlands": return new[]{"Hot shores and perilous waters. Bring Hot Fishing Bait, and mind your footing.","Even here a fisher may find fortune. Hot Fishing Bait is the choice.","I'd not linger by these flames, but Hot Fishing Bait may tempt a catch."};
                case "deepnorth": return new[]{"Ice and silence surround us. Frosty Fishing Bait may be worth a cast.","A hardy fisher needs patience here. Try Frosty Fishing Bait.","The frozen coast keeps its secrets. Pack Frosty Fishing Bait."};
                case "mountain": return new[]{"Cold waters demand care. Cold Fishing Bait may be worth trying.","The mountain streams are unforgiving. Keep Cold Fishing Bait ready.","A chilly place for fishing. Cold Fishing Bait is a sensible start."};
                default: return new[]{"Unfamiliar waters, friend. Watch what bites before choosing your bait.","Every shore has its secrets. Study the water before you cast."};
            }
        }
        private Entry ClosestSeaThreat() {
            // Combines wildlife rows whose display name is a sea threat with seaAnimalsThreats,
            // serpents included, and returns the nearest or null. A non-null result is what makes
            // OnGUI show the red warning box.
            return wildlife.Where(w => SeaThreatNames.Contains(w.name)).Concat(seaAnimalsThreats).OrderBy(w => w.distance).FirstOrDefault();
        }

        private void LogThreatHud(string mode) {
            // OnGUI runs for several events per frame, so only Repaint events count, and the log
            // repeats every 15 seconds at most.
            if (Event.current == null || Event.current.type != EventType.Repaint || Time.time < nextThreatHudLog) return;
            nextThreatHudLog = Time.time + 15f;
            Logger.LogInfo("Sea threat HUD v0.11.26: " + mode + "; entries=" + seaAnimalsThreats.Count + "; serpent=" + serpentNearby + "; bonemaw=" + bonemawNearby + "; aboard=" + aboardShipForWarnings);
        }
        private string SeaThreatMessage(Entry closest) {
            // One line per threat name, nearest first. Counts use Max(1, count) because entries in
            // seaAnimalsThreats keep the default count of 0. Example: sharks at 40 m and 70 m give
            // "White Shark x2 - 40 m ↑ Ahead".
            var summaries = wildlife.Where(w => SeaThreatNames.Contains(w.name)).Concat(seaAnimalsThreats)
                .GroupBy(w => w.name, StringComparer.OrdinalIgnoreCase)
                .Select(g => new { Nearest = g.OrderBy(w => w.distance).First(), Count = g.Sum(w => Mathf.Max(1, w.count)) })
                .OrderBy(g => g.Nearest.distance).ToList();
            if (summaries.Count == 0) return null;
            return string.Join("\n", summaries.Select(g => g.Nearest.name + " x" + g.Count + " - " + g.Nearest.distance.ToString("0") + " m" + (string.IsNullOrEmpty(g.Nearest.direction) ? "" : " " + g.Nearest.direction)).ToArray());
        }

        private void DrawCatchCelebration() {
            // Drawn only while the celebration is live, and hidden behind the same open windows
            // that hide the main panel.
            if (string.IsNullOrEmpty(catchText) || Time.time >= catchTextUntil) return;
            if (IsWindowOpen("InventoryGui") || IsWindowOpen("Menu") || IsWindowOpen("StoreGui") || IsWindowOpen("TextInput")) return;
            if (celebrationStyle == null) celebrationStyle = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter, fontSize = 29, fontStyle = FontStyle.BoldAndItalic, wordWrap = true, normal = { textColor = new Color(1f, 0.91f, 0.30f, 1f) } };
            // The last 0.8 seconds fade out. With 0.4 seconds left, alpha is 0.4/0.8 = 0.5, and it
            // stays 1 before that.
            float fade = Mathf.Clamp01((catchTextUntil - Time.time) / 0.8f); Color old = GUI.color; GUI.color = new Color(1f, 1f, 1f, fade);
            // The label is centred, 18% down the screen, at most 86% of screen width or 1050 px
            // wide, and at least 75 px tall.
            string text = "✦ " + catchText + " ✦"; float width = Mathf.Min(Screen.width * .86f, 1050f);
            float height = celebrationStyle.CalcHeight(new GUIContent(text), width);
            GUI.Label(new Rect((Screen.width - width) / 2f, Screen.height * .18f, width, Mathf.Max(75f, height + 12f)), text, celebrationStyle);
            GUI.color = old;
        }

        private float lastGuidePanelHeight = 300f;
        /// <summary>
        /// Runs several times per frame. Each call rebuilds styles if needed, picks one advice
        /// line, and handles drag events on any event type, but draws only on Repaint. Drawing
        /// moves a running y value down the panel, section by section.
        /// </summary>
        private void OnGUI()
        {
            if (!RodEquipped(out _)) return;
            DrawCatchCelebration();
            // Edit mode skips the open-window check so the panel stays draggable while menus are
            // open. The celebration above makes its own check.
            if (!editMode) { if (IsWindowOpen("InventoryGui") || IsWindowOpen("Menu") || IsWindowOpen("StoreGui") || IsWindowOpen("TextInput")) return; }
            float s = Mathf.Clamp(scale.Value, .6f, 2f);
            int titleSize = Mathf.Clamp(titleFont.Value, 12, 40); int rowSize = Mathf.Clamp(fishFont.Value, 12, 36);
            // Styles are rebuilt only when the clamped font sizes change. Every size derives from
            // the fish font rowSize, each clamped to its own range, so one setting keeps all rows in
            // proportion.
            if (headerStyle == null || headerStyle.fontSize != titleSize || rowStyle.fontSize != rowSize) { headerStyle = new GUIStyle(GUI.skin.label) { fontSize = titleSize, fontStyle = FontStyle.Bold, normal = { textColor = Color.white } }; rowStyle = new GUIStyle(GUI.skin.label) { fontSize = rowSize, wordWrap = true, normal = { textColor = Color.white } }; baitStyle = new GUIStyle(GUI.skin.label) { fontSize = rowSize, fontStyle = FontStyle.Bold, wordWrap = true }; iconStyle = new GUIStyle(GUI.skin.label) { fontSize = rowSize + 3, fontStyle = FontStyle.Bold }; spiritStyle = new GUIStyle(GUI.skin.label) { fontSize = Mathf.Clamp(rowSize + 3, 15, 40), fontStyle = FontStyle.BoldAndItalic, wordWrap = true, normal = { textColor = new Color(1f, 0.92f, .24f) } }; rangeStyle = new GUIStyle(GUI.skin.label) { fontSize = Mathf.Clamp(rowSize - 1, 12, 34), fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft, normal = { textColor = new Color(.5f, 1f, .6f) } }; actionStyle = new GUIStyle(GUI.skin.label) { fontSize = Mathf.Clamp(rowSize - 2, 13, 32), fontStyle = FontStyle.Bold, wordWrap = true, alignment = TextAnchor.MiddleLeft }; threatTitleStyle = new GUIStyle(GUI.skin.label) { fontSize = Mathf.Clamp(rowSize + 4, 17, 40), fontStyle = FontStyle.Bold, wordWrap = true, normal = { textColor = new Color(1f, .88f, .72f) } }; threatDetailStyle = new GUIStyle(GUI.skin.label) { fontSize = Mathf.Clamp(rowSize, 13, 36), fontStyle = FontStyle.Bold, wordWrap = true, normal = { textColor = Color.white } }; wildlifeCautionStyle = new GUIStyle(GUI.skin.label) { fontSize = Mathf.Clamp(rowSize - 2, 12, 30), fontStyle = FontStyle.Normal, wordWrap = true, normal = { textColor = new Color(1f, .83f, .55f) } }; }
            bool celebrating = Time.time < catchTextUntil && !string.IsNullOrEmpty(catchText);
            Entry seaTarget = ClosestSeaThreat();
            bool seaDanger = serpentNearby || bonemawNearby || seaTarget != null;
            string seaWarning = seaDanger ? SeaThreatMessage(seaTarget) : null;
            Entry target = PrimaryTarget(); string suitedBait = target == null ? null : target.bait; string alternatives = AlternativeBaits(target);
            // One index serves every advice array, so lines change together every VariationSeconds
            // (at least 8). Example: a 35 s cycle at Time.time 100 gives idx 2, which selects
            // SerpentAdvice[2 % 4].
            string advice; int idx = (int)(Time.time / Mathf.Max(8f, adviceCycle.Value));
            // Priority: Bonemaw, then serpent, then any other sea threat, then boat scouting, then
            // no fish, then unknown bait, then no bait equipped, then matching bait, and finally a
            // change-bait hint.
            if (bonemawNearby) advice = "BONEMAW! That monster can tear into your ship. Ready weapons and steer clear!";
            else if (serpentNearby) advice = SerpentAdvice[idx % SerpentAdvice.Length];
            else if (seaTarget != null) advice = "By Odin, " + seaTarget.name + " lurks nearby! Guard your ship, Viking, and prepare to turn away!";
            else if (boatMode) advice = scoutMessage ?? "Keep a sharp eye on the waves, Viking. The spirit watches with you.";
            else if (nearby.Count == 0) {
                if (wildlife.Count > 0 || seaAnimalsWildlife.Count > 0) {
                    string[] wildguide = { "By Odin, creatures stir in these waters. Keep your eyes keen!", "The sea has secrets beyond the hook, Viking. Watch the waves!", "I spy life beneath the surface. A watchful hunter finds the way." };
                    advice = wildguide[idx % wildguide.Length];
                } else { string[] quiet = { "Not a fin stirs near us. Shall we seek richer waters?", "The sea keeps its fish hidden today, Viking. Sail on!", "Patience, friend. Even Odin cannot summon fish to an empty shore." }; advice = quiet[idx % quiet.Length]; }
            }
            else if (string.IsNullOrEmpty(suitedBait)) { string[] unknown = { "Fish swim close, but their taste in bait is a mystery to me!", "I sense fish nearby, Viking. Let us learn what tempts them." }; advice = unknown[idx % unknown.Length]; }
            else if (string.IsNullOrWhiteSpace(selectedBait)) { string[] prepare = { "A hook without bait? Even Thor would struggle! Ready your " + suitedBait + ".", "The fish are waiting, Viking. Equip " + suitedBait + " and tempt your fortune!" }; advice = prepare[idx % prepare.Length]; }
            else if (BaitMatches(selectedBait, suitedBait)) { string[] matched = { "A fine choice of bait, Viking! Now let the sea decide our fortune.", "That bait suits our nearest quarry. Cast true, and may Odin smile!", "You've chosen wisely, friend. Let the fish come to us." }; advice = matched[idx % matched.Length]; }
            else { string[] changed = { "That bait may not tempt our nearest fish. Try " + suitedBait + ", Viking!", "The sea whispers of " + suitedBait + ". Change your bait and cast again!" }; advice = changed[idx % changed.Length]; }
            // A live catch message replaces the advice only on shore with no danger; threats and
            // scouting stay on screen.
            if (celebrating && !boatMode && !seaDanger) advice = catchText;
            // The previous matrix and depth are restored in finally, so any other IMGUI drawing
            // later in the frame is not scaled by this panel.
            Matrix4x4 matrix = GUI.matrix; int oldDepth = GUI.depth;
            try {
                GUI.depth = 0; GUI.matrix = Matrix4x4.Scale(new Vector3(s, s, 1));
                // Coordinates are divided by the scale because the matrix multiplies them back.
                // Example: savedX 800 at scale 2 gives left 400, drawn at 800 screen pixels.
                // Without a saved position, a 1920 px screen puts left at 1920 - 1297 = 623 px.
                float left = Mathf.Max(8f, ((savedX.Value >= 0 ? savedX.Value : (Screen.width - mapRightInset.Value))) / s); float top = Mathf.Max(8f, (savedY.Value >= 0 ? savedY.Value : topOffset.Value) / s);
                float width = Mathf.Clamp(panelWidth.Value, 280f, 850f); float titleHeight = titleSize + 12f;
                // The title row is the drag handle in edit mode.
                Rect box = new Rect(left, top, width, titleHeight + 8f);
                if (editMode) {
                    // A fixed-height outline marks the draggable area while editing; the title row
                    // inside it is the hit target.
                    GUI.Box(new Rect(left-5,top-5,width+10,170), "");
                    Event e=Event.current;
                    // Drag positions are clamped so the panel keeps an 8-unit margin at the top
                    // and left and stays inside the right edge. They are stored multiplied by the
                    // scale. Example: scale 1.5, pointer at x 300 and offset 20 give newLeft 280
                    // and savedX 420.
                    if (e.type == EventType.MouseDown && e.button == 0 && box.Contains(e.mousePosition)) { dragging=true; dragOffset=e.mousePosition-new Vector2(left,top); e.Use(); }
                    else if (e.type == EventType.MouseDrag && dragging && e.button == 0) { float newLeft=Mathf.Clamp(e.mousePosition.x-dragOffset.x,8f,Mathf.Max(8f,Screen.width/s-width)); float newTop=Mathf.Clamp(e.mousePosition.y-dragOffset.y,8f,Mathf.Max(8f,Screen.height/s-100f)); savedX.Value=newLeft*s; savedY.Value=newTop*s; e.Use(); }
                    else if (e.type == EventType.MouseUp && dragging && e.button == 0) { dragging=false; Config.Save(); e.Use(); }
                }
                // Everything below is drawn only on Repaint. Layout and input events never run the
                // height measurements, so lastGuidePanelHeight changes once per frame.
                if (Event.current.type == EventType.Repaint) {
                    if (darkBackdropEnabled.Value) {
                        Color oldColor = GUI.color;
                        GUI.color = new Color(.035f, .085f, .13f, Mathf.Clamp(darkBackdropOpacity.Value, .25f, .95f));
                        // The backdrop is drawn before the content that gives its height, so it
                        // uses the measurement stored at the end of the last repaint, with at
                        // least 160 units.
                        GUI.DrawTexture(new Rect(left - 12f, top - 8f, width + 24f, Mathf.Max(160f, lastGuidePanelHeight)), Texture2D.whiteTexture);
                        GUI.color = oldColor;
                    }
                    headerStyle.normal.textColor = new Color(1f, .84f, .52f);
                    GUI.Label(new Rect(left, top, 30f, titleHeight), "◆", headerStyle);
                    GUI.Label(new Rect(left + 28f, top, width - 28f, titleHeight), editMode ? "My Fishing Guide  [DRAG | F8 SAVE]" : boatMode ? "My Fishing Guide - FISH SCOUT" : "My Fishing Guide", headerStyle);
                    // Header must reserve exactly one header row first; the spirit speaks on the row below.
                    string spiritLine = "\"" + advice + "\"";
                    // The subheading's height is measured with the wrapping width, so a narrow
                    // panel that wraps it to two lines pushes the quote down.
                    float adviceRowHeight = Mathf.Max(24f, Mathf.Ceil(headerStyle.CalcHeight(new GUIContent("Tips from your Spirit Fishing Guide"), width - 8f)) + 4f);
                    float quoteHeight = Mathf.Max(38f, Mathf.Ceil(spiritStyle.CalcHeight(new GUIContent(spiritLine), width - 8f)) + 8f);
                    GUI.Label(new Rect(left, top + titleHeight, width, adviceRowHeight), "Tips from your Spirit Fishing Guide", headerStyle);
                    GUI.Label(new Rect(left, top + titleHeight + adviceRowHeight, width, quoteHeight + 6f), spiritLine, spiritStyle);
                    // Running y for every section below; each block adds its own height plus a
                    // gap.
                    float y = top + titleHeight + adviceRowHeight + quoteHeight + 14f;
                    if (showSeaThreatWarnings.Value && seaDanger) {
                        Color oldDanger = GUI.color; LogThreatHud("fishing guide");
                        if (seaTarget != null) {
                            // The title names the worst kind present: Bonemaw beats serpent, and
                            // serpent beats other predators. The box grows to fit the wrapped
                            // detail lines, with at least 72 units.
                            string threatTitle = bonemawNearby ? "DANGER - BONEMAW NEARBY" : (serpentNearby ? "DANGER - SEA SERPENT NEARBY" : "DANGER - MARINE PREDATORS"); float contentWidth = width - 24f; float threatTitleHeight = Mathf.Ceil(threatTitleStyle.CalcHeight(new GUIContent(threatTitle), contentWidth)) + 7f;
                            float detailHeight = Mathf.Ceil(threatDetailStyle.CalcHeight(new GUIContent(seaWarning), contentWidth)) + 10f;
                            float warningHeight = Mathf.Max(72f, threatTitleHeight + detailHeight + 18f);
                            GUI.color = new Color(.35f,.075f,.085f,.97f); GUI.DrawTexture(new Rect(left, y, width, warningHeight), Texture2D.whiteTexture); GUI.color = oldDanger;
                            GUI.Label(new Rect(left + 12f, y + 7f, contentWidth, threatTitleHeight), threatTitle, threatTitleStyle);
                            GUI.Label(new Rect(left + 12f, y + threatTitleHeight + 8f, contentWidth, detailHeight), seaWarning, threatDetailStyle); y += warningHeight + 12f;
                        }
                    }
                    // Bait recommendation only while there is no danger, no catch celebration and no boat scouting.
                    if (!seaDanger && !celebrating && target!=null && !boatMode) {
                        // The label and the colour on the next line come from the same three
                        // cases. No bait selected is amber "EQUIP", a match is green "READY", and
                        // a mismatch is orange "CHANGE".
                        string rec = string.IsNullOrWhiteSpace(selectedBait)?"EQUIP BAIT: "+suitedBait:(BaitMatches(selectedBait,suitedBait)?"BAIT READY: "+suitedBait:"CHANGE BAIT: "+suitedBait);
                        Color recColor = string.IsNullOrWhiteSpace(selectedBait)?new Color(1f,.84f,.35f):(BaitMatches(selectedBait,suitedBait)?new Color(.5f,1f,.55f):new Color(1f,.56f,.30f));
                        string alt = string.IsNullOrEmpty(alternatives)?null:"Other nearby fish may prefer: "+alternatives;
                        // A fresh smaller style is built on each repaint, copied from actionStyle
                        // so it follows the current font settings.
                        GUIStyle altStyle=new GUIStyle(actionStyle){fontSize=Mathf.Clamp(rowSize-5,11,28), fontStyle=FontStyle.Normal, wordWrap=true, alignment=TextAnchor.UpperLeft}; altStyle.normal.textColor=new Color(.5f,1f,.55f);
                        float actionHeight=Mathf.Max(30f,Mathf.Ceil(actionStyle.CalcHeight(new GUIContent(rec),width-22f))+10f);
                        float altHeight=alt==null?0f:Mathf.Max(20f,Mathf.Ceil(altStyle.CalcHeight(new GUIContent(alt),width-22f))+8f);
                        GUI.Box(new Rect(left,y,width,actionHeight+altHeight),""); actionStyle.normal.textColor=recColor;
                        GUI.Label(new Rect(left+11,y+3,width-22,actionHeight-5),rec,actionStyle);
                        if(alt!=null) GUI.Label(new Rect(left+11,y+actionHeight,width-22,altHeight),alt,altStyle);
                        y+=actionHeight+altHeight+9f;
                        // Distance and count come from the target chosen by PrimaryTarget, which
                        // can differ from the first row of the list below.
                        string nearestLine="Nearest: "+target.name+" ("+target.distance.ToString("0")+" m, x"+target.count+")";
                        float nearestHeight=Mathf.Ceil(rowStyle.CalcHeight(new GUIContent(nearestLine),width-8f))+7f;
                        GUI.Label(new Rect(left+3,y,width-8,nearestHeight),nearestLine,rowStyle); y+=nearestHeight+8f;
                    }
                    baitStyle.normal.textColor = Color.white; iconStyle.normal.textColor = Color.white;
                    // The section label shows the live radius and interval: boat range and boat
                    // scan seconds in scout mode, or the fixed 25 m on shore. Its height is at
                    // least the fish font size plus 12.
                    string heading = boatMode ? "Fish scouting (" + Mathf.Clamp(boatRange.Value,50f,300f).ToString("0") + " m; " + Mathf.Clamp(boatRefresh.Value,1f,15f).ToString("0") + "s scan)" : "Nearby fish (" + FishingRodRangeMeters.ToString("0") + " m)"; float headingHeight = Mathf.Ceil(baitStyle.CalcHeight(new GUIContent(heading), width)); headingHeight = Mathf.Max(headingHeight, rowSize + 12f); GUI.Label(new Rect(left,y,width,headingHeight),heading,baitStyle);
                    y += headingHeight + 12f;
                    int count = 0;
                    // Each fish takes two measured rows, name with count, bearing and distance,
                    // then bait, with a 40-unit minimum. A fish with no icon gets a diamond glyph
                    // in its place.
                    foreach (Entry e in nearby) { if (count>=Mathf.Max(1,maxRows.Value)) break; string eb=string.IsNullOrWhiteSpace(e.bait)?"Unknown bait":e.bait; float lineW=Mathf.Max(80f,width-48); float row1=Mathf.Max(rowSize+10f,Mathf.Ceil(rowStyle.CalcHeight(new GUIContent(e.name+"  × "+e.count+" - "+e.direction+" ("+e.distance.ToString("0")+"m)"),lineW))+8f); float row2=Mathf.Max(rowSize+10f,Mathf.Ceil(baitStyle.CalcHeight(new GUIContent("Bait: "+eb),lineW))+8f); float rowHeight=Mathf.Max(40f,row1+row2+12f); if(e.icon!=null){ DrawSprite(new Rect(left+2f,y+3,28f,28f),e.icon);} else GUI.Label(new Rect(left+2,y,28,30),"◆",iconStyle); rowStyle.normal.textColor=new Color(.55f,1,.55f); GUI.Label(new Rect(left+38f,y,lineW,row1),e.name+"  × "+e.count+" - "+e.direction+" ("+e.distance.ToString("0")+"m)",rowStyle); rowStyle.normal.textColor=Color.white; GUI.Label(new Rect(left+38f,y+row1+4,lineW,row2),"Bait: "+eb,baitStyle);
                        y+=rowHeight+5;
                        // The rod-range badge appears only in boat mode, because on shore every
                        // listed fish is already within 25 m.
                        if (boatMode && e.distance <= FishingRodRangeMeters) { string inRange="WITHIN FISHING ROD RANGE"; float rangeHeight=Mathf.Max(28f,Mathf.Ceil(rangeStyle.CalcHeight(new GUIContent(inRange),lineW))+8f); GUI.Box(new Rect(left+36f,y,width-40f,rangeHeight),""); GUI.Label(new Rect(left+46f,y+2f,width-56f,rangeHeight-3f),inRange,rangeStyle); y+=rangeHeight+5f; }
                        y += 5; count++;
                    }
                    // Shown when no row was drawn, which also covers a missing Fish type.
                    if (count==0) { float none=Mathf.Max(rowSize+12f,Mathf.Ceil(rowStyle.CalcHeight(new GUIContent("No rod-catchable fish detected"),width-5))+8f); GUI.Label(new Rect(left+3,y,width-5,none),"No rod-catchable fish detected",rowStyle); y+=none+10; }
                    if (wildlife.Count>0) {
                        string header = "RtDOcean wildlife"; baitStyle.normal.textColor = new Color(1f, .78f, .42f);
                        float headerHeight = Mathf.Ceil(baitStyle.CalcHeight(new GUIContent(header), width)) + 12f;
                        GUI.Label(new Rect(left, y, width, headerHeight), header, baitStyle);
                        y += headerHeight + 6f; baitStyle.normal.textColor = Color.white; int shown=0;
                        foreach (Entry creature in wildlife) {
                            if (shown++>=Mathf.Max(1,maxRows.Value)) break;
                            string line = creature.name + "  × " + creature.count + "  - " + creature.distance.ToString("0") + " m" + (string.IsNullOrEmpty(creature.direction)?"":" "+creature.direction);
                            float lineHeight=Mathf.Ceil(rowStyle.CalcHeight(new GUIContent(line),width-12f))+10f;
                            // Rows whose display name is in SeaThreatNames turn red and other
                            // creatures light blue, matching the threats merged by
                            // ClosestSeaThreat.
                            rowStyle.normal.textColor = SeaThreatNames.Contains(creature.name) ? new Color(1f, .52f, .42f) : new Color(.55f, .85f, 1f); GUI.Label(new Rect(left + 4f, y, width - 12f, lineHeight), line, rowStyle); rowStyle.normal.textColor = Color.white; y += lineHeight + 5f;
                        }
                    }
                    if (seaAnimalsWildlife.Count>0) {
                        string header="SeaAnimals wildlife"; baitStyle.normal.textColor=new Color(.55f,.85f,1f);
                        float headerHeight=Mathf.Ceil(baitStyle.CalcHeight(new GUIContent(header),width))+12f;
                        GUI.Label(new Rect(left,y,width,headerHeight),header,baitStyle); y+=headerHeight+6f; baitStyle.normal.textColor=Color.white; int shown=0;
                        foreach (Entry animal in seaAnimalsWildlife) {
                            if (shown++>=Mathf.Max(1,maxRows.Value)) break;
                            string line=animal.name+"  × "+animal.count+"  - "+animal.distance.ToString("0")+" m"+(string.IsNullOrEmpty(animal.direction)?"":" "+animal.direction);
                            float lineHeight=Mathf.Ceil(rowStyle.CalcHeight(new GUIContent(line),width-12f))+10f;
                            // A sighting is red when any threat entry shares its display name. So
                            // a tamed creature shows red if an untamed one of the same species is
                            // in range.
                            rowStyle.normal.textColor=seaAnimalsThreats.Any(t => string.Equals(t.name, animal.name, StringComparison.OrdinalIgnoreCase)) ? new Color(1f,.52f,.42f) : new Color(.55f,.85f,1f);
                            GUI.Label(new Rect(left+4f,y,width-12f,lineHeight),line,rowStyle); rowStyle.normal.textColor=Color.white; y+=lineHeight+5f;
                        }
                    }
                    // The backdrop uses this height on the next repaint.
                    lastGuidePanelHeight = Mathf.Max(160f, y - top + 14f);
                }
            } finally { GUI.matrix = matrix; GUI.depth = oldDepth; }
        }

        // Detects a new catchable fish item in the inventory once a catch has completed.
        private void CheckNewCatches()
        {
            // Reaches the local player's inventory by reflection. Without an inventory the
            // baseline is discarded, so the first readable snapshot afterwards is not mistaken for
            // a catch.
            try {
                Type playerType=AccessType("Player"); object player=playerType?.GetField("m_localPlayer",Flags|BindingFlags.Static)?.GetValue(null); object inv=playerType?.GetMethod("GetInventory",Flags,null,Type.EmptyTypes,null)?.Invoke(player,null);
                IEnumerable items=Member(inv,"m_inventory") as IEnumerable;
                if (items==null) { catchBaselineReady=false; return; }
                var current=new Dictionary<string,int>();
                foreach (object item in items) {
                    // Bait items and anything else that is not a fish are skipped, so buying or
                    // using bait never triggers a celebration.
                    if (!IsCatchableFishItem(item)) continue;
                    string n=ItemName(item); if (string.IsNullOrEmpty(n)) continue;
                    // Counts are summed over stacks by name; an item without an int m_stack counts
                    // as one.
                    object stack=Member(item,"m_stack"); int amount = stack is int ? (int)stack : 1;
                    current[n]=(current.ContainsKey(n)?current[n]:0)+amount;
                }
                if (catchBaselineReady) {
                    foreach (var kv in current) {
                        int old; lastFishCounts.TryGetValue(kv.Key,out old);
                        // Only a rise counts. Example: the baseline has Perch 2; the next scan
                        // sees Perch 3, which celebrates, while Perch dropping to 1 after eating
                        // does not. A new species has an old count of 0, so its first fish counts
                        // too.
                        if (kv.Value>old) {
                            // The message lasts CatchMessageSeconds (1-30) and the saying index moves
                            // on, so consecutive catches get different lines.
                            catchText=CatchSayings[catchSayingsIndex%CatchSayings.Length]; catchSayingsIndex++; catchTextUntil=Time.time+Mathf.Clamp(catchDuration.Value, 1f, 30f);
                            Logger.LogInfo("Fish added to inventory: "+kv.Key+"; showing catch advice.");
                            if (audioEnabled.Value && audioOneShot != null && catchClip != null) {
                                audioOneShot.PlayOneShot(catchClip, 0.7f);
                                if (audioDiagnostics.Value) Logger.LogInfo("Fishing audio: inventory fish Viking horn-and-drum fanfare played (auto-catch compatible).");
                            }
                            // One celebration and one fanfare per scan, even if several species
                            // rose at once.
                            break;
                        }
                    }
                }
                // The snapshot is replaced every tick, so each catch is compared against the
                // previous tick only and is celebrated once.
                lastFishCounts.Clear();
                foreach (var kv in current) lastFishCounts[kv.Key]=kv.Value;
                catchBaselineReady=true;
            } catch (Exception e) { Logger.LogDebug("Catch inventory check: "+e.Message); }
        }
        /// <summary>
        /// The unlock is applied again after every Update, so the mouse stays free during edit mode
        /// even if game code locks the cursor again during the frame.
        /// </summary>
        private void LateUpdate() { if (editMode) { Cursor.lockState=CursorLockMode.None; Cursor.visible=true; } }
        /// <summary>
        /// Removes only this plugin's audio patches, drops the static bridge only if it still
        /// points here, and destroys the clips built at runtime.
        /// </summary>
        private void OnDestroy() { if (audioHarmony != null) audioHarmony.UnpatchSelf(); if (audioInstance == this) audioInstance = null; if (biteClip != null) Destroy(biteClip); if (splashClip != null) Destroy(splashClip); if (hookClip != null) Destroy(hookClip); if (catchClip != null) Destroy(catchClip); }
        /// <summary>
        /// Leaving edit mode on disable hands the cursor back to the game and saves the dragged
        /// position.
        /// </summary>
        private void OnDisable() { if (editMode) EndEditMode(); }
        /// <summary>
        /// The cursor is restored only if edit mode captured it, and the config is saved on every
        /// exit path.
        /// </summary>
        private void EndEditMode() { editMode=false; dragging=false; if (guideOwnsCursor) { Cursor.lockState=oldCursorLock; Cursor.visible=oldCursorVisible; guideOwnsCursor=false; } Config.Save(); }

        private static Color BaitColor(string bait) {
            string b = (bait ?? "").ToLowerInvariant();
            if (b.Contains("heavy")) return new Color(.36f,.73f,1f); if (b.Contains("misty")) return new Color(.79f,.62f,1f);
            if (b.Contains("hot")) return new Color(1f,.53f,.27f); if (b.Contains("frost") || b.Contains("cold")) return new Color(.55f,.94f,1f);
            if (b.Contains("sticky") || b.Contains("stingy")) return new Color(1f,.76f,.35f); if (b.Contains("moss") || b.Contains("bait")) return new Color(.64f,.85f,.48f);
            return new Color(.87f,.81f,.66f);
        }
        private Sprite FindBaitIcon(string bait) {
            if (bait==lastIconBait) return cachedBaitIcon; lastIconBait=bait; cachedBaitIcon=null;
            if (string.IsNullOrWhiteSpace(bait)) return null;
            try {
                object db = AccessType("ObjectDB")?.GetField("instance",Flags|BindingFlags.Static)?.GetValue(null);
                IEnumerable items=Member(db,"m_items") as IEnumerable; if (items==null) return null;
                foreach (object o in items) { GameObject go=o as GameObject; if (go==null) continue; Type drop=AccessType("ItemDrop"); if (drop==null) break; object c=go.GetComponent(drop); if (c==null) continue;
                    object data=Member(c,"m_itemData"); if (!string.Equals(ItemName(data),bait,StringComparison.OrdinalIgnoreCase)) continue;
                    Sprite[] icons=Member(Member(data,"m_shared"),"m_icons") as Sprite[]; if (icons==null || icons.Length==0) break; cachedBaitIcon=icons[0]; break; }
            } catch {}
            return cachedBaitIcon;
        }
        /// <summary>
        /// First looks for an item-drop component on the fish object itself. Otherwise it scans the
        /// object database for an item whose localized name equals the fish name or whose prefab
        /// name equals the fish object's name. It returns null when nothing matches, and OnGUI then
        /// draws a diamond.
        /// </summary>
        private Sprite FindFishIcon(Component fish, string fishName) {
            try {
                Type drop=AccessType("ItemDrop"); if (drop!=null) { Sprite direct=IconFromItemDrop(fish.GetComponent(drop)); if (direct!=null) return direct; }
                object db = AccessType("ObjectDB")?.GetField("instance",Flags|BindingFlags.Static)?.GetValue(null);
                IEnumerable items=Member(db,"m_items") as IEnumerable; if (items==null || drop==null) return null;
                string n=fish.gameObject.name.Replace("(Clone)","").Trim();
                foreach (object o in items) { GameObject go=o as GameObject; if (go==null) continue; object c=go.GetComponent(drop); if (c==null) continue; if (string.Equals(ItemName(Member(c,"m_itemData")),fishName,StringComparison.OrdinalIgnoreCase)||string.Equals(go.name,n,StringComparison.OrdinalIgnoreCase)) { Sprite s=IconFromItemDrop(c); if (s!=null) return s; } }
            } catch {}
            return null;
        }
        /// <summary>
        /// Follows m_itemData, then m_shared, then m_icons, taking the first icon. Any missing link
        /// gives null through Member.
        /// </summary>
        private static Sprite IconFromItemDrop(object drop) { Sprite[] icons=Member(Member(Member(drop,"m_itemData"),"m_shared"),"m_icons") as Sprite[]; return (icons!=null && icons.Length>0)?icons[0]:null; }
        private static void DrawSprite(Rect bounds,Sprite sprite) {
            if (sprite==null || sprite.texture==null) return;
            // Converts the sprite's pixel rect to normalized texture coordinates so only that
            // region of an atlas is drawn. Example: a 64×64 sprite at (128, 0) in a 512×512
            // texture gives (0.25, 0, 0.125, 0.125).
            Rect r=sprite.textureRect; Rect tc=new Rect(r.x/sprite.texture.width,r.y/sprite.texture.height,r.width/sprite.texture.width,r.height/sprite.texture.height);
            GUI.DrawTextureWithTexCoords(bounds,sprite.texture,tc);
        }
        /// <summary>
        /// Tries GetStandingOnShip, then GetControlledShip, then the m_standingOnShip or m_ship
        /// member, then walks up the player's parents looking for a Ship component. The first hit
        /// wins, and any failure gives null, which means not aboard.
        /// </summary>
        private static Transform GetPlayerShip() { try { Type pt=AccessType("Player"); object player=pt?.GetField("m_localPlayer",Flags|BindingFlags.Static)?.GetValue(null); Component playerComponent=player as Component; if (playerComponent==null) return null; foreach (string name in new[]{"GetStandingOnShip","GetControlledShip"}){object getShip=pt.GetMethod(name,Flags,null,Type.EmptyTypes,null)?.Invoke(player,null);Component c=getShip as Component;if(c!=null)return c.transform;GameObject go=getShip as GameObject;if(go!=null)return go.transform;} Component ch=Member(player,"m_standingOnShip","m_ship") as Component; if (ch!=null) return ch.transform; Type shipType=AccessType("Ship"); if (shipType!=null) for (Transform t=playerComponent.transform;t!=null;t=t.parent){Component s=t.GetComponent(shipType); if(s!=null)return s.transform;} } catch { } return null; }
        /// <summary>
        /// Boat mode depends on anyone steering the ship, not only the local player, so a passenger
        /// also gets the scout view while a crewmate steers.
        /// </summary>
        private static bool HelmOccupied(Transform ship) {
            if (ship == null) return false;
            try {
                Type playerType = AccessType("Player"); if (playerType == null) return false;
                object players = playerType.GetField("s_players", Flags|BindingFlags.Static)?.GetValue(null); if (!(players is IEnumerable)) return false;
                // Count only a player actually controlling this ship, either directly or through its ship controls.
                foreach (object p in (IEnumerable)players) {
                    if (p == null) continue;
                    object controlled = playerType.GetMethod("GetControlledShip", Flags, null, Type.EmptyTypes, null)?.Invoke(p, null);
                    if (SameShip(controlled, ship)) return true;
                    object doodad = playerType.GetMethod("GetDoodadController", Flags, null, Type.EmptyTypes, null)?.Invoke(p, null);
                    Component dc = doodad as Component;
                    // Ship controls are matched by type name, and the ship is the nearest Ship
                    // above them. That covers a helm reached through the doodad controller instead
                    // of GetControlledShip.
                    if (dc != null && dc.GetType().Name.IndexOf("ShipControll", StringComparison.OrdinalIgnoreCase) >= 0 && AccessType("Ship") != null) {
                        Component s = dc.GetComponentInParent(AccessType("Ship"));
                        if (s != null && SameShip(s, ship)) return true;
                    }
                }
            } catch { }
            return false;
        }
        private static bool SameShip(object candidate, Transform ship) {
            GameObject go = candidate as GameObject;
            // A child object of the ship counts as the same ship, so a helm or deck part returned
            // by a game method still matches.
            if (go != null) return go.transform == ship || go.transform.IsChildOf(ship);
            Component c = candidate as Component;
            return c != null && (c.transform == ship || c.transform.IsChildOf(ship));
        }
        /// <summary>
        /// Returns the angle from the reference's forward axis in eight 45° sectors. Example: a
        /// fish straight to the right is 90°, (90+360+22.5)/45 = 10.5, floor 10 % 8 = 2, "→
        /// Starboard". At -30°, 352.5/45 ≈ 7.8 gives 7, "↖ Port Bow". Under 1 m away is
        /// "alongside".
        /// </summary>
        private static string BoatBearing(Transform ship, Vector3 fishPosition) { Transform reference=ship; if (reference==null) { Component player=AccessType("Player")?.GetField("m_localPlayer",Flags|BindingFlags.Static)?.GetValue(null) as Component; if (player!=null) reference=player.transform; } if (reference==null) return "nearby"; Vector3 offset=fishPosition-reference.position; offset.y=0; if (offset.sqrMagnitude < 1f) return "alongside"; Vector3 forward=reference.forward; forward.y=0; Vector3 right=reference.right; right.y=0; float angle=Mathf.Atan2(Vector3.Dot(right.normalized,offset),Vector3.Dot(forward.normalized,offset))*Mathf.Rad2Deg; int sector=Mathf.FloorToInt((angle+360+22.5f)/45f)%8; return new [] {"↑ Ahead","↗ Starboard Bow","→ Starboard","↘ Starboard Aft","↓ Astern","↙ Port Aft","← Port","↖ Port Bow"}[sector]; }
        private void UpdateScoutMessage() {
            // Fish and both wildlife lists count toward the minimum, so a pod of wildlife alone
            // can trigger an announcement.
            int totalFish = nearby.Sum(f=>f.count)+wildlife.Sum(f=>f.count)+seaAnimalsWildlife.Sum(f=>f.count);
            int minimum = Mathf.Clamp(boatMinFish.Value, 1, 10);
            if (totalFish < minimum) { scoutMessage="The waters are quiet, Viking. I'll keep watch for fish and wildlife."; lastScoutKey=null; return; }
            Entry closest = nearby.Concat(wildlife).Concat(seaAnimalsWildlife).OrderBy(f=>f.distance).FirstOrDefault();
            if (closest == null) return;
            string direction = closest.direction ?? "nearby";
            // Counts are bucketed by three, so small changes do not make a new announcement.
            // Example: 7 or 8 fish both give bucket 2, and 9 gives 3. A new key still waits out
            // MessageCooldownSeconds.
            string key = closest.name + ":" + direction + ":" + (totalFish / 3);
            if (key != lastScoutKey && Time.time - lastScoutAnnouncement >= Mathf.Clamp(boatAlertCooldown.Value,15f,180f)) {
                // Wildlife gets a helmsman warning. A fish within 25 m gets the rod-range note; a
                // farther fish gets advice to steer toward it.
                scoutMessage = "By Odin! " + closest.name + " " + direction + ", " + closest.distance.ToString("0") + (wildlife.Contains(closest)||seaAnimalsWildlife.Contains(closest)?" m away. Tell the helmsman: wildlife ahead!":" m away" + (closest.distance <= FishingRodRangeMeters ? " - Within Fishing Rod Range!" : ". Tell the helmsman to steer toward the fish!"));
                lastScoutKey = key; lastScoutAnnouncement = Time.time;
            }
            // Gives a default line when fish are present but no announcement has been made yet.
            if (string.IsNullOrEmpty(scoutMessage)) scoutMessage="Keep your eyes on the waves, Viking. The spirit watches for fish.";
        }
        /// <summary>
        /// The player's position is written whenever the player exists, even when no rod is held.
        /// Both getters are tried so either game API finds the rod.
        /// </summary>
        private static bool RodEquipped(out Vector3 playerPos)
        {
            playerPos = Vector3.zero;
            try
            {
                Type pt = AccessType("Player");
                if (pt == null) return false;
                object player = pt.GetField("m_localPlayer", Flags | BindingFlags.Static)?.GetValue(null);
                Component c = player as Component;
                if (c == null) return false;
                playerPos = c.transform.position;
                foreach (string methodName in new[] { "GetRightItem", "GetCurrentWeapon" })
                {
                    MethodInfo getter = pt.GetMethod(methodName, Flags, null, Type.EmptyTypes, null);
                    if (getter == null) continue;
                    object item = getter.Invoke(player, null);
                    if (item == null) continue;
                    string name = ItemName(item) ?? "";
                    string dropName = Member(Member(item, "m_dropPrefab"), "name") as string ?? "";
                    // Either the localized name containing "fishing rod" or the drop prefab name
                    // containing "FishingRod" counts as a rod.
                    if (name.IndexOf("fishing rod", StringComparison.OrdinalIgnoreCase) >= 0 || dropName.IndexOf("FishingRod", StringComparison.OrdinalIgnoreCase) >= 0)
                        return true;
                }
            }
            catch { }
            return false;
        }
        private static string BaitFor(object fish)
        {
            // Member names are tried in order, and the first that gives any bait name wins.
            // Collection elements are unwrapped through their nested members, deduplicated and
            // joined with ", ". Example: two entries give "Heavy Fishing Bait, Fishing Bait",
            // which BaitMatches splits again.
            foreach (string n in new[] { "m_baits", "m_bait", "m_baitItem", "m_requiredBait", "m_baitItems" })
            {
                object value = Member(fish, n); if (value == null) continue;
                var names = new List<string>();
                if (value is IEnumerable baits && !(value is string)) {
                    foreach (object bait in baits) { string bn=ItemName(Member(bait,"m_bait","m_item","m_itemData","m_baitItem") ?? bait); if (!string.IsNullOrWhiteSpace(bn) && !names.Contains(bn)) names.Add(bn); }
                } else { string bn=ItemName(value); if (!string.IsNullOrWhiteSpace(bn)) names.Add(bn); }
                if (names.Count>0) return string.Join(", ",names);
            }
            // Other code compares against this exact literal to tell unresolved bait apart.
            return "Unknown";
        }
        /// <summary>
        /// Items with "bait" in their name are never fish. An item whose drop prefab carries the
        /// Fish component is a fish; otherwise only the listed localized names count.
        /// </summary>
        private static bool IsCatchableFishItem(object item) {
            string n = ItemName(item) ?? "";
            if (n.IndexOf("bait", StringComparison.OrdinalIgnoreCase) >= 0) return false;
            GameObject drop = Member(item, "m_dropPrefab") as GameObject;
            if (drop != null) {
                Type fish = AccessType("Fish"); if (fish != null && drop.GetComponent(fish) != null) return true;
            }
            foreach (string known in new[] { "Perch","Pike","Tuna","Coral Cod","Pufferfish","Anglerfish","Giant Herring","Trollfish","Grouper","Magmafish","Northern Salmon","Tetra","Misty Fish","Mistyfish" })
                if (string.Equals(n,known,StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }
        private static string ItemName(object item)
        {
            if (item == null) return null;
            // Prefers the shared item name, localized. Otherwise it recurses into m_itemData (the
            // identity check stops self-recursion), and finally uses the component's GameObject
            // name without the clone suffix.
            string n = Member(Member(item, "m_shared"), "m_name") as string; if (!string.IsNullOrEmpty(n)) return Localize(n);
            object data = Member(item, "m_itemData"); if (data != null && data != item) return ItemName(data);
            Component c = item as Component; return c != null ? c.gameObject.name.Replace("(Clone)", "") : null;
        }
        private static string Localize(string value) {
            if (string.IsNullOrEmpty(value)) return value;
            // If the localization type, instance or method is missing, or the call throws, the raw
            // key is returned unchanged.
            try { Type locType=AccessType("Localization"); object inst=locType.GetProperty("instance",BindingFlags.Static|BindingFlags.Public)?.GetValue(null,null)??locType.GetField("instance",BindingFlags.Static|BindingFlags.Public)?.GetValue(null);
                MethodInfo localize=locType.GetMethod("Localize",new[]{typeof(string)}); if(inst!=null&&localize!=null) return (string)localize.Invoke(inst,new object[]{value}); } catch {}
            return value;
        }
        private static object Member(object obj, params string[] names)
        {
            // Names are tried in order, fields before properties. The first name that exists
            // decides, even when its value is null, and later names are not tried; an indexed
            // property is skipped.
            if (obj == null) return null; Type t = obj.GetType();
            foreach (string name in names)
            {
                try {
                    FieldInfo f = t.GetField(name, Flags); if (f != null) return f.GetValue(obj);
                    PropertyInfo p = t.GetProperty(name, Flags); if (p != null && p.GetIndexParameters().Length == 0) return p.GetValue(obj, null);
                } catch { }
            }
            return null;
        }
        /// <summary>
        /// Returns the first loaded assembly that holds a type with this full name, with no
        /// namespace. A type that is not loaded yet gives null, so callers retry on later frames.
        /// </summary>
        private static Type AccessType(string name) { foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) { Type t=a.GetType(name,false); if (t!=null) return t; } return null; }
        /// <summary>
        /// Shared row record for fish, wildlife and threats. bait is null for creatures, icon is
        /// set only for fish, count stays 0 on threat entries, and direction is a BoatBearing
        /// string.
        /// </summary>
        private class Entry { public string name, bait; public float distance; public Sprite icon; public int count; public string direction; }

        // ---------- Fishing audio ----------
        private static AudioClip MakeAudio(string name, float seconds, int rate, Func<float,float> wave)
        {
            // The clip is mono, seconds times rate samples long; the 0.28 second bite at 44100 Hz
            // is about 12,348 samples. Each sample is the wave at time i/rate, clamped to ±1.
            int length=(int)(seconds*rate); float[] data=new float[length];
            for(int i=0;i<length;i++) data[i]=Mathf.Clamp(wave((float)i/rate),-1f,1f);
            AudioClip clip=AudioClip.Create(name,length,1,rate,false);
            // SetData is reached by reflection with its two-argument signature. If it cannot be
            // found this throws, and Awake turns the failure into a warning with audio disabled.
            MethodInfo set=typeof(AudioClip).GetMethod("SetData",new[]{typeof(float[]),typeof(int)});
            if(set==null) throw new MissingMethodException("AudioClip.SetData(float[], int) is unavailable.");
            set.Invoke(clip,new object[]{data,0});
            return clip;
        }
        /// <summary>
        /// Deterministic pseudo-noise in [-1, 1), held constant over each 1/19000-second step;
        /// different seeds give different sequences for the same t.
        /// </summary>
        private static float Noise(float t,int seed){double v=Math.Sin((Math.Floor(t*19000f)+seed)*12.9898)*43758.5453;return (float)((v-Math.Floor(v))*2-1);}
        /// <summary>
        /// Three tests in order. A non-null float reference on the player decides by identity;
        /// otherwise an owner reference on the float; otherwise matching owner and player id
        /// values. With none of these it returns false.
        /// </summary>
        private static bool LocalFloat(object fishingFloat)
        {
            if(fishingFloat==null) return false;
            object local=AccessType("Player")?.GetField("m_localPlayer",Flags|BindingFlags.Static)?.GetValue(null);
            if(local==null) return false;
            object playerFloat=Member(local,"m_fishingFloat","m_fishingBobber","m_fishingFloatInstance");
            if(playerFloat!=null) return playerFloat==fishingFloat;
            object owner=Member(fishingFloat,"m_owner","m_player","m_ownerPlayer","m_ownerCharacter");
            if(owner!=null) return owner==local;
            object floatId=Member(fishingFloat,"m_ownerID","m_ownerId"), playerId=Member(local,"m_playerID","m_playerId");
            return floatId!=null && playerId!=null && floatId.Equals(playerId);
        }
        static void OnNibble(object __instance)
        {
            Plugin p=audioInstance;
            if(p==null || !p.audioEnabled.Value) return;
            bool local=LocalFloat(__instance);
            // Diagnostics record whether the float matched and whether the player holds any float
            // reference, to show which ownership path applies.
            if(p.audioDiagnostics.Value) p.Logger.LogInfo("Fishing audio: RPC_Nibble invoked; local float="+local+"; player float="+(Member(AccessType("Player")?.GetField("m_localPlayer",Flags|BindingFlags.Static)?.GetValue(null),"m_fishingFloat","m_fishingBobber","m_fishingFloatInstance")!=null)+".");
            // Fallback when the float cannot be tied to the local player: accept a bobber within rod range.
            if(!local)
            {
                Component comp=__instance as Component, localComp=AccessType("Player")?.GetField("m_localPlayer",Flags|BindingFlags.Static)?.GetValue(null) as Component;
                // The fallback accepts any float within 25 m of the local player, so a nearby
                // float belonging to someone else can also sound.
                local=comp!=null && localComp!=null && Vector3.Distance(comp.transform.position,localComp.transform.position)<FishingRodRangeMeters;
                if(local && p.audioDiagnostics.Value) p.Logger.LogInfo("Fishing audio: nearby bobber fallback accepted (ComfyFishing compatibility candidate).");
            }
            if(!local) return;
            // Bites closer than 0.65 seconds apart play only once.
            if(Time.time-p.lastBiteAt<0.65f) return;
            p.lastBiteAt=Time.time;
            if(p.audioOneShot!=null&&p.biteClip!=null) p.audioOneShot.PlayOneShot(p.biteClip,p.biteVolume.Value);
        }
        static void OnEscaping(object __instance,bool __result)
        {
            Plugin p=audioInstance;
            // Only a true result from IsEscaping matters, and a result of false does nothing.
            if(p==null || !p.audioEnabled.Value || !__result) return;
            Type floatType=AccessType("FishingFloat"); if(floatType==null) return;
            object list=null;
            // Uses the first static field on FishingFloat whose type is a collection and whose
            // value is not null as the list of live floats.
            foreach(FieldInfo f in floatType.GetFields(Flags|BindingFlags.Static)) if(typeof(IEnumerable).IsAssignableFrom(f.FieldType)) {list=f.GetValue(null);if(list!=null)break;}
            IEnumerable floats=list as IEnumerable; if(floats==null) {
                if(p.audioDiagnostics.Value&&!p.loggedMissingLocalFloat) { p.loggedMissingLocalFloat=true; p.Logger.LogWarning("Fishing audio: no static FishingFloat collection; using instance probe for hooked fish instead."); }
                return;
            }
            foreach(object current in floats)
            {
                if(!LocalFloat(current)) continue;
                // The struggle counts only when the local player's float is hooked to the very
                // fish whose IsEscaping just ran.
                object hooked=Member(current,"m_fish","m_hookedFish"); if (hooked != __instance) continue;
                p.lastFightAt=Time.time;
                // The splash plays only when the fish starts struggling, and at most once every
                // 0.8 seconds. Every struggle report refreshes lastFightAt, which
                // UpdateFishingAudio uses to let fighting lapse.
                if(!p.fighting && Time.time-p.lastSplashAt>0.8f) { p.lastSplashAt=Time.time; if(p.audioOneShot!=null&&p.splashClip!=null)p.audioOneShot.PlayOneShot(p.splashClip,p.splashVolume.Value); }
                p.fighting=true; break;
            }
        }

        /// <summary>
        /// A polling path for the same struggle cue as OnEscaping. It calls IsEscaping on the local
        /// float's hooked fish and stops at the first fish that is escaping.
        /// </summary>
        private void ProbeHookedFish()
        {
            if (!audioEnabled.Value || Time.time < nextAudioProbe) return; nextAudioProbe = Time.time + StruggleProbeInterval;
            try {
                Type floatType=AccessType("FishingFloat"); if(floatType==null) return;
                foreach(UnityEngine.Object current in FindObjectsOfType(floatType)) {
                    if(!LocalFloat(current)) continue;
                    object hooked=Member(current,"m_fish","m_hookedFish"); if(hooked==null) continue;
                    bool escaping=false;
                    MethodInfo probe=hooked.GetType().GetMethod("IsEscaping",Flags,null,Type.EmptyTypes,null);
                    if(probe!=null) {
                        object probeResult=probe.Invoke(hooked,null);
                        escaping=probeResult is bool && (bool)probeResult;
                    }
                    if(escaping) {
                        lastFightAt=Time.time;
                        if(!fighting&&Time.time-lastSplashAt>0.8f) {
                            lastSplashAt=Time.time;
                            if (audioDiagnostics.Value) Logger.LogInfo("Fishing audio: local hooked fish struggling; splash and tension starting.");
                            if(audioOneShot!=null&&splashClip!=null) audioOneShot.PlayOneShot(splashClip,splashVolume.Value);
                        }
                        fighting=true; break;
                    }
                }
            } catch(Exception ex){ if(audioDiagnostics.Value && Time.time-lastAudioErrorAt>15f){ lastAudioErrorAt=Time.time; Logger.LogWarning("Fishing audio probe: "+ex.Message); } }
        }

        private void DetectHookAndReel()
        {
            try {
                Component player=AccessType("Player")?.GetField("m_localPlayer",Flags|BindingFlags.Static)?.GetValue(null) as Component; Type floatType=AccessType("FishingFloat");
                if(player==null||floatType==null) { trackedHookedFish=null; return; }
                // A float counts as the player's if LocalFloat says so, or if a bite played in the
                // last 12 seconds. The nearest one within 25 m is chosen.
                object localFloat=null; float bestDistance=float.MaxValue; bool castRecent=Time.time-lastBiteAt<12f;
                foreach(UnityEngine.Object o in FindObjectsOfType(floatType)) {
                    Component c=o as Component; if(c==null) continue; float d=Vector3.Distance(player.transform.position,c.transform.position); if(d>FishingRodRangeMeters) continue;
                    if((LocalFloat(o)||castRecent) && d<bestDistance) {localFloat=o;bestDistance=d;}
                }
                if(localFloat==null) { trackedHookedFish=null; return; }
                object hooked=Member(localFloat,"m_fish","m_hookedFish");
                // The hook sound plays when a different non-null fish appears on the float, at
                // most once every 0.7 seconds, at the bite volume. A fish that stays hooked does
                // not replay it.
                if(hooked!=null && hooked!=trackedHookedFish && Time.time-lastHookAt>0.7f) {
                    lastHookAt=Time.time;
                    if(audioEnabled.Value&&audioOneShot!=null&&hookClip!=null) audioOneShot.PlayOneShot(hookClip,biteVolume.Value);
                    if(audioDiagnostics.Value)Logger.LogInfo("Fishing audio: hooked fish observed; hook confirmation played.");
                }
                // Updated even when the sound is skipped, so the same fish never plays twice and
                // an empty float clears the tracking.
                trackedHookedFish=hooked;
            } catch(Exception ex){if(audioDiagnostics.Value&&Time.time-lastAudioErrorAt>15f){lastAudioErrorAt=Time.time;Logger.LogWarning("Fishing audio cast probe: "+ex.Message);}}
        }

        private void UpdateFishingAudio(bool hasRod)
        {
            // Without the setting or the rod, hook tracking and the fight state are dropped, so
            // taking the rod out again starts fresh.
            if(audioEnabled==null||!audioEnabled.Value||!hasRod) {trackedHookedFish=null;fighting=false;return;}
            if(Time.time>=nextHookProbe) {nextHookProbe=Time.time+HookProbeInterval;DetectHookAndReel();}
            ProbeHookedFish();
            // The fighting flag lapses 0.35 seconds after the last struggle report, which lets the
            // next struggle play a splash again.
            if(Time.time-lastFightAt>=0.35f) fighting=false;
        }
    }
}
