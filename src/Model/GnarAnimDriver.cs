/*
 * Plays keyframed clips on a bound GnarRig by sampling per-joint channels and writing the result
 * onto the joints' local position, rotation and scale in LateUpdate. Bind must run first: it sizes
 * the per-joint buffers and seeds them with the rest pose, and Update and LateUpdate do nothing
 * until a rig is bound. Each Update picks a locomotion clip from the motor's grounded state and
 * horizontal speed when no action is playing, then advances clip time. Starting a clip while
 * another plays freezes the last output pose and crossfades from it. Actions from PlayAction
 * suspend locomotion until they end, then chain to an optional follow-up clip or return to
 * locomotion.
 */
using System;
using GnarSurvivor.Data;
using RoR2;
using UnityEngine;

namespace GnarSurvivor.Model
{
    /// <summary>Drives one GnarRig: plays clips (with blending + time scale) and locomotion states
    /// by overriding the rig's joint local transforms in LateUpdate. Attached to a skin's model object,
    /// so it drives whichever form is active.</summary>
    public sealed class GnarAnimDriver : MonoBehaviour
    {
        private GnarRig rig;
        private GnarClipSet clips;

        /// <summary>
        /// The cur arrays hold the pose sampled from the current clip, snap the output pose frozen
        /// when the next clip began, and out what LateUpdate writes; all are indexed by rig joint.
        /// Joints a clip does not animate keep their cur values from the previous clip or the rest
        /// pose.
        /// </summary>
        private Vector3[] curPos, snapPos, outPos;
        private Vector3[] curScl, snapScl, outScl;
        private Quaternion[] curRot, snapRot, outRot;
        private bool hasSnap;

        private GnarClip clip;
        private float time, speed = 1f;
        private bool loop;

        // action chaining
        private string thenClip;
        private bool thenLoop;
        /// <summary>
        /// blendT rises from 0 to 1 over blendDur seconds; 1 means no crossfade is running.
        /// </summary>
        private float blendDur, blendT = 1f;

        // state
        private bool isAction;
        /// <summary>
        /// Seconds a finished non-looping action stays frozen on its last frame before it chains or
        /// ends.
        /// </summary>
        private float actionHold;
        private string actionName;
        public bool IsActionPlaying => isAction;
        public string CurrentClipName => clip == null ? "" : clip.name;

        private CharacterBody body;
        private CharacterMotor motor;
        /// <summary>
        /// nextAlt is the idle time before an alternate idle plays; it starts at 9 and is then
        /// re-rolled between 8 and 16.
        /// </summary>
        private float idleTimer, nextAlt = 9f;
        /// <summary>
        /// The values "" and "?" match no state name, so either one makes the next UpdateLocomotion
        /// start a clip.
        /// </summary>
        private string locoState = "";

        // Locomotion thresholds tuned per form, set by GnarModelController.
        public float runSpeedBaseline = 6.5f;

        /// <summary>
        /// Clearing clip and hasSnap means the first clip on the new rig starts without a
        /// crossfade, because BeginClip only snapshots when a clip is already playing.
        /// </summary>
        public void Bind(GnarRig newRig, GnarClipSet newClips)
        {
            rig = newRig;
            clips = newClips;
            int jc = rig.joints.Length;
            curPos = new Vector3[jc]; snapPos = new Vector3[jc]; outPos = new Vector3[jc];
            curScl = new Vector3[jc]; snapScl = new Vector3[jc]; outScl = new Vector3[jc];
            curRot = new Quaternion[jc]; snapRot = new Quaternion[jc]; outRot = new Quaternion[jc];
            for (int i = 0; i < jc; i++)
            {
                curPos[i] = rig.data.restPos[i];
                curRot[i] = rig.data.restRot[i];
                curScl[i] = rig.data.restScale[i];
            }
            hasSnap = false;
            clip = null;
            isAction = false;
            locoState = "";
            var cm = GetComponent<CharacterModel>();
            body = cm ? cm.body : null;
            motor = body ? body.GetComponent<CharacterMotor>() : null;
        }

        /// <summary>
        /// Replaces the body and motor that Bind read from the CharacterModel; with no motor,
        /// locomotion treats the character as grounded and still.
        /// </summary>
        public void SetBody(CharacterBody b) { body = b; motor = b ? b.GetComponent<CharacterMotor>() : null; }

        /// <summary>Play a raw clip duration-fitted to <paramref name="duration"/> (<=0 = clip length).
        /// Chains to <paramref name="then"/> (looping if <paramref name="thenLooping"/>) when it ends.
        /// Returns the resulting playtime, for anim-duration-based skills.</summary>
        public float PlayAction(string name, float duration = -1f, float blend = 0.08f,
            float startTime = 0f, string then = null, bool thenLooping = true, bool loopAction = false, float holdLast = 0f)
        {
            GnarClip c = clips?.Find(name);
            if (c == null) return 0f;
            // Time scale fits the clip to the requested duration: a 1.2 s clip asked to last 0.6 s
            // gets 2.0 and the method returns 1.2 / 2.0 = 0.6. A duration of 0 or less, or a clip
            // of 0.01 s or less, plays at 1. A missing clip returns 0 and changes nothing.
            float ts = duration > 0f && c.duration > 0.01f ? c.duration / duration : 1f;
            // With loopAction true, Advance wraps time and never reaches the end-of-action branch,
            // so the action lasts until CancelAction or another PlayAction replaces it.
            BeginClip(c, loopAction, ts, blend, startTime);
            isAction = true;
            actionName = name;
            thenClip = then;
            thenLoop = thenLooping;
            actionHold = holdLast;
            return c.duration / ts;
        }

        /// <summary>Drop the current action immediately and resume locomotion (animation cancel).</summary>
        public void CancelAction()
        {
            if (!isAction) return;
            isAction = false;
            // The action clip keeps playing until the next Update, where locomotion starts its
            // clip and crossfades from it.
            locoState = ""; // force re-resolve next update
        }

        private void BeginClip(GnarClip c, bool looping, float spd, float blend, float startTime)
        {
            // out holds the last pose actually shown, including any half-finished crossfade, so a
            // new blend begins from what is on screen and does not jump.
            if (clip != null) { Array.Copy(outPos, snapPos, outPos.Length); Array.Copy(outRot, snapRot, outRot.Length); Array.Copy(outScl, snapScl, outScl.Length); hasSnap = true; }
            clip = c; time = startTime; loop = looping; speed = spd;
            // A blend of 0 or less sets blendT to 1, so Sample uses the new clip at once.
            blendDur = blend; blendT = blend > 0f ? 0f : 1f;
            ResolveMap(c);
        }

        /// <summary>
        /// Maps each clip track to a rig joint index and caches the map on the clip under
        /// rig.data.key, so switching rigs rebuilds the map and a repeat on the same rig skips the
        /// lookups. Sample skips tracks whose index is negative.
        /// </summary>
        private void ResolveMap(GnarClip c)
        {
            if (c.cachedFor == rig.data.key && c.cachedMap != null) return;
            int[] map = new int[c.joints.Length];
            for (int i = 0; i < map.Length; i++) map[i] = rig.FindJoint(c.joints[i]);
            c.cachedMap = map;
            c.cachedFor = rig.data.key;
        }

        private void Update()
        {
            if (rig == null || clips == null) return;
            // Locomotion runs before Advance, so a clip started here already advances by this
            // frame's delta.
            if (!isAction) UpdateLocomotion();
            Advance(Time.deltaTime);
        }

        private void LateUpdate()
        {
            if (rig == null || clip == null) return;
            Sample();
            var joints = rig.joints;
            for (int i = 0; i < joints.Length; i++)
            {
                Transform j = joints[i];
                j.localPosition = outPos[i];
                j.localRotation = outRot[i];
                j.localScale = outScl[i];
            }
        }

        private void Advance(float dt)
        {
            if (clip == null) return;
            time += dt * speed;
            // blendT advances in unscaled time, so crossfade length does not depend on clip speed.
            if (blendT < 1f) blendT = blendDur <= 0f ? 1f : Mathf.Min(1f, blendT + dt / blendDur);
            // A clip of 0.001 s or less never wraps or finishes here, so an action on it lasts
            // until it is cancelled or replaced.
            if (clip.duration <= 0.001f) return;

            if (loop)
            {
                // Modulo keeps the overshoot: a 1.0 s loop at time 1.25 resumes at 0.25.
                if (time >= clip.duration) time %= clip.duration;
                return;
            }
            if (time < clip.duration) return;
            time = clip.duration;
            if (!isAction) return;                 // locomotion clip ended → re-resolve
            // The hold runs down by real frame time while the pose stays clamped on the last
            // frame.
            if (actionHold > 0f) { actionHold -= dt; return; }
            if (thenClip != null)
            {
                GnarClip next = clips.Find(thenClip);
                thenClip = null;
                if (next != null)
                {
                    // The follow-up always starts from its first frame at speed 1 with a 0.12 s
                    // crossfade.
                    BeginClip(next, thenLoop, 1f, 0.12f, 0f);
                    // A looping follow-up hands control back to locomotion; "?" makes the next
                    // UpdateLocomotion start its state clip and crossfade from this one.
                    isAction = !thenLoop;
                    if (thenLoop) locoState = "?"; // re-resolve locomotion next update
                    return;
                }
            }
            // Reached with no follow-up or when the named one is missing.
            isAction = false;
            locoState = "";
        }

        private void Sample()
        {
            GnarClip c = clip;
            int[] map = c.cachedMap;
            float t = Mathf.Clamp(time, 0f, c.duration);
            for (int i = 0; i < map.Length; i++)
            {
                int bi = map[i];
                if (bi < 0) continue;
                float[] kt = c.times[i];
                int n = kt.Length;
                if (n == 0) continue;
                // BinarySearch needs each key time array sorted ascending. An exact hit uses that
                // key, before the first or after the last clamps to the end key, otherwise the
                // code interpolates. For keys 0, 0.5 and 1.0 at t = 0.75, the search returns ~2,
                // so a = 1, b = 2 and f = 0.5. The 1e-5 floor keeps duplicate key times from
                // dividing by zero.
                int idx = Array.BinarySearch(kt, t), a, b;
                float f;
                if (idx >= 0) { a = idx; b = idx; f = 0f; }
                else { int ins = ~idx; if (ins <= 0) { a = b = 0; f = 0f; } else if (ins >= n) { a = b = n - 1; f = 0f; } else { a = ins - 1; b = ins; f = (t - kt[a]) / Mathf.Max(1e-5f, kt[b] - kt[a]); } }
                // Only Position and Rotation are named; every other channel type is read from vec
                // as scale.
                switch (c.types[i])
                {
                    case KeyframeChannel.Position: curPos[bi] = a == b ? c.vec[i][a] : Vector3.LerpUnclamped(c.vec[i][a], c.vec[i][b], f); break;
                    case KeyframeChannel.Rotation: curRot[bi] = a == b ? c.rot[i][a] : Quaternion.SlerpUnclamped(c.rot[i][a], c.rot[i][b], f); break;
                    default: curScl[bi] = a == b ? c.vec[i][a] : Vector3.LerpUnclamped(c.vec[i][a], c.vec[i][b], f); break;
                }
            }

            int jc = curPos.Length;
            if (hasSnap && blendT < 1f)
            {
                // Smoothstep eases the crossfade in and out: blendT 0.25 gives 0.0625 × 2.5 =
                // 0.15625.
                float bt = blendT * blendT * (3f - 2f * blendT);
                for (int i = 0; i < jc; i++)
                {
                    outPos[i] = Vector3.Lerp(snapPos[i], curPos[i], bt);
                    outRot[i] = Quaternion.Slerp(snapRot[i], curRot[i], bt);
                    outScl[i] = Vector3.Lerp(snapScl[i], curScl[i], bt);
                }
            }
            else
            {
                Array.Copy(curPos, outPos, jc);
                Array.Copy(curRot, outRot, jc);
                Array.Copy(curScl, outScl, jc);
            }
        }

        private string IdleName => rig.isMega ? "idle1_base" : "idle1";
        private string RunName => rig.isMega ? "run" : "run1";

        /// <summary>
        /// With no motor the character counts as grounded at zero speed, so it stays in idle.
        /// </summary>
        private void UpdateLocomotion()
        {
            bool grounded = true;
            float hSpeed = 0f;
            if (motor)
            {
                grounded = motor.isGrounded;
                Vector3 v = motor.velocity;
                v.y = 0f;
                hSpeed = v.magnitude;
            }

            string want;
            if (!grounded) want = "air";
            else if (hSpeed > 0.6f) want = "run";
            else want = "idle";

            // A clip starts only when the state changes. Idle starts at a random offset of up to
            // 0.5 s and falls back to "idle1" when the form's idle is missing.
            if (want != locoState)
            {
                locoState = want;
                idleTimer = 0f;
                if (want == "idle")
                    BeginClip(clips.Find(IdleName) ?? clips.Find("idle1"), true, 1f, 0.2f, UnityEngine.Random.value * 0.5f);
                else if (want == "run")
                    BeginClip(clips.Find(RunName), true, 1f, 0.15f, 0f);
                else
                {
                    GnarClip airClip = rig.isMega ? clips.Find("channel_loop") : clips.Find("knockup_loop");
                    // When the air clip is missing, the state still becomes "air" and the previous
                    // clip keeps playing.
                    if (airClip != null) BeginClip(airClip, true, 1f, 0.15f, 0f);
                }
            }

            if (want == "run")
            {
                // Tie evaluated clip playtime (clip length / speed) to real distance covered.
                // Example: 13 m/s over a 6.5 baseline gives 2.0, times 1.15 for mini gives 2.3. 3
                // m/s gives 0.46, which clamps to 0.6.
                float target = Mathf.Clamp(hSpeed / runSpeedBaseline, 0.6f, 2.2f);
                // Recomputed every frame while running, so the playback rate follows velocity
                // without restarting the clip.
                speed = target * (rig.isMega ? 1f : 1.15f); // mini reads a touch snappier
            }
            else if (want == "idle")
            {
                // PlayAction and the run branch also set speed, which is a shared field, so idle
                // pins it back to 1 each frame.
                speed = 1f;
                idleTimer += Time.deltaTime;
                // Once nextAlt seconds of unbroken idle pass, a random alternate plays as an
                // action that chains back to the idle clip. The default looping follow-up then
                // returns control to locomotion. Changing state resets idleTimer.
                if (idleTimer > nextAlt && clip != null)
                {
                    idleTimer = 0f;
                    nextAlt = UnityEngine.Random.Range(8f, 16f);
                    string[] alts = rig.isMega
                        ? new[] { "idle1_alt_c" }
                        : new[] { "idle1_alt_a", "idle1_alt_b", "idle1_alt_c", "idle1_alt_d" };
                    // Random.Range with int arguments excludes the upper bound, so every index in
                    // alts can be picked.
                    PlayAction(alts[UnityEngine.Random.Range(0, alts.Length)], -1f, 0.2f, 0f, IdleName);
                }
            }
            else speed = 1f;
        }
    }
}
