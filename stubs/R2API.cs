// Stand-in for R2API (content, language, prefab, skins, stats and networking-compatibility modules): registrations go
// into the stand-in game's catalogs and language table. Also the small game-side pieces KinematicCharacterController
// (motor ungrounding), HG.BlendableTypes and the RoR2.Networking namespace.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using RoR2.Skills;
using UnityEngine;
namespace R2API
{
    public static partial class ContentAddition
    {
        static readonly List<GameObject> projectiles = new();
        static readonly HashSet<Type> states = new();
        static bool Add<T>(List<T> list, T o) where T : UnityEngine.Object { if (!o || list.Contains(o)) return false; list.Add(o); return true; }
        public static bool AddBody(GameObject bodyPrefab) => Add(BodyCatalog.prefabs, bodyPrefab);
        public static bool AddSurvivorDef(SurvivorDef survivorDef) => Add(SurvivorCatalog.defs, survivorDef);
        public static bool AddSkillDef(SkillDef skillDef) => Add(SkillCatalog.defs, skillDef);
        public static bool AddSkillFamily(SkillFamily skillFamily) => Add(SkillCatalog.families, skillFamily);
        public static bool AddBuffDef(BuffDef buffDef) => BuffCatalog.Add(buffDef);
        public static bool AddProjectile(GameObject projectilePrefab) => Add(projectiles, projectilePrefab);
        public static bool AddEntityState(Type entityStateType, out bool wasAdded) => wasAdded = entityStateType != null && states.Add(entityStateType);
    }
    public static partial class LanguageAPI { public static void Add(string key, string value) { if (key != null) Language.tokens[key] = value; } }
    public static partial class PrefabAPI { public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true) => Engine.Clone(g, true, nameToSet); }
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
            // Only the name and icon are copied, while R2API also fills the new skin from the
            // other fields of info, such as the root object, base skins, renderer infos and
            // replacements.
            var s = ScriptableObject.CreateInstance<SkinDef>(); s.name = info.Name; s.icon = info.Icon; return s;
        }
        public static bool AddSkinToCharacter(GameObject bodyPrefab, SkinDef skin)
        {
            var ml = bodyPrefab ? bodyPrefab.GetComponent<ModelLocator>() : null;
            var msc = ml && ml.modelTransform ? ml.modelTransform.GetComponent<ModelSkinController>() : null;
            if (!msc || !skin) return false;
            msc.skins = (msc.skins ?? new SkinDef[0]).Append(skin).ToArray(); return true;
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
    public partial class NetworkCompatibility : Attribute { public NetworkCompatibility(CompatibilityLevel compatibility, VersionStrictness versionStrictness) { } }
}
namespace KinematicCharacterController { public partial class KinematicCharacterMotor : MonoBehaviour { internal bool mustUnground; public void ForceUnground(float time = 0.1f) => mustUnground = true; } }
namespace HG.BlendableTypes
{
    [Serializable] public partial struct BlendableFloat { public float value, alpha; public static implicit operator BlendableFloat(float v) => new BlendableFloat { value = v, alpha = 1f }; }
    [Serializable] public partial struct BlendableVector3 { public Vector3 value; public float alpha; public static implicit operator BlendableVector3(Vector3 v) => new BlendableVector3 { value = v, alpha = 1f }; }
}
namespace RoR2.Networking { public partial class NetworkManagerSystem { } }
