// Stand-ins for BepInEx, UnityEngine and SlugBase: the members that the plug-in calls.
using System;
using System.Collections.Generic;

namespace BepInEx
{
    public class BaseUnityPlugin
    {
        protected ManualLogSource Logger { get; } = new ManualLogSource();
    }

    public class ManualLogSource
    {
        public void LogError(object data) => Console.WriteLine("[Error] " + data);

        public void LogDebug(object data) => Console.WriteLine("[Debug] " + data);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// BepInEx keeps these as the attribute's GUID, Name and Version; this stub drops all three
        /// arguments.
        /// </summary>
        public BepInPlugin(string guid, string name, string version)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            /// <summary>
            /// BepInEx also defines HardDependency; this stub has only SoftDependency.
            /// </summary>
            SoftDependency
        }

        public BepInDependency(string guid, DependencyFlags flags)
        {
        }
    }
}

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogError(object message) => Console.WriteLine("[Error] " + message);
    }

    public static class Random
    {
        // The max is excluded.
        public static int Range(int min, int max) => System.Random.Shared.Next(min, max);
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }
}

namespace SlugBase
{
    public class SlugBaseCharacter
    {
        public static readonly Dictionary<string, SlugBaseCharacter> Registry = new Dictionary<string, SlugBaseCharacter>();

        // Null when the character names no title card.
        public string titleCard;
    }
}

namespace SlugBase.Features
{
    public static class FeatureTypes
    {
    }

    public static class GameFeatures
    {
        public static class TitleCard
        {
            public static bool TryGet(SlugBaseCharacter character, out string card)
            {
                card = character.titleCard;
                return card != null;
            }
        }
    }
}
