/*
 * Gives a projectile ghost a mesh that matches its owner's skin and form, then spins it. Each time
 * the ghost is enabled it resolves again: Update retries Resolve every frame until the owner body
 * is found through the ghost's authority transform, or until 0.25 s of age has passed, after which
 * it builds with skin 0. Resolve asks GnarAssets for the named prop mesh, falls back to a shared
 * rock shape for "rock", and falls back to a primitive sphere when no mesh is found. Spin builds
 * up per axis and is composed after meshEuler each frame.
 */
using GnarSurvivor.Data;
using GnarSurvivor.Model;
using UnityEngine;

namespace GnarSurvivor.Projectiles
{
    /// <summary>Builds and animates the ghost of a Gnar projectile: a prop mesh matching the owner's skin.</summary>
    public sealed class GnarProjectileGhost : MonoBehaviour
    {
        public string match;        // prop name
        public bool mega;
        public float scale;
        public Vector3 meshEuler;
        public Vector3 spin;        // deg/s

        private Transform meshT;
        private float age;
        private bool built;
        private Vector3 spinAngle;

        static bool loggedMesh;

        /// <summary>
        /// Clearing age and built makes the next Update resolve again; meshT and spinAngle carry
        /// over.
        /// </summary>
        private void OnEnable() { age = 0f; built = false; }

        private void Update()
        {
            if (!built)
            {
                age += Time.deltaTime;
                // The owner/skin can be a frame late on a fresh spawn; retry briefly.
                built = Resolve() || age > 0.25f;
            }
            if (meshT)
            {
                spinAngle += spin * Time.deltaTime;
                // Spin is applied in the frame already turned by meshEuler, so spin axes follow
                // the mesh's base orientation.
                meshT.localRotation = Quaternion.Euler(meshEuler) * Quaternion.Euler(spinAngle);
            }
        }

        private bool Resolve()
        {
            var ghost = GetComponent<RoR2.Projectile.ProjectileGhostController>();
            Transform auth = ghost ? ghost.authorityTransform : null;
            var proj = auth ? auth.GetComponent<RoR2.Projectile.ProjectileController>() : null;
            var owner = proj && proj.owner ? proj.owner.GetComponent<RoR2.CharacterBody>() : null;
            // Once the window has passed, a missing owner no longer blocks the build, and skin 0
            // is used.
            if (!owner && age < 0.25f) return false;   // wait for the owner; caller builds after the retry window

            int skin = 0;
            var ctrl = owner ? GnarModelController.Of(owner) : null;
            // Clamps the -1 that a not-yet-built controller reports.
            if (ctrl) skin = Mathf.Max(0, ctrl.skinListIndex);

            Mesh mesh = GnarAssets.BuildProp(skin, mega, match, scale, out Material mat);
            if (!mesh && match == "rock")
            {
                // Projectile-only prop missing: fall back to the shared rock shape.
                mesh = GnarAssets.BuildRock(0.85f);
                mat = GnarAssets.GetMaterial(null, "rock");
            }
            // loggedMesh is static, so only the first resolve across all ghosts is logged.
            if (!loggedMesh)
            {
                loggedMesh = true;
                GnarPlugin.Log.LogInfo($"[prop] {match}: mesh {(mesh ? mesh.vertexCount + " verts" : "MISSING")}, material {(mat ? mat.name : "NONE")}");
            }

            if (!meshT)
            {
                var go = new GameObject("Mesh");
                go.transform.SetParent(transform, false);
                go.transform.localRotation = Quaternion.Euler(meshEuler);
                meshT = go.transform;
                // Only the first resolve creates the child; if it has no mesh, a sphere stands in
                // and Resolve stops here.
                if (!mesh)
                {
                    // never-crash fallback: a plain boulder
                    var sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    // Destroying the collider stops the sphere from colliding.
                    Destroy(sphere.GetComponent<Collider>());
                    sphere.transform.SetParent(meshT, false);
                    sphere.transform.localScale = Vector3.one * 0.9f;
                    sphere.GetComponent<MeshRenderer>().sharedMaterial = GnarAssets.GetMaterial(null, "rock");
                    return true;
                }
            }

            // On later resolves with no mesh, the existing child keeps whatever it already shows.
            if (mesh)
            {
                if (!meshT.GetComponent<MeshFilter>())
                {
                    // First mesh on this child: a sphere fallback from an earlier resolve goes.
                    for (int i = meshT.childCount - 1; i >= 0; i--) Destroy(meshT.GetChild(i).gameObject);
                    meshT.gameObject.AddComponent<MeshFilter>();
                    meshT.gameObject.AddComponent<MeshRenderer>();
                }
                meshT.GetComponent<MeshFilter>().sharedMesh = mesh;
                meshT.GetComponent<MeshRenderer>().sharedMaterial = mat;
            }
            return true;
        }

    }
}
