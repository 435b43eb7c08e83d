// Stand-in for R2API (content, language, prefab, skins, stats and networking-compatibility modules): registrations go
// into the stand-in game's catalogs and language table.
using System;
using System.Linq;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace R2API
{
    public static partial class ContentAddition
    {
        public static bool AddBody(GameObject bodyPrefab) { if (!bodyPrefab || BodyCatalog.prefabs.Contains(bodyPrefab)) return false; BodyCatalog.prefabs.Add(bodyPrefab); return true; }
        public static bool AddSurvivorDef(SurvivorDef survivorDef) { if (!survivorDef || SurvivorCatalog.defs.Contains(survivorDef)) return false; SurvivorCatalog.defs.Add(survivorDef); return true; }
        public static bool AddSkillDef(SkillDef skillDef) { if (!skillDef || SkillCatalog.defs.Contains(skillDef)) return false; SkillCatalog.defs.Add(skillDef); return true; }
        public static bool AddSkillFamily(SkillFamily skillFamily) { if (!skillFamily || SkillCatalog.families.Contains(skillFamily)) return false; SkillCatalog.families.Add(skillFamily); return true; }
        public static bool AddBuffDef(BuffDef buffDef) => BuffCatalog.Add(buffDef);
        public static bool AddProjectile(GameObject projectilePrefab) { if (!projectilePrefab || ProjectileCatalog.prefabs.Contains(projectilePrefab)) return false; ProjectileCatalog.prefabs.Add(projectilePrefab); return true; }
        public static bool AddEntityState(Type entityStateType, out bool wasAdded) { wasAdded = entityStateType != null && EntityStateCatalog.states.Add(entityStateType); return wasAdded; }
    }
    public static partial class LanguageAPI
    {
        public static void Add(string key, string value) { if (key != null) Language.tokens[key] = value; }
    }
    public static partial class PrefabAPI
    {
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true) => Engine.Clone(g, true, nameToSet);
    }
    public partial struct SkinDefParamsInfo
    {
        public string Name, NameToken; public Sprite Icon; public GameObject RootObject; public SkinDef[] BaseSkins;
        public CharacterModel.RendererInfo[] RendererInfos; public SkinDefParams.GameObjectActivation[] GameObjectActivations;
        public SkinDefParams.MeshReplacement[] MeshReplacements; public SkinDefParams.ProjectileGhostReplacement[] ProjectileGhostReplacements;
        public SkinDefParams.MinionSkinReplacement[] MinionSkinReplacements;
    }
    public static partial class Skins
    {
        public static SkinDef CreateNewSkinDef(SkinDefParamsInfo info)
        {
            var p = ScriptableObject.CreateInstance<SkinDefParams>();
            p.name = info.Name + "_params";
            p.rendererInfos = info.RendererInfos ?? p.rendererInfos; p.gameObjectActivations = info.GameObjectActivations ?? p.gameObjectActivations;
            p.meshReplacements = info.MeshReplacements ?? p.meshReplacements; p.projectileGhostReplacements = info.ProjectileGhostReplacements ?? p.projectileGhostReplacements;
            p.minionSkinReplacements = info.MinionSkinReplacements ?? p.minionSkinReplacements;
            var s = ScriptableObject.CreateInstance<SkinDef>();
            s.name = info.Name; s.nameToken = info.NameToken; s.icon = info.Icon; s.rootObject = info.RootObject;
            s.baseSkins = info.BaseSkins ?? new SkinDef[0]; s.skinDefParams = p;
            return s;
        }
        public static bool AddSkinToCharacter(GameObject bodyPrefab, SkinDef skin)
        {
            var ml = bodyPrefab ? bodyPrefab.GetComponent<ModelLocator>() : null;
            var msc = ml && ml.modelTransform ? ml.modelTransform.GetComponent<ModelSkinController>() : null;
            if (!msc || !skin) return false;
            msc.skins = (msc.skins ?? new SkinDef[0]).Append(skin).ToArray();
            return true;
        }
    }
    public static partial class RecalculateStatsAPI
    {
        public partial class StatHookEventArgs { public float baseHealthAdd, armorAdd, damageMultAdd, moveSpeedMultAdd, attackSpeedMultAdd; }
        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);
        public static event StatHookEventHandler GetStatCoefficients;
        internal static void Invoke(CharacterBody body, StatHookEventArgs args) => GetStatCoefficients?.Invoke(body, args);
    }
}

namespace R2API.Utils
{
    public enum CompatibilityLevel { NoNeedForSync, EveryoneMustHaveMod }
    public enum VersionStrictness { DifferentModVersionsAreOk, EveryoneNeedSameModVersion }
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public partial class NetworkCompatibility : Attribute
    {
        public CompatibilityLevel CompatibilityLevel { get; }
        public VersionStrictness VersionStrictness { get; }
        public NetworkCompatibility(CompatibilityLevel compatibility = CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness versionStrictness = VersionStrictness.DifferentModVersionsAreOk)
        { CompatibilityLevel = compatibility; VersionStrictness = versionStrictness; }
    }
}
