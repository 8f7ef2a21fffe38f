/*
 * Sets up a BepInEx plugin that lets users blacklist enemies from triggering danger audio and
 * loads custom WAV clips for danger and dead-body audio. Awake binds the audio settings and one
 * blacklist entry per default enemy, applies every Harmony patch in the assembly, and starts a
 * coroutine that fills two static clip lists from folders next to the plugin DLL. When
 * LethalConfig is installed, the settings, the blacklist entries that already exist, and two
 * folder-opening buttons are shown in its UI. Name helpers turn an enemy's internal name into the
 * display name used as a blacklist key.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;

// LethalConfig UI Imports
using LethalConfig;
using LethalConfig.ConfigItems;
using LethalConfig.ConfigItems.Options;

namespace BelsaTro
{
    [BepInPlugin(GUID, NAME, VERSION)]
    [BepInDependency("ainavt.lc.lethalconfig", BepInDependency.DependencyFlags.SoftDependency)] // Soft dependency for UI
    public class BelsaTroPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// GUID names the plugin to BepInEx and is also used as the Harmony instance id below, so
        /// patches applied through that instance are grouped under it.
        /// </summary>
        public const string GUID = "com.yourname.belsatro";
        public const string NAME = "BelsaTro";
        public const string VERSION = "1.35.0";

        /// <summary>
        /// Set first thing in Awake, so it is null until the plugin has been loaded.
        /// </summary>
        public static BelsaTroPlugin Instance { get; private set; }
        private readonly Harmony harmony = new Harmony(GUID);

        /// <summary>
        /// Both lists are filled one file at a time by the loading coroutine, so they stay empty or
        /// partial until it finishes. They are static, so they are not tied to the plugin instance.
        /// </summary>
        public static List<AudioClip> MonsterDangerClips = new List<AudioClip>();
        public static List<AudioClip> DeadBodyClips = new List<AudioClip>();

        // Blacklist Dictionary linked to both BepInEx Binds and LethalConfig
        public Dictionary<string, ConfigEntry<bool>> BlacklistConfigs = new Dictionary<string, ConfigEntry<bool>>();
        
        // Audio Configs
        public ConfigEntry<float> DangerVolumeConfig;
        public ConfigEntry<float> BodyVolumeConfig;
        public ConfigEntry<float> FadeInDurationConfig;
        public ConfigEntry<float> FadeOutDurationConfig;
        public ConfigEntry<float> LowVolumeThreatsVolumeConfig;
        public ConfigEntry<float> GracePeriodConfig;

        // Defaults definition to iterate over
        private readonly Dictionary<string, bool> defaultVanillaEnemies = new Dictionary<string, bool>
        {
            { "Manticoil", true },
            { "Roaming Locusts", true },
            { "Spore Lizard", true },
            { "Tulip Snake", true },
            { "Docile Locust Bees", true },
            { "Hygrodere", true },
            { "Backwater Gunkfish", true },
            { "Masked", true },
            
            { "Bracken", false },
            { "Bunker Spider", false },
            { "Hoarding Bug", false },
            { "Thumper", false },
            { "Circuit Bees", false },
            { "Forest Giant", false },
            { "Earth Leviathan", false },
            { "Baboon Hawk", false },
            { "Jester", false },
            { "Nutcracker", false },
            { "Coil-Head", false },
            { "Snare Flea", false },
            { "Butler", false },
            { "Clay Surgeon", false },
            { "RadMech", false },
            { "Eyeless Dog", false },
            { "Maneater", false }
        };

        private void Awake()
        {
            // Instance must be set before anything else so static callers can reach the config
            // entries as soon as the plugin exists.
            Instance = this;
            Logger.LogInfo("BelsaTro v" + VERSION + " has loaded successfully!");

            DangerVolumeConfig = Config.Bind("Audio Settings", "Danger Audio Volume", 0.8f, "Volume scale for danger audio (0.0 to 1.0).");
            BodyVolumeConfig = Config.Bind("Audio Settings", "Body Audio Volume", 0.8f, "Volume scale for body audio (0.0 to 1.0).");
            FadeInDurationConfig = Config.Bind("Audio Settings", "Fade In Duration", 0.5f, "Seconds it takes for danger audio to fade in (0.0 to 10.0).");
            FadeOutDurationConfig = Config.Bind("Audio Settings", "Fade Out Duration", 3.0f, "Seconds it takes for danger audio to fade out (0.0 to 10.0).");
            LowVolumeThreatsVolumeConfig = Config.Bind("Audio Settings", "Low Volume Threat Multiplier", 0.4f, "Universal volume multiplier for passive/stealth threat states.");
            GracePeriodConfig = Config.Bind("Audio Settings", "Grace Period Duration", 2.0f, "Duration in seconds threats keep playing audio after losing line-of-sight.");

            // Register the default enemies on boot without UI registration yet
            foreach (var pair in defaultVanillaEnemies)
            {
                // The UI flag is false here because SetupLethalConfigUI adds a checkbox for every
                // entry already in BlacklistConfigs. Adding one here as well would show each
                // default enemy twice.
                RegisterEnemyToBlacklist(pair.Key, pair.Value, false);
            }

            // Patching happens after the config entries are bound, so patched code that reads the
            // settings finds them already set.
            harmony.PatchAll();
            // Clip loading runs as a coroutine over several frames, so Awake returns before any
            // clip is available.
            StartCoroutine(LoadAllAudioFiles());

            // Initialize LethalConfig Integration
            if (Chainloader.PluginInfos.ContainsKey("ainavt.lc.lethalconfig"))
            {
                // Called only when LethalConfig is present, so its types are only touched when the
                // soft dependency is installed.
                SetupLethalConfigUI();
            }
        }

        private void SetupLethalConfigUI()
        {
            // If the DLL directory cannot be resolved, the empty fallback makes the folder paths
            // below relative to the process's working directory.
            string pluginFolder = Path.GetDirectoryName(Info.Location) ?? "";
            string dangerPath = Path.Combine(pluginFolder, "danger_audio");
            string bodyPath = Path.Combine(pluginFolder, "body_audio");

            // Open Folder Buttons
            LethalConfigManager.AddConfigItem(new GenericButtonConfigItem(
                "Audio Folders", "Open Danger Audio", "Opens folder containing danger audio clips.", "Open Folder",
                () =>
                {
                    if (!Directory.Exists(dangerPath))
                    {
                        // The folder is created on demand so the shell has something to open even
                        // before the loader has run.
                        Directory.CreateDirectory(dangerPath);
                    }
                    // UseShellExecute lets the OS open a directory path in its file browser
                    // instead of trying to run it as a program.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = dangerPath, UseShellExecute = true });
                }));

            LethalConfigManager.AddConfigItem(new GenericButtonConfigItem(
                "Audio Folders", "Open Body Audio", "Opens folder containing body audio clips.", "Open Folder",
                () =>
                {
                    if (!Directory.Exists(bodyPath))
                    {
                        Directory.CreateDirectory(bodyPath);
                    }
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = bodyPath, UseShellExecute = true });
                }));

            // Range Slider Configs
            if (DangerVolumeConfig != null)
            {
                // Min and Max only limit the slider. The bound entry has no acceptable-value
                // range, so a value typed into the config file is not clamped to 0 to 1.
                LethalConfigManager.AddConfigItem(new FloatSliderConfigItem(DangerVolumeConfig, new FloatSliderOptions { Min = 0f, Max = 1f }));
            }

            if (BodyVolumeConfig != null)
            {
                LethalConfigManager.AddConfigItem(new FloatSliderConfigItem(BodyVolumeConfig, new FloatSliderOptions { Min = 0f, Max = 1f }));
            }

            if (FadeInDurationConfig != null)
            {
                LethalConfigManager.AddConfigItem(new FloatSliderConfigItem(FadeInDurationConfig, new FloatSliderOptions { Min = 0f, Max = 10f }));
            }

            if (FadeOutDurationConfig != null)
            {
                LethalConfigManager.AddConfigItem(new FloatSliderConfigItem(FadeOutDurationConfig, new FloatSliderOptions { Min = 0f, Max = 10f }));
            }

            if (LowVolumeThreatsVolumeConfig != null)
            {
                LethalConfigManager.AddConfigItem(new FloatSliderConfigItem(LowVolumeThreatsVolumeConfig, new FloatSliderOptions { Min = 0f, Max = 1f }));
            }

            if (GracePeriodConfig != null)
            {
                LethalConfigManager.AddConfigItem(new FloatSliderConfigItem(GracePeriodConfig, new FloatSliderOptions { Min = 0f, Max = 10f }));
            }

            // Add Existing Blacklist Bind configurations to the UI
            foreach (var pair in BlacklistConfigs)
            {
                // Only entries registered before this point appear here; enemies registered later
                // get their checkbox from RegisterEnemyToBlacklist.
                LethalConfigManager.AddConfigItem(new BoolCheckBoxConfigItem(pair.Value));
            }
        }

        // Dynamic Registration System for ModCompatibility patch
        public void RegisterEnemyToBlacklist(string enemyName, bool defaultBlacklist = false, bool addLethalConfigUI = false)
        {
            // Null or empty names are ignored, and a name that is already registered is skipped,
            // so repeated calls neither rebind the entry nor add a second checkbox.
            if (string.IsNullOrEmpty(enemyName)) return;
            if (BlacklistConfigs.ContainsKey(enemyName)) return;

            // The enemy name becomes the config key, so keys are case-sensitive: "bracken" and
            // "Bracken" would be two separate entries.
            ConfigEntry<bool> entry = Config.Bind(
                "Enemy Blacklist", 
                enemyName, 
                defaultBlacklist, 
                "Blacklist " + enemyName + " from triggering danger audio."
            );
            
            BlacklistConfigs[enemyName] = entry;

            // The UI flag only takes effect when LethalConfig is loaded; otherwise the entry
            // exists only in the config file.
            if (addLethalConfigUI && Chainloader.PluginInfos.ContainsKey("ainavt.lc.lethalconfig"))
            {
                LethalConfigManager.AddConfigItem(new BoolCheckBoxConfigItem(entry));
            }
        }

        public bool IsEnemyBlacklisted(string enemyName)
        {
            if (string.IsNullOrEmpty(enemyName)) return false;

            // The normalized key is tried first so any masked variant resolves to the single
            // "Masked" entry. The raw name is tried second, which only differs when normalization
            // changed it.
            string normalizedKeyName = GetNormalizedKey(enemyName);
            if (BlacklistConfigs.TryGetValue(normalizedKeyName, out ConfigEntry<bool> config))
            {
                return config.Value;
            }

            if (BlacklistConfigs.TryGetValue(enemyName, out ConfigEntry<bool> directConfig))
            {
                return directConfig.Value;
            }

            // Unregistered enemies count as not blacklisted, so they still trigger danger audio.
            return false;
        }

        public static string GetNormalizedKey(string enemyName)
        {
            if (string.IsNullOrEmpty(enemyName)) return "";
            // Matching is case-insensitive, but only for the masked check. Since
            // "maskedplayerenemy" already contains "masked", the first test alone decides the
            // branch. For example, "MaskedPlayerEnemy" lowercases to a string containing "masked"
            // and returns "Masked".
            string lower = enemyName.ToLower();
            
            // Treat all Masked variants as one category
            if (lower.Contains("masked") || lower.Contains("maskedplayerenemy"))
            {
                return "Masked";
            }

            // Every other name is returned with its original casing, so it must match a blacklist
            // key exactly.
            return enemyName;
        }

        public static string GetScanNameForEnemy(EnemyAI enemy)
        {
            if (enemy == null) return "Unknown Threat";

            // A missing enemyType or an empty enemyName falls through to the GameObject name
            // below.
            string rawName = enemy.enemyType != null ? enemy.enemyType.enemyName : "";
            if (!string.IsNullOrEmpty(rawName))
            {
                string lower = rawName.ToLower();
                // The switch maps lowercased internal names to the display names used as blacklist
                // keys. For example, "Flowerman" becomes "flowerman" and returns "Bracken". Both
                // spellings of several enemies map to one key.
                switch (lower)
                {
                    case "flowerman": return "Bracken";
                    case "centipede": return "Snare Flea";
                    case "red locust bees": return "Circuit Bees";
                    case "puffer": return "Spore Lizard";
                    case "hygrodere":
                    case "blob": return "Hygrodere";
                    case "crawler": return "Thumper";
                    case "spring": return "Coil-Head";
                    case "sand worm": return "Earth Leviathan";
                    case "mouthdog": return "Eyeless Dog";
                    case "cavedweller": return "Maneater";
                    case "masked":
                    case "maskedplayerenemy": return "Masked";
                    case "gunk fish":
                    case "backwater gunkfish": return "Backwater Gunkfish";
                    // Unmapped names are returned with their original casing, not lowercased.
                    default: return rawName;
                }
            }
            // Instantiated objects carry a "(Clone)" suffix, so "Jester(Clone)" yields "Jester".
            return enemy.gameObject.name.Replace("(Clone)", "").Trim();
        }

        private IEnumerator LoadAllAudioFiles()
        {
            string pluginFolder = Path.GetDirectoryName(Info.Location);
            // Without a resolvable plugin folder, nothing is loaded and both lists stay empty.
            if (string.IsNullOrEmpty(pluginFolder)) yield break;

            string dangerFolder = Path.Combine(pluginFolder, "danger_audio");
            if (Directory.Exists(dangerFolder))
            {
                foreach (string file in Directory.GetFiles(dangerFolder, "*.wav"))
                {
                    // Yielding on the nested coroutine loads files one after another, and each
                    // clip is appended in the order Directory.GetFiles returns the files. Only
                    // .wav files directly in the folder are read, not subfolders.
                    yield return StartCoroutine(LoadAudioClipFromFile(file, MonsterDangerClips));
                }
            }
            else
            {
                // A missing folder is created so users have a place to drop clips; nothing is
                // loaded from it until the next run.
                Directory.CreateDirectory(dangerFolder);
            }

            string bodyFolder = Path.Combine(pluginFolder, "body_audio");
            if (Directory.Exists(bodyFolder))
            {
                foreach (string file in Directory.GetFiles(bodyFolder, "*.wav"))
                {
                    yield return StartCoroutine(LoadAudioClipFromFile(file, DeadBodyClips));
                }
            }
            else
            {
                Directory.CreateDirectory(bodyFolder);
            }

            // Logged after both folders are done, so the counts include every clip that loaded
            // successfully.
            Logger.LogInfo($"[BelsaTro] Loaded {MonsterDangerClips.Count} danger clips and {DeadBodyClips.Count} body clips.");
        }

        private IEnumerator LoadAudioClipFromFile(string filePath, List<AudioClip> targetList)
        {
            string uri = new Uri(filePath).AbsoluteUri;
            // The using block disposes the request even when loading fails.
            using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(uri, AudioType.WAV))
            {
                yield return www.SendWebRequest();
                
                if (www.result == UnityWebRequest.Result.Success)
                {
                    AudioClip clip = DownloadHandlerAudioClip.GetContent(www);
                    if (clip != null)
                    {
                        // The clip is named after its file without the extension, so "growl.wav"
                        // becomes "growl".
                        clip.name = Path.GetFileNameWithoutExtension(filePath);
                        targetList.Add(clip);
                    }
                }
                else
                {
                    // A failed file is logged and skipped; the loader continues with the remaining
                    // files.
                    Logger.LogError($"[BelsaTro] Failed to load audio from {filePath}: {www.error}");
                }
            }
        }
    }
}
