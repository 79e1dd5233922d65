// Stand-in for Remix (Menu.Remix.MixedUI): options interfaces, settings and tab items, kept for the host.
using System.Collections.Generic;
using UnityEngine;

namespace Menu.Remix.MixedUI
{
    public class OptionInterface
    {
        public readonly ConfigHolder config = new ConfigHolder();
        public OpTab[] Tabs;

        public virtual void Initialize()
        {
        }

        public class ConfigHolder
        {
            // By key, for the host to load saved choices.
            public readonly Dictionary<string, object> configurables = new Dictionary<string, object>();

            public Configurable<T> Bind<T>(string key, T defaultValue)
            {
                Configurable<T> configurable = new Configurable<T> { key = key, Value = defaultValue };
                configurables[key] = configurable;
                return configurable;
            }
        }
    }

    public class Configurable<T>
    {
        public string key;
        public T Value;
    }

    public class OpTab
    {
        public readonly string name;
        public readonly List<UIelement> items = new List<UIelement>();

        /// <summary>
        /// Remix's OpTab keeps its owner; this stub drops the owner argument.
        /// </summary>
        public OpTab(OptionInterface owner, string name)
        {
            this.name = name;
        }

        public void AddItems(params UIelement[] elements) => items.AddRange(elements);
    }

    public abstract class UIelement
    {
        public readonly Vector2 pos;

        protected UIelement(float x, float y)
        {
            pos = new Vector2(x, y);
        }
    }

    public class OpContainer : UIelement
    {
        public OpContainer(Vector2 pos) : base(pos.x, pos.y)
        {
        }
    }

    public class OpCheckBox : UIelement
    {
        public readonly Configurable<bool> configurable;

        public OpCheckBox(Configurable<bool> configurable, float x, float y) : base(x, y)
        {
            this.configurable = configurable;
        }
    }

    public class OpLabel : UIelement
    {
        public readonly string text;

        public OpLabel(float x, float y, string text) : base(x, y)
        {
            this.text = text;
        }
    }
}
