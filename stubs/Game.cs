// Stand-in for the game: its mods, OnModsInit with the hooks that HookGen would make, Remix's registry
// of options interfaces, and the intro roll, whose constructor IL hooks rewrite.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Menu.Remix.MixedUI;
using MonoMod.Cil;

public class RainWorld
{
    public void OnModsInit() => On.RainWorld.Run(this, self => Console.WriteLine("RainWorld: mods initialized"));
}

public static class ModManager
{
    public static readonly List<Mod> ActiveMods = new List<Mod>();

    public static bool MSC => ActiveMods.Exists(mod => mod.id == "moreslugcats");

    public class Mod
    {
        public string id;
    }
}

public static class MachineConnector
{
    private static readonly Dictionary<string, OptionInterface> registered = new Dictionary<string, OptionInterface>();

    public static void SetRegisteredOI(string modID, OptionInterface oi) => registered[modID] = oi;

    public static OptionInterface GetRegisteredOI(string modID) => registered[modID];
}

namespace On
{
    public static class RainWorld
    {
        public delegate void orig_OnModsInit(global::RainWorld self);
        public delegate void hook_OnModsInit(orig_OnModsInit orig, global::RainWorld self);

        public static event hook_OnModsInit OnModsInit;

        // The hook added last runs outermost; the game's own body runs innermost.
        internal static void Run(global::RainWorld self, orig_OnModsInit orig)
        {
            foreach (hook_OnModsInit hook in OnModsInit?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                orig_OnModsInit inner = orig;
                orig = world => hook(inner, world);
            }
            orig(self);
        }
    }
}

namespace Menu
{
    public class IntroRoll
    {
        public string titleImage;

        /// <summary>
        /// The game's IntroRoll is a menu whose constructor takes a process manager; this stub's
        /// constructor takes nothing and only chooses titleImage.
        /// </summary>
        public IntroRoll()
        {
            string text;
            bool msc = ModManager.MSC;
            if (!msc)
            {
                text = "Intro_Roll_C";
            }
            else
            {
                string[] titles = { "gourmand", "rivulet", "spear", "artificer", "saint" };
                text = "Intro_Roll_C_" + titles[UnityEngine.Random.Range(0, titles.Length)];
            }
            titleImage = text;
        }
    }
}

namespace IL.Menu
{
    public static class IntroRoll
    {
        public static event ILContext.Manipulator ctor;

        // Plays the game's `new IntroRoll()`, run as the manipulators leave it.
        public static global::Menu.IntroRoll Build()
        {
            if (ctor == null)
            {
                return new global::Menu.IntroRoll();
            }
            object roll = RuntimeHelpers.GetUninitializedObject(typeof(global::Menu.IntroRoll));
            ILContext.Run(typeof(global::Menu.IntroRoll).GetConstructor(Type.EmptyTypes), ctor, roll);
            return (global::Menu.IntroRoll)roll;
        }
    }
}
