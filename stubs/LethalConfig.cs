// Stand-in for LethalConfig, another mod's in-game settings menu: it keeps the items in the order added,
// so that a host can list them and press a button.
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using LethalConfig.ConfigItems;
using LethalConfig.ConfigItems.Options;

namespace LethalConfig
{
    /// <summary>
    /// Here an item is only appended to a public list, duplicates included, and nothing is drawn;
    /// the real LethalConfig adds it to the calling mod's page of its in-game settings menu.
    /// </summary>
    public static class LethalConfigManager
    {
        public static List<BaseConfigItem> Items { get; } = new List<BaseConfigItem>();

        public static void AddConfigItem(BaseConfigItem item)
        {
            Items.Add(item);
        }
    }
}

namespace LethalConfig.ConfigItems.Options
{
    public class FloatSliderOptions
    {
        public float Min { get; set; }
        public float Max { get; set; }
    }
}

namespace LethalConfig.ConfigItems
{
    public abstract class BaseConfigItem
    {
        protected BaseConfigItem(string section, string name)
        {
            Section = section;
            Name = name;
        }

        public string Section { get; }
        public string Name { get; }
    }

    public class GenericButtonConfigItem : BaseConfigItem
    {
        public GenericButtonConfigItem(string section, string name, string description, string buttonText, Action buttonHandler) : base(section, name)
        {
            Description = description;
            ButtonText = buttonText;
            ButtonHandler = buttonHandler;
        }

        public string Description { get; }
        public string ButtonText { get; }
        public Action ButtonHandler { get; }
    }

    public class FloatSliderConfigItem : BaseConfigItem
    {
        public FloatSliderConfigItem(ConfigEntry<float> entry, FloatSliderOptions options) : base(entry.Section, entry.Key)
        {
            Entry = entry;
            Options = options;
        }

        public ConfigEntry<float> Entry { get; }
        public FloatSliderOptions Options { get; }
    }

    public class BoolCheckBoxConfigItem : BaseConfigItem
    {
        public BoolCheckBoxConfigItem(ConfigEntry<bool> entry) : base(entry.Section, entry.Key)
        {
            Entry = entry;
        }

        public ConfigEntry<bool> Entry { get; }
    }
}
