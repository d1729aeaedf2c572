// Stand-in for R2API (the stat hook and the network-compatibility attribute the plugin uses).
using System;
using RoR2;

namespace R2API
{
    /// <summary>
    /// Lets plugins add to a body's stats. The stand-in game raises the event each time a body
    /// recalculates its stats.
    /// </summary>
    public static class RecalculateStatsAPI
    {
        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);

        public static event StatHookEventHandler GetStatCoefficients;

        /// <summary>
        /// The additions each handler makes; a stat is its base value times (1 + its MultAdd).
        /// </summary>
        public class StatHookEventArgs
        {
            public float moveSpeedMultAdd;
            public float damageMultAdd;
            public float attackSpeedMultAdd;
        }

        /// <summary>
        /// Called by the stand-in game's stat recalculation.
        /// </summary>
        internal static StatHookEventArgs Raise(CharacterBody body)
        {
            StatHookEventArgs args = new StatHookEventArgs();
            GetStatCoefficients?.Invoke(body, args);
            return args;
        }
    }
}

namespace R2API.Utils
{
    public enum CompatibilityLevel
    {
        NoNeedForSync,
        EveryoneMustHaveMod
    }

    public enum VersionStrictness
    {
        DifferentModVersionsAreOk,
        EveryoneNeedSameModVersion
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
    public class NetworkCompatibility : Attribute
    {
        public CompatibilityLevel CompatibilityLevel { get; }
        public VersionStrictness VersionStrictness { get; }

        public NetworkCompatibility(CompatibilityLevel compatibility = CompatibilityLevel.EveryoneMustHaveMod,
            VersionStrictness versionStrictness = VersionStrictness.EveryoneNeedSameModVersion)
        {
            CompatibilityLevel = compatibility;
            VersionStrictness = versionStrictness;
        }
    }
}
