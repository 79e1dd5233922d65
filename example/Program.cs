// Plays the host: BepInEx, the game and Remix. Arguments: see README.md.
using System;
using System.Collections.Generic;
using InvIntro;
using Menu.Remix.MixedUI;
using SlugBase;

// Settings wait until the options interface exists after start-up; each argument is a SlugBase
// character (with the slugbase: prefix), a key=value setting, or an active mod id.
List<string[]> settings = new List<string[]>();
foreach (string arg in args)
{
    if (arg.StartsWith("slugbase:"))
    {
        // "slugbase:A=CardA" registers A with title card CardA, while "slugbase:B" leaves the card
        // null; a split count of 2 keeps any later '=' inside the card.
        string[] character = arg.Substring("slugbase:".Length).Split('=', 2);
        SlugBaseCharacter.Registry[character[0]] = new SlugBaseCharacter { titleCard = character.Length > 1 ? character[1] : null };
    }
    else if (arg.Contains('='))
    {
        settings.Add(arg.Split('=', 2));
    }
    else
    {
        ModManager.ActiveMods.Add(new ModManager.Mod { id = arg });
    }
}

// OnModsInit runs the hooks that OnEnable added, so the plug-in must be enabled first.
new Plugin().OnEnable();
new RainWorld().OnModsInit();

OptionInterface options = MachineConnector.GetRegisteredOI(Plugin.PLUGIN_GUID);
foreach (string[] setting in settings)
{
    // Each value must parse as true or false, and each known setting is treated as a bool
    // checkbox.
    if (options.config.configurables.TryGetValue(setting[0], out object configurable))
    {
        ((Configurable<bool>)configurable).Value = bool.Parse(setting[1]);
    }
    else
    {
        Console.WriteLine("Unknown setting " + setting[0] + ", left out");
    }
}

options.Initialize();
foreach (OpTab tab in options.Tabs)
{
    Console.WriteLine("Tab \"" + tab.name + "\"");
    foreach (UIelement item in tab.items)
    {
        string shown = item is OpLabel label ? label.text : (item as OpCheckBox)?.configurable.key;
        Console.WriteLine($"  {item.GetType().Name} ({item.pos.x}, {item.pos.y}) {shown}");
    }
}

for (int launch = 1; launch <= 5; launch++)
{
    Console.WriteLine($"Launch {launch}: title card {IL.Menu.IntroRoll.Build().titleImage}");
}
