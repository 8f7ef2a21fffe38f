// Host example: does BepInEx's part in the game, loads BelsaTro from a game folder and shows each job's result.
// Usage: GAME_FOLDER [--lethalconfig] [--press NAME]... [ENEMY_NAME]...
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using BepInEx;
using BepInEx.Bootstrap;
using LethalConfig;
using LethalConfig.ConfigItems;
using BelsaTro;

// Made absolute, so later paths do not depend on the working folder.
string game = Path.GetFullPath(args.Length > 0 ? args[0] : "game");
var enemyNames = new List<string>();
var presses = new List<string>();
for (int i = 1; i < args.Length; i++)
{
    if (args[i] == "--lethalconfig")
    {
        // Must come before the plug-in is loaded below for its menu items to be added.
        Chainloader.PluginInfos["ainavt.lc.lethalconfig"] = new PluginInfo();
    }
    else if (args[i] == "--press" && i + 1 < args.Length)
    {
        presses.Add(args[++i]);
    }
    else
    {
        // Also takes a trailing --press that has no name after it.
        enemyNames.Add(args[i]);
    }
}

// As BepInEx's chainloader does: the config folder, the plug-in's place, and the plug-in added to a GameObject
Paths.ConfigPath = Path.Combine(game, "BepInEx", "config");
// Both must be set before AddComponent, since the plug-in's constructor looks up this entry and
// opens its config file under ConfigPath.
Chainloader.PluginInfos[BelsaTroPlugin.GUID] = new PluginInfo { Location = Path.Combine(game, "BepInEx", "plugins", "BelsaTro", "BelsaTro.dll") };
BelsaTroPlugin plugin = new GameObject("BepInEx_Manager").AddComponent<BelsaTroPlugin>();

// As a compatibility patch for another mod's enemies does
foreach (string enemyName in enemyNames)
{
    EnemyAI enemy = new GameObject(enemyName + "(Clone)").AddComponent<EnemyAI>();
    enemy.enemyType = new EnemyType { enemyName = enemyName };
    string scanName = BelsaTroPlugin.GetScanNameForEnemy(enemy);
    plugin.RegisterEnemyToBlacklist(scanName, false, true);
    Console.WriteLine($"Enemy {enemyName}: scan name {scanName}, blacklisted {plugin.IsEnemyBlacklisted(scanName)}");
}

Console.WriteLine($"LethalConfig menu ({LethalConfigManager.Items.Count} items):");
foreach (BaseConfigItem item in LethalConfigManager.Items)
{
    string shown = item switch
    {
        FloatSliderConfigItem slider => $"slider {slider.Options.Min} to {slider.Options.Max}, value {slider.Entry.Value}",
        BoolCheckBoxConfigItem checkBox => $"checkbox, value {checkBox.Entry.Value}",
        GenericButtonConfigItem button => $"button \"{button.ButtonText}\"",
        _ => ""
    };
    Console.WriteLine($"  [{item.Section}] {item.Name}: {shown}");
}

foreach (string press in presses)
{
    // A name that matches no button gives null, so the call throws and the catch below reports it.
    GenericButtonConfigItem button = LethalConfigManager.Items.Find(item => item.Name == press) as GenericButtonConfigItem;
    try
    {
        Console.WriteLine($"Pressing {press}");
        button.ButtonHandler();
    }
    catch (Exception e)
    {
        Console.WriteLine($"{press}: {e.Message}");
    }
}
