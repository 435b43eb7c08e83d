using System;
using System.Collections.Generic;
using GnarSurvivor.Data;
using RoR2;
using UnityEngine;

namespace GnarSurvivor.Model
{
    /// <summary>Rest pose of a rig's joints, and the key naming its joint layout (the model path).</summary>
    public sealed class GnarRigData
    {
        public Vector3[] restPos;
        public Quaternion[] restRot;
        public Vector3[] restScale;
        public string key;
    }

    /// <summary>One form's model built as a joint hierarchy of GameObjects with its meshes.
    /// The root is scaled by the unit scale, so joints, meshes and clip positions stay in League
    /// units while the model stands at unit scale × League height in meters.</summary>
    public sealed class GnarRig
    {
        public GameObject root;
        public Transform[] joints;
        public GnarRigData data;
        public bool isMega;
        public Renderer[] renderers;
        public Material[] materials;
        public List<ChildLocator.NameTransformPair> itemAnchors = new List<ChildLocator.NameTransformPair>();

        private string[] jointNames;
        private GameObject[] meshObjects;
        private string[] meshNames;

        public static GnarRig Build(GnarModel model, FormEntry form, Transform parent, float unitScale, bool isMega, string name)
        {
            var rig = new GnarRig { isMega = isMega };
            rig.root = new GameObject(name);
            rig.root.transform.SetParent(parent, false);
            rig.root.transform.localScale = Vector3.one * unitScale;

            int jc = model.joints.Length;
            rig.joints = new Transform[jc];
            rig.jointNames = new string[jc];
            rig.data = new GnarRigData
            {
                restPos = new Vector3[jc],
                restRot = new Quaternion[jc],
                restScale = new Vector3[jc],
                key = model.path,
            };
            for (int i = 0; i < jc; i++)
            {
                GnarJoint j = model.joints[i];
                // Parents come before children in the file; -1 hangs the joint on the rig root.
                Transform t = new GameObject(j.name).transform;
                t.SetParent(j.parent >= 0 ? rig.joints[j.parent] : rig.root.transform, false);
                rig.data.restPos[i] = V3(j.pos, Vector3.zero);
                rig.data.restRot[i] = j.rot != null && j.rot.Length == 4 ? new Quaternion(j.rot[0], j.rot[1], j.rot[2], j.rot[3]) : Quaternion.identity;
                rig.data.restScale[i] = V3(j.scale, Vector3.one);
                t.localPosition = rig.data.restPos[i];
                t.localRotation = rig.data.restRot[i];
                t.localScale = rig.data.restScale[i];
                rig.joints[i] = t;
                rig.jointNames[i] = j.name;
            }

            int mc = model.meshes?.Length ?? 0;
            rig.renderers = new Renderer[mc];
            rig.materials = new Material[mc];
            rig.meshObjects = new GameObject[mc];
            rig.meshNames = new string[mc];
            Material mat = GnarAssets.FormMaterial(form);
            for (int i = 0; i < mc; i++)
            {
                GnarMesh m = model.meshes[i];
                // A mesh whose joint is missing rides on the first joint.
                int ji = rig.FindJoint(m.joint);
                var go = new GameObject(m.name);
                go.transform.SetParent(rig.joints[ji < 0 ? 0 : ji], false);
                go.AddComponent<MeshFilter>().sharedMesh = GnarAssets.ToMesh(m, 1f);
                var mr = go.AddComponent<MeshRenderer>();
                mr.sharedMaterial = mat;
                // Props such as the Mega rock start hidden until a skill shows them.
                if (m.hidden) go.SetActive(false);
                rig.renderers[i] = mr;
                rig.materials[i] = mat;
                rig.meshObjects[i] = go;
                rig.meshNames[i] = m.name ?? "";
            }
            return rig;
        }

        private static Vector3 V3(float[] a, Vector3 fallback) => a != null && a.Length == 3 ? new Vector3(a[0], a[1], a[2]) : fallback;

        public int FindJoint(string name)
        {
            for (int i = 0; i < jointNames.Length; i++)
                if (jointNames[i] == name) return i;
            return -1;
        }

        // A real null (not a destroyed object) when absent, so callers can chain with ??.
        public Transform Joint(string name)
        {
            int i = FindJoint(name);
            return i < 0 ? null : joints[i];
        }

        /// <summary>Shows or hides every mesh whose name contains <paramref name="name"/>.</summary>
        public void SetPropVisible(string name, bool visible)
        {
            for (int i = 0; i < meshObjects.Length; i++)
                if (meshObjects[i] && meshNames[i].IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0) meshObjects[i].SetActive(visible);
        }
    }
}
