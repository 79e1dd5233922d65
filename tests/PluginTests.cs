/*
 * Tests the plug-in through the stubbed host with xUnit. A static constructor enables one shared
 * Plugin and runs OnModsInit once, so its hooks and options interface persist across tests. Each
 * test's constructor clears the active mods and the SlugBase registry. Checkbox changes go through
 * Set, which Dispose undoes after the test. Title cards are checked by building the intro roll
 * many times and comparing the distinct results with the expected set. The options tab is checked
 * by rendering each item as its position and text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Menu.Remix.MixedUI;
using SlugBase;
using Xunit;

namespace InvIntro.Tests
{
    // One Plugin for the run, started as the example does: its hooks go into static events.
    public class PluginTests : IDisposable
    {
        private static readonly Plugin plugin = new Plugin();
        private static readonly string[] gameTitles = { "Intro_Roll_C_gourmand", "Intro_Roll_C_rivulet", "Intro_Roll_C_spear", "Intro_Roll_C_artificer", "Intro_Roll_C_saint" };
        private readonly List<Action> undo = new List<Action>();

        static PluginTests()
        {
            plugin.OnEnable();
            new RainWorld().OnModsInit();
        }

        public PluginTests()
        {
            ModManager.ActiveMods.Clear();
            SlugBaseCharacter.Registry.Clear();
        }

        public void Dispose() => undo.ForEach(action => action());

        private static void Activate(string id) => ModManager.ActiveMods.Add(new ModManager.Mod { id = id });

        private void Set(Configurable<bool> configurable, bool value)
        {
            bool old = configurable.Value;
            // Inserting at the front makes undo run newest first, so if a test sets one checkbox
            // twice, the value saved first, the original, is restored last.
            undo.Insert(0, () => configurable.Value = old);
            configurable.Value = value;
        }

        private static void AssertTitleCards(params string[] expected)
        {
            // A hundred random builds are made, and only which cards appear is compared, not how
            // often, so an expected card that is never drawn fails the test.
            IEnumerable<string> drawn = Enumerable.Range(0, 100).Select(_ => IL.Menu.IntroRoll.Build().titleImage);
            Assert.Equal(expected.OrderBy(card => card), drawn.Distinct().OrderBy(card => card));
        }

        private static string[] OpenOptionsTab()
        {
            OptionInterface options = MachineConnector.GetRegisteredOI(Plugin.PLUGIN_GUID);
            options.Initialize();
            Assert.Equal("Default Canvas", Assert.Single(options.Tabs).name);
            // An item that is neither a label nor a checkbox prints its position and an empty
            // text, such as the "0,0 " entry.
            return options.Tabs[0].items.Select(item => $"{item.pos.x},{item.pos.y} {(item as OpLabel)?.text ?? (item as OpCheckBox)?.configurable.key}").ToArray();
        }

        [Fact]
        public void StartRegistersOneOptionsMenuWithItsDefaults()
        {
            OptionInterface registered = MachineConnector.GetRegisteredOI("selsario.invintro");
            // A second OnModsInit must leave the same interface registered.
            new RainWorld().OnModsInit();

            Assert.Same(plugin.optionsMenuInstance, registered);
            Assert.Same(registered, MachineConnector.GetRegisteredOI("selsario.invintro"));
            OptionsMenu menu = plugin.optionsMenuInstance;
            // The defaults, in order: MSC, opening and SlugBase on; only-SlugBase off.
            Assert.Equal(new[] { true, true, true, false }, new[] { menu.mscCheckbox.Value, menu.openingCheckbox.Value, menu.slugbaseCheckbox.Value, menu.onlySlugbaseCheckbox.Value });
        }

        [Fact]
        public void OptionsTabShowsTheCheckboxesOfTheActiveMods()
        {
            string[] common = { "0,0 ", "50,550 InvIntro_Bool_MSCCheckbox", "80,553 Allow MSC intros", "50,520 InvIntro_Bool_ShowInOpeningCheckbox", "80,523 Add Inv when opening the game" };
            Assert.Equal(common, OpenOptionsTab());

            Activate("slime-cubed.slugbase");
            string[] slugbase = { "50,490 InvIntro_Bool_SlugbaseCheckbox", "80,493 Allow Slugbase Slugcats intros", "80,460 Experimental stuff", "50,430 InvIntro_Bool_OnlySlugbaseCheckbox", "80,433 Only Slugbase Slugcats intros" };
            Assert.Equal(common.Concat(slugbase), OpenOptionsTab());

            // With Vanilla Intros active, the tab replaces all checkboxes with two notices.
            Activate("selsario.vanillaintros");
            string[] vanilla = { "0,0 ", "50,550 Vanilla Intros is activated. Inv Intro won't show when opening the game.", "50,520 For MSC configuration check Vanilla Intros." };
            Assert.Equal(vanilla, OpenOptionsTab());
        }

        [Fact]
        public void MscTitleCardsDrawInvWithTheGameTitles()
        {
            Activate("moreslugcats");
            AssertTitleCards(gameTitles.Append("Intro_Roll_C_inv").ToArray());
            Set(plugin.optionsMenuInstance.mscCheckbox, false);
            AssertTitleCards("Intro_Roll_C_inv");
            Set(plugin.optionsMenuInstance.openingCheckbox, false);
            // With both the MSC intros and the opening option off, the expected card is
            // Intro_Roll_C_Artificer.
            AssertTitleCards("Intro_Roll_C_Artificer");
        }

        [Fact]
        public void WithoutMscTheTitleCardIsInv()
        {
            AssertTitleCards("Intro_Roll_C_inv");
        }

        [Fact]
        public void SlugBaseTitleCardsShareTheDraw()
        {
            Activate("slime-cubed.slugbase");
            // An empty card is not null, so the stub's TryGet accepts it, yet the expected draw
            // leaves B out.
            SlugBaseCharacter.Registry["B"] = new SlugBaseCharacter { titleCard = "" };
            AssertTitleCards("Intro_Roll_C_inv");
            SlugBaseCharacter.Registry["A"] = new SlugBaseCharacter { titleCard = "CardA" };
            AssertTitleCards("CardA", "Intro_Roll_C_inv");
            Set(plugin.optionsMenuInstance.onlySlugbaseCheckbox, true);
            AssertTitleCards("CardA");
        }

        [Fact]
        public void VanillaIntrosLeavesTheIntroRollAsBuilt()
        {
            Activate("selsario.vanillaintros");
            // The stub's unchanged constructor gives Intro_Roll_C without MSC and the five game
            // titles with it.
            AssertTitleCards("Intro_Roll_C");
            Activate("moreslugcats");
            AssertTitleCards(gameTitles);
        }
    }
}
