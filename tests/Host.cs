/*
 * Sets up one shared host for every test in the process and wraps each test around it. A static
 * constructor prepares a per-process temporary folder, writes a stored config, points BepInEx at
 * it, installs the two-skin manifest, picks an audio log folder and loads the plug-in through the
 * chainloader. Tests read Host.Plugin to make that constructor run first, spawn bodies through
 * Spawn and deal damage with Hit. HostTest clears the engine's error list on entry; on disposal it
 * destroys every body and projectile and fails if any error was recorded. Parallel runs are
 * disabled because all tests share this one scene and environment.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using BepInEx;
using BepInEx.Bootstrap;
using GnarSurvivor;
using RoR2;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GnarSurvivor.Tests
{
    // The host's part, as example/ does it: one plug-in loaded through the chainloader for the whole run,
    // with a manifest of two skins (TwoSkins.json). The stored config starts with a Mega scale the plug-in must reset.
    public static class Host
    {
        [DllImport("libc")] static extern int setenv(string name, string value, int overwrite);

        /// <summary>
        /// The process id keeps test processes that run at the same time from sharing a folder.
        /// </summary>
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "gnar-tests-" + Environment.ProcessId);
        public static readonly string ConfigFile = Path.Combine(Dir, "config", GnarPlugin.Guid + ".cfg");
        public static readonly BaseUnityPlugin Plugin;

        static Host()
        {
            // The config must be written and Paths.ConfigPath set before LoadPlugin, so the
            // plug-in binds its entries against this file and sees the stored Mega scale.
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
            File.WriteAllText(ConfigFile, "[Visuals]\nMega scale = 0.0234\n");
            Paths.ConfigPath = Path.GetDirectoryName(ConfigFile);
            // Overwrites any manifest left by an earlier run, so the plug-in loads with exactly
            // the skins listed in TwoSkins.json.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "TwoSkins.json"), Path.Combine(AppContext.BaseDirectory, "assets", "manifest.json"), true);
            // Runs before the load, so the plug-in's first audio output already goes to a fresh
            // folder.
            AudioLog();
            Plugin = Chainloader.LoadPlugin(typeof(GnarPlugin).Assembly.Location);
            // One frame lets the plug-in's start-up run before any test inspects it.
            Engine.Step(0.02f);
        }

        // Points the audio device stand-in at a fresh folder and returns it.
        public static string AudioLog()
        {
            var dir = Path.Combine(Dir, "audio-" + Guid.NewGuid().ToString("N"));
            // Overwrite flag 1 replaces the earlier value, so each call starts a new, empty log
            // folder.
            setenv("WINMM_LOG_DIR", dir, 1);
            return dir;
        }

        /// <summary>
        /// Returns each file's contents ordered by file name, or an empty array when nothing has
        /// been written yet, so a test with no audio sees zero streams rather than an exception.
        /// </summary>
        public static string[] Streams(string dir) =>
            Directory.Exists(dir) ? Directory.GetFiles(dir).OrderBy(f => f).Select(File.ReadAllText).ToArray() : new string[0];

        public static CharacterBody Spawn(GameObject prefab, Vector3 at, TeamIndex team)
        {
            var go = Object.Instantiate(prefab, at, Quaternion.identity);
            go.GetComponent<TeamComponent>().teamIndex = team;
            var body = go.GetComponent<CharacterBody>();
            // Zero base crit removes random critical hits, so tests can assert exact damage;
            // RecalculateStats applies the change.
            body.baseCrit = 0f;
            body.RecalculateStats();
            return body;
        }

        public static CharacterBody Gnar(Vector3 at = default)
        {
            // Reading Plugin forces Host's static constructor, so the survivor catalog already
            // holds Gnar.
            _ = Plugin;
            var body = Spawn(SurvivorCatalog.allSurvivorDefs.First(s => s.cachedName == "Gnar").bodyPrefab, at, TeamIndex.Player);
            // One frame lets the new body's components start before the test uses it.
            Engine.Step(0.02f);
            return body;
        }

        public static CharacterBody Enemy(Vector3 at, float health = 1000f)
        {
            var body = Spawn(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody"), at, TeamIndex.Monster);
            body.baseMaxHealth = health;
            // Max health is recalculated first and current health set afterwards, so the enemy
            // starts full, for example 1000 of 1000.
            body.RecalculateStats();
            body.healthComponent.health = health;
            return body;
        }

        /// <summary>
        /// A missing attacker becomes a null attacker object rather than an exception.
        /// </summary>
        public static void Hit(CharacterBody victim, CharacterBody attacker, float damage, float proc = 1f,
                               DotController.DotIndex dot = DotController.DotIndex.None) =>
            victim.healthComponent.TakeDamage(new DamageInfo { damage = damage, attacker = attacker ? attacker.gameObject : null, procCoefficient = proc, dotIndex = dot });

        public static GnarRageController Rage(CharacterBody b) => b.GetComponent<GnarRageController>();

        // Ends a test: every body, projectile and effect goes, and time runs at normal speed.
        public static void Clear()
        {
            Time.timeScale = 1f;
            // ToArray copies each instance list first, because destroying while iterating would
            // change the list.
            foreach (var b in CharacterBody.readOnlyInstancesList.ToArray()) Object.Destroy(b.gameObject);
            foreach (var p in RoR2.Projectile.ProjectileController.instancesList.ToArray()) Object.Destroy(p.gameObject);
            // The frame step and FlushDestroys make the destroyed objects really disappear before
            // the next test starts.
            Engine.Step(0.02f);
            Engine.FlushDestroys();
            // Emptying the spawned list lets the next test count effects from zero.
            EffectManager.spawned.Clear();
        }
    }

    public abstract class HostTest : IDisposable
    {
        /// <summary>
        /// Errors logged before this test are discarded, so Dispose judges only what this test
        /// caused.
        /// </summary>
        protected HostTest() { _ = Host.Plugin; Engine.Errors.Clear(); }
        public virtual void Dispose()
        {
            Host.Clear();
            // Checked after Clear, so errors raised during teardown also fail the test.
            Assert.Empty(Engine.Errors);
        }
    }
}
