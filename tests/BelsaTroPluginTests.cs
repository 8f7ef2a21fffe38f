/*
 * Tests for BelsaTroPlugin that rebuild, before each test, what the game's loader would provide: a
 * temporary folder with config and plugins subfolders, a fresh plug-in registration, emptied menu
 * and clip lists, and a console redirected into a StringWriter so that log lines can be asserted.
 * xUnit creates a new instance for each test, so the constructor runs before every test and
 * Dispose after it, restoring the console and culture and deleting the folder. Each test calls
 * Load, which adds the plug-in to a new GameObject and so runs its Awake. It then inspects the
 * plug-in's public state, the written config file, the menu items or the log.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using BepInEx;
using BepInEx.Bootstrap;
using LethalConfig;
using LethalConfig.ConfigItems;
using Xunit;

// The tests share static state: the registered plug-ins, the clip lists, the menu items and the console
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelsaTro.Tests
{
    public class BelsaTroPluginTests : IDisposable
    {
        /// <summary>
        /// Static, so it is captured once before any constructor redirects output, and Dispose can
        /// hand the real console back.
        /// </summary>
        private static readonly TextWriter console = Console.Out;
        /// <summary>
        /// Field initializers run for each test instance, so every test gets its own new temp
        /// directory.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("belsatro").FullName;
        private readonly StringWriter log = new StringWriter();
        private string PluginFolder => Path.Combine(folder, "plugins", "BelsaTro");

        // As the loader does in the game, with this test's own folder
        public BelsaTroPluginTests()
        {
            Paths.ConfigPath = Path.Combine(folder, "config");
            // Clearing first removes a LethalConfig registration left by an earlier test, which
            // would otherwise make later tests build menu items.
            Chainloader.PluginInfos.Clear();
            Chainloader.PluginInfos[BelsaTroPlugin.GUID] = new PluginInfo { Location = Path.Combine(PluginFolder, "BelsaTro.dll") };
            LethalConfigManager.Items.Clear();
            BelsaTroPlugin.MonsterDangerClips.Clear();
            BelsaTroPlugin.DeadBodyClips.Clear();
            // From here on everything the plug-in logs lands in log, which tests search with
            // Contains.
            Console.SetOut(log);
        }

        public void Dispose()
        {
            Console.SetOut(console);
            // A test may switch to German; resetting keeps later tests from parsing and formatting
            // with a decimal comma.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// AddComponent invokes Awake, so creating the component is what loads the plug-in.
        /// </summary>
        private static BelsaTroPlugin Load() => new GameObject("BepInEx_Manager").AddComponent<BelsaTroPlugin>();

        private static string ScanName(string enemyName)
        {
            EnemyAI enemy = new GameObject(enemyName).AddComponent<EnemyAI>();
            enemy.enemyType = new EnemyType { enemyName = enemyName };
            return BelsaTroPlugin.GetScanNameForEnemy(enemy);
        }

        [Fact]
        public void LoadSetsInstanceLogsAndBindsDefaultBlacklist()
        {
            BelsaTroPlugin plugin = Load();

            Assert.Same(plugin, BelsaTroPlugin.Instance);
            Assert.Contains("BelsaTro v1.35.0 has loaded successfully!", log.ToString());
            // 25 enemies are bound by default; the LethalConfig test expects the same number of
            // checkboxes.
            Assert.Equal(25, plugin.BlacklistConfigs.Count);
        }

        [Fact]
        public void SettingsFileKeepsDefaultsAndEditedValuesUnderAnyCulture()
        {
            // German writes decimals with a comma, so this checks that the file still says 0.8 and
            // that 0.3 is read back.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            Load();
            string file = Path.Combine(folder, "config", "com.yourname.belsatro.cfg");
            string text = File.ReadAllText(file);
            Assert.Contains("Danger Audio Volume = 0.8", text);
            Assert.Contains("Masked = true", text);

            // Edited values are read back; a setting missing from the file gets its default and is written again
            File.WriteAllText(file, text.Replace("Bracken = false", "Bracken = true").Replace("Danger Audio Volume = 0.8", "Danger Audio Volume = 0.3").Replace("Masked = true", ""));
            // The second load reads the edited file: Bracken is now true and the volume is 0.3,
            // while Masked, whose line was removed, falls back to its default true and is written
            // back.
            BelsaTroPlugin plugin = Load();

            Assert.True(plugin.IsEnemyBlacklisted("Bracken"));
            Assert.Equal(0.3f, plugin.DangerVolumeConfig.Value);
            Assert.True(plugin.IsEnemyBlacklisted("Masked"));
            Assert.Contains("Masked = true", File.ReadAllText(file));
        }

        [Fact]
        public void WavFilesLoadIntoClipListsAndBrokenOnesAreLogged()
        {
            string danger = Directory.CreateDirectory(Path.Combine(PluginFolder, "danger_audio")).FullName;
            // A 44-byte header (PCM, mono, 8000 Hz, 16 bits) and two samples
            byte[] wav = Convert.FromHexString("524946462800000057415645666D74201000000001000100401F0000803E000002001000646174610400000000201000");
            // Two valid copies under different names and one text file with a .wav extension; only
            // the RIFF/WAVE files should become clips, named after their files without the
            // extension.
            File.WriteAllBytes(Path.Combine(danger, "growl.wav"), wav);
            File.WriteAllBytes(Path.Combine(danger, "scream.wav"), wav);
            File.WriteAllText(Path.Combine(danger, "bad.wav"), "not audio");

            Load();

            // Sorted, because the order of a directory listing is not fixed.
            Assert.Equal(new[] { "growl", "scream" }, BelsaTroPlugin.MonsterDangerClips.Select(clip => clip.name).OrderBy(name => name));
            Assert.Empty(BelsaTroPlugin.DeadBodyClips);
            // body_audio did not exist before Load, so loading creates a missing audio folder.
            Assert.True(Directory.Exists(Path.Combine(PluginFolder, "body_audio")));
            // Single demands exactly one error line, so bad.wav is the only failure.
            Assert.Contains("bad.wav", log.ToString().Split('\n').Single(line => line.StartsWith("[Error")));
            Assert.Contains("Loaded 2 danger clips and 0 body clips.", log.ToString());
        }

        [Fact]
        [System.Runtime.Versioning.SupportedOSPlatform("linux")]
        public void LethalConfigMenuHasSlidersCheckboxesAndButtonsThatOpenFolders()
        {
            // Registering LethalConfig's GUID before Load is what makes the plug-in add menu
            // items.
            Chainloader.PluginInfos["ainavt.lc.lethalconfig"] = new PluginInfo();
            Load();
            var items = LethalConfigManager.Items;
            var sliders = items.OfType<FloatSliderConfigItem>().ToDictionary(slider => slider.Name, slider => (slider.Options.Min, slider.Options.Max));

            Assert.Equal(new[] { "Open Danger Audio", "Open Body Audio" }, items.OfType<GenericButtonConfigItem>().Select(button => button.Name));
            Assert.Equal(6, sliders.Count);
            Assert.Equal((0f, 10f), sliders["Fade Out Duration"]);
            Assert.Equal((0f, 1f), sliders["Low Volume Threat Multiplier"]);
            Assert.Equal(25, items.OfType<BoolCheckBoxConfigItem>().Count());

            // The system's opener here is a script that writes down what it is handed
            string opened = Path.Combine(folder, "opened");
            // With this folder put first on PATH, a command named xdg-open resolves to the script,
            // which records its first argument.
            string opener = Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "bin")).FullName, "xdg-open");
            File.WriteAllText(opener, "#!/bin/sh\necho \"$1\" > '" + opened + "'\n");
            File.SetUnixFileMode(opener, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", Path.GetDirectoryName(opener) + ":" + path);
            string danger = Path.Combine(PluginFolder, "danger_audio");
            // Deleting the folder checks that pressing the button recreates it before opening it.
            Directory.Delete(danger);

            ((GenericButtonConfigItem)items[0]).ButtonHandler();
            Environment.SetEnvironmentVariable("PATH", path);

            Assert.True(Directory.Exists(danger));
            // The opener runs as a separate process, so the test polls for up to ten seconds for
            // the recorded path.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(opened) && File.ReadAllText(opened).Trim() == danger, 10000));
        }

        [Fact]
        public void EnemyRegisteredLaterGetsOneEntryAndACheckboxOnlyWithLethalConfig()
        {
            BelsaTroPlugin plugin = Load();
            // Without LethalConfig registered, the enemy gets a config entry but no menu item.
            plugin.RegisterEnemyToBlacklist("Spider", true, true);
            Assert.Empty(LethalConfigManager.Items);

            Chainloader.PluginInfos["ainavt.lc.lethalconfig"] = new PluginInfo();
            plugin.RegisterEnemyToBlacklist("Shrimp", false, true);
            // The repeated Shrimp keeps its first default, false, and the empty name adds nothing,
            // so the count is 25 plus Spider and Shrimp.
            plugin.RegisterEnemyToBlacklist("Shrimp", true, true);
            plugin.RegisterEnemyToBlacklist("", true, true);

            Assert.Equal(27, plugin.BlacklistConfigs.Count);
            Assert.Equal("Shrimp", LethalConfigManager.Items.Single().Name);
            Assert.True(plugin.IsEnemyBlacklisted("Spider"));
            Assert.False(plugin.IsEnemyBlacklisted("Shrimp"));
        }

        [Fact]
        public void ScanNamesMapInternalNamesInAnyCase()
        {
            Assert.Equal("Bracken", ScanName("Flowerman"));
            Assert.Equal("Masked", ScanName("MaskedPlayerEnemy"));
            Assert.Equal("Spore Lizard", ScanName("PUFFER"));
            Assert.Equal("Shrimp", ScanName("Shrimp"));
            // With no enemyType, the name comes from the GameObject with (Clone) removed; a null
            // enemy gives Unknown Threat.
            Assert.Equal("Lasso Man", BelsaTroPlugin.GetScanNameForEnemy(new GameObject("Lasso Man(Clone)").AddComponent<EnemyAI>()));
            Assert.Equal("Unknown Threat", BelsaTroPlugin.GetScanNameForEnemy(null));
        }

        [Fact]
        public void MaskedVariantsAreBlacklistedByDefaultAndUnknownNamesAreNot()
        {
            BelsaTroPlugin plugin = Load();

            Assert.True(plugin.IsEnemyBlacklisted("Masked"));
            // The internal name MaskedPlayerEnemy is answered like its scan name Masked.
            Assert.True(plugin.IsEnemyBlacklisted("MaskedPlayerEnemy"));
            Assert.False(plugin.IsEnemyBlacklisted("Bracken"));
            Assert.False(plugin.IsEnemyBlacklisted(""));
            // Names with no bound entry, such as Lasso Man, count as not blacklisted.
            Assert.False(plugin.IsEnemyBlacklisted("Lasso Man"));
        }
    }
}
