/*
 * Lets Commando's item display rules place items on Gnar's rigs. CaptureFromCommando must run
 * first: it keeps Commando's rule set and records each named ChildLocator bone's rotation relative
 * to the model root, its scale relative to the root's scale, and Commando's head height. Attach
 * then creates, for each recorded name, an anchor under a matching Gnar joint (from BoneMap, else
 * a spine fallback) that copies that rotation and a scale adjusted by the ratio of Gnar's head
 * height to Commando's. The returned pairs go into the ChildLocator under Commando's names, so the
 * same rules resolve to the anchors. Refresh rebuilds the displays after the anchors change.
 */
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace GnarSurvivor.Model
{
    /// <summary>Item display support for Gnar (both forms).
    /// Gnar's bones don't match Commando's, so we reuse Commando's ItemDisplayRuleSet and
    /// capture rest-pose frames (relative to the model root) from Commando's model. For Gnar we create
    /// per-item anchor transforms under his own bones with those same frames; his ChildLocator points
    /// at the anchors. Scale is the head-height ratio x BuildFactor.</summary>
    public static class GnarItemDisplays
    {
        /// <summary>
        /// Stays null until a capture succeeds; while it is null, Attach returns no anchors.
        /// </summary>
        public static ItemDisplayRuleSet RuleSet { get; private set; }

        // Fraction of the head-height ratio used to size items on him.
        private const float BuildFactor = 0.9f;

        public static void CaptureFromCommando(GameObject commandoBody)
        {
            Transform modelTransform = commandoBody ? commandoBody.GetComponent<ModelLocator>()?.modelTransform : null;
            CharacterModel commandoModel = modelTransform ? modelTransform.GetComponent<CharacterModel>() : null;
            ChildLocator commandoChildLocator = modelTransform ? modelTransform.GetComponent<ChildLocator>() : null;
            if (!commandoModel || !commandoChildLocator || !commandoModel.itemDisplayRuleSet)
            {
                GnarPlugin.Log.LogWarning("Commando item display rules not found; Gnar will not show items.");
                return;
            }
            RuleSet = commandoModel.itemDisplayRuleSet;
            // Multiplying a world rotation by this gives it in the model root's frame, so the
            // frame can later be re-based on Gnar's root.
            Quaternion toRoot = Quaternion.Inverse(modelTransform.rotation);
            // The x component of lossyScale serves as the uniform scale reference; the floor
            // prevents dividing by zero.
            float commandoScaleRef = Mathf.Max(1e-6f, modelTransform.lossyScale.x);
            foreach (ChildLocator.NameTransformPair pair in commandoChildLocator.transformPairs)
            {
                if (!pair.transform || string.IsNullOrEmpty(pair.name)) continue;
                // Keyed by locator name; a name repeated in the locator keeps its last entry, and
                // a repeat capture overwrites entries.
                commandoFrames[pair.name] = new BoneFrame
                {
                    Rotation = toRoot * pair.transform.rotation,
                    Scale = pair.transform.lossyScale.x / commandoScaleRef,
                };
            }
            Transform commandoHead = commandoChildLocator.FindChild("Head");
            // Head height is in root space times root scale, which gives world units for a
            // uniformly scaled root; without a Head entry it falls back to 1.6.
            commandoHeight = commandoHead
                ? modelTransform.InverseTransformPoint(commandoHead.position).y * commandoScaleRef
                : 1.6f;
        }

        /// <summary>Create per-item anchors under Gnar's bones; returns pairs for his ChildLocator.</summary>
        public static List<ChildLocator.NameTransformPair> Attach(Transform modelRoot, GnarRig rig)
        {
            var pairs = new List<ChildLocator.NameTransformPair>();
            // An empty list means no anchors, either because capture has not run or because it
            // found no head height.
            if (!RuleSet || rig == null || commandoFrames.Count == 0 || commandoHeight < 0.01f) return pairs;
            Transform head = rig.Joint("Head");
            if (!head) return pairs;
            float modelScaleRef = Mathf.Max(1e-6f, modelRoot.lossyScale.x);
            // For example, a Gnar head at 0.8 world units against Commando's 1.6 gives 0.5, and
            // BuildFactor makes it 0.45.
            float heightRatio = modelRoot.InverseTransformPoint(head.position).y * modelScaleRef / commandoHeight;
            heightRatio *= BuildFactor;
            // Bones that BoneMap does not cover, or whose candidate joints are all missing, attach
            // to Spine3, then Spine2, then the first joint.
            Transform fallback = rig.Joint("Spine3") ?? rig.Joint("Spine2") ?? rig.joints[0];
            foreach (KeyValuePair<string, BoneFrame> kv in commandoFrames)
            {
                Transform host = null;
                // Lookup ignores case; candidate joint names are tried in order and the first one
                // found wins.
                if (BoneMap.TryGetValue(kv.Key, out string[] names))
                    foreach (string n in names)
                    {
                        host = rig.Joint(n);
                        if (host) break;
                    }
                if (!host) host = fallback;
                var anchor = new GameObject("IDRS_" + kv.Key).transform;
                // With worldPositionStays false the anchor sits at the host joint's origin; only
                // rotation and scale come from Commando, not position.
                anchor.SetParent(host, false);
                // Sets world rotation, so the anchor's orientation relative to Gnar's root matches
                // Commando's bone relative to its root, whatever the host joint's own orientation.
                anchor.rotation = modelRoot.rotation * kv.Value.Rotation;
                // Dividing by the host's world scale makes the anchor's world scale equal the
                // captured scale × heightRatio × root scale. For example, captured 1, ratio 0.45,
                // root 1 and host 0.5 give a local scale of 0.9 and a world scale of 0.45.
                anchor.localScale = Vector3.one * (kv.Value.Scale * heightRatio * modelScaleRef / Mathf.Max(1e-6f, host.lossyScale.x));
                pairs.Add(new ChildLocator.NameTransformPair { name = kv.Key, transform = anchor });
            }
            return pairs;
        }

        /// <summary>Reapply equipped items so the displays bind to the current form's anchors.</summary>
        public static void Refresh(CharacterModel model, CharacterBody body)
        {
            // Order matters: the current equipment and key item are saved, every display is
            // cleared, items are rebuilt from the inventory, and the saved indices are set again.
            // Clearing to None first means the final Set calls change from None, so those displays
            // are recreated on the current anchors.
            Inventory inventory = body ? body.inventory : null;
            if (!model || !model.itemDisplayRuleSet || !inventory) return;
            var equipment = model.currentEquipmentDisplayIndex;
            var keyItem = model.currentKeyItemDisplayIndex;
            model.DisableAllItemDisplays();
            if (equipment != EquipmentIndex.None) model.SetEquipmentDisplay(EquipmentIndex.None);
            if (keyItem != KeyItemIndex.None) model.SetKeyItemDisplay(KeyItemIndex.None);
            model.UpdateItemDisplay(inventory);
            if (equipment != EquipmentIndex.None) model.SetEquipmentDisplay(equipment);
            if (keyItem != KeyItemIndex.None) model.SetKeyItemDisplay(keyItem);
        }

        // Rest-pose rotation (relative to the model root) + scale-vs-model-root per Commando bone; captured at load.
        private static readonly Dictionary<string, BoneFrame> commandoFrames = new Dictionary<string, BoneFrame>();
        /// <summary>
        /// Zero until capture runs; Attach treats anything under 0.01 as not captured.
        /// </summary>
        private static float commandoHeight;

        /// <summary>Commando bone name -> Gnar joint name(s), tried in order so any is optional.</summary>
        private static readonly Dictionary<string, string[]> BoneMap =
            new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
            {
                { "Base", new[] { "Root" } }, { "Root", new[] { "Root" } }, { "Pelvis", new[] { "Pelvis", "Root" } },
                { "Stomach", new[] { "Spine1" } }, { "Chest", new[] { "Spine3", "Spine2" } }, { "Neck", new[] { "Neck" } }, { "Head", new[] { "Head" } },
                { "ShoulderL", new[] { "L_Clavicle" } }, { "ShoulderR", new[] { "R_Clavicle" } },
                { "UpperArmL", new[] { "L_Shoulder" } }, { "UpperArmR", new[] { "R_Shoulder" } },
                { "LowerArmL", new[] { "L_Elbow" } }, { "LowerArmR", new[] { "R_Elbow" } },
                { "HandL", new[] { "L_Hand" } }, { "HandR", new[] { "R_Hand" } },
                { "GunL", new[] { "L_Hand" } }, { "GunR", new[] { "R_Hand" } },
                { "MuzzleLeft", new[] { "L_Hand" } }, { "MuzzleRight", new[] { "R_Hand" } },
                { "ThighL", new[] { "L_Hip" } }, { "ThighR", new[] { "R_Hip" } },
                { "CalfL", new[] { "L_Knee" } }, { "CalfR", new[] { "R_Knee" } },
                { "FootL", new[] { "L_Foot", "L_Ankle" } }, { "FootR", new[] { "R_Foot", "R_Ankle" } },
                { "ToeL", new[] { "L_Toe" } }, { "ToeR", new[] { "R_Toe" } },
            };

        private struct BoneFrame { public Quaternion Rotation; public float Scale; }
    }
}
