/*
 * Acts as the BepInEx entry point. Awake binds the config entries, then initialises assets, audio,
 * buffs, the stat and skin-row hooks, and finally the Gnar body, in an order where later steps
 * read what earlier ones loaded. An exception anywhere in that chain is logged and skips the
 * remaining steps. Each frame, Update passes the audio settings and a pause flag to the audio
 * classes, and OnDestroy shuts audio down.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using R2API;
using R2API.Utils;
using RoR2;
using UnityEngine;
using GnarSurvivor.Data;
using GnarSurvivor.Audio;
using GnarSurvivor.UI;

namespace GnarSurvivor
{
    /// <summary>
    /// Every player must run this same plugin version.
    /// </summary>
    [BepInDependency("com.bepis.r2api.content_management")]
    [BepInDependency("com.bepis.r2api.prefab")]
    [BepInDependency("com.bepis.r2api.language")]
    [BepInDependency("com.bepis.r2api.skins")]
    [BepInDependency("com.bepis.r2api.skills")]
    [BepInDependency("com.bepis.r2api.recalculatestats")]
    [BepInDependency("com.bepis.r2api.networking")]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    [BepInPlugin(Guid, Name, Version)]
    public class GnarPlugin : BaseUnityPlugin
    {
        public const string Guid = "com.woo.gnarsurvivor";
        public const string Name = "GnarSurvivor";
        public const string Version = "1.3.3";

        public static GnarPlugin Instance;
        public static string PluginDir;
        /// <summary>
        /// Reads the Logger of the instance set in Awake, so it is usable only after Awake has run.
        /// </summary>
        public static ManualLogSource Log => Instance.Logger;

        public static ConfigEntry<float> MiniUnitScale;
        public static ConfigEntry<float> MegaUnitScale;
        public static ConfigEntry<float> MiniYaw;
        public static ConfigEntry<float> MegaYaw;
        public static ConfigEntry<float> RageGainMultiplier;
        public static ConfigEntry<float> RageDrainMegaPerSecond;
        public static ConfigEntry<float> RageDecayPerSecond;
        public static ConfigEntry<bool> VoiceLines;
        public static ConfigEntry<float> VoiceVolume;
        public static ConfigEntry<float> EffectVolume;

        /// <summary>
        /// Flags a pause when the time scale is at or below 0.01. Copying the config values every
        /// frame lets changes made in-game take effect at once.
        /// </summary>
        void Update() { OsAudio.Paused = Time.timeScale <= 0.01f; GnarAudio.Enabled = VoiceLines.Value; GnarAudio.VoiceVolume = VoiceVolume.Value; GnarAudio.EffectVolume = EffectVolume.Value; }

        void OnDestroy() { GnarAudio.Shutdown(); }

        void Awake()
        {
            Instance = this;
            // The directory of the plugin's assembly, from which assets and audio are loaded.
            PluginDir = System.IO.Path.GetDirectoryName(Info.Location);

            MiniUnitScale = Config.Bind("Visuals", "Mini scale", 0.0115f, "Meters per League unit for Mini Gnar (default makes him about 1.4 m tall).");
            MegaUnitScale = Config.Bind("Visuals", "Mega scale", 0.0145f, "Meters per League unit for Mega Gnar (default makes him about 4.6 m tall).");
            MiniYaw = Config.Bind("Visuals", "Mini yaw offset", 0f, "Degrees to rotate the Mini model around Y.");
            MegaYaw = Config.Bind("Visuals", "Mega yaw offset", 0f, "Degrees to rotate the Mega model around Y.");
            // If the saved Mega scale approximately equals any of the three listed values, it is
            // reset to 0.0145 and the config file is saved.
            if (Mathf.Approximately(MegaUnitScale.Value, 0.0085f) || Mathf.Approximately(MegaUnitScale.Value, 0.0125f) || Mathf.Approximately(MegaUnitScale.Value, 0.0234f))
            {
                MegaUnitScale.Value = 0.0145f;
                Config.Save();
            }
            // These entries carry acceptable ranges, for example 0.1 to 5 for rage gain, which
            // constrain the values BepInEx accepts.
            RageGainMultiplier = Config.Bind("Gameplay", "Rage gain multiplier", 1f, new ConfigDescription("Scales all Rage gained from dealing and taking damage.", new AcceptableValueRange<float>(0.1f, 5f)));
            RageDrainMegaPerSecond = Config.Bind("Gameplay", "Mega rage drain per second", 8f, new ConfigDescription("Rage lost per second while Mega (8 = about 12 seconds from full).", new AcceptableValueRange<float>(1f, 50f)));
            VoiceLines = Config.Bind("Audio", "Voice lines", true, "Play Gnar's League voice lines and sound effects. Uses the Windows mixer, not the game's audio engine.");
            VoiceVolume = Config.Bind("Audio", "Voice volume", 0.8f, new ConfigDescription("Volume of voice lines (0-1).", new AcceptableValueRange<float>(0f, 1f)));
            EffectVolume = Config.Bind("Audio", "Effect volume", 0.6f, new ConfigDescription("Volume of skill and impact sounds (0-1).", new AcceptableValueRange<float>(0f, 1f)));
            RageDecayPerSecond = Config.Bind("Gameplay", "Mini rage decay per second", 5f, new ConfigDescription("Rage lost per second after 4s out of combat.", new AcceptableValueRange<float>(0f, 50f)));
            try
            {
                // Assets are loaded first because GnarContent and GnarBody read icons and the skin
                // manifest from them.
                GnarAssets.Init(PluginDir, Logger);
                // The audio settings are copied before Init so its initial state matches the
                // config.
                GnarAudio.Enabled = VoiceLines.Value;
                GnarAudio.VoiceVolume = VoiceVolume.Value;
                GnarAudio.EffectVolume = EffectVolume.Value;
                GnarAudio.Init(PluginDir, s => Logger.LogInfo(s));
                GnarContent.Init();
                GnarStats.Hook();
                GnarSkinRow.Hook();
                GnarBody.Create();
                Logger.LogInfo("Gnar registered.");
            }
            catch (System.Exception e)
            {
                // Logs the failure without rethrowing, so the game keeps loading without Gnar's
                // remaining steps.
                Logger.LogError("Gnar failed to initialise: " + e);
            }
        }
    }
}
