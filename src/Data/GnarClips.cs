using System;
using System.Collections.Generic;
using UnityEngine;

namespace GnarSurvivor.Data
{
    public enum KeyframeChannel
    {
        Position,
        Rotation,
        Scale,
    }

    /// <summary>One clip, ready for GnarAnimDriver: per track a joint name, channel, key times and
    /// key values (vec for Position/Scale, rot for Rotation).</summary>
    public sealed class GnarClip
    {
        public string name;
        public float duration;
        public string[] joints;
        public float[][] times;
        public KeyframeChannel[] types;
        public Vector3[][] vec;
        public Quaternion[][] rot;
        // Track -> joint index for the rig layout named by cachedFor (set by the driver).
        public int[] cachedMap;
        public string cachedFor;
    }

    /// <summary>The clips of one form, found by name.</summary>
    public sealed class GnarClipSet
    {
        public GnarClip[] clips;
        private readonly Dictionary<string, GnarClip> byName = new Dictionary<string, GnarClip>();

        public GnarClip Find(string name) => name != null && byName.TryGetValue(name, out GnarClip c) ? c : null;

        public static GnarClipSet Load(string json)
        {
            var file = JsonUtility.FromJson<ClipFile>(json);
            var set = new GnarClipSet { clips = new GnarClip[file.clips.Length] };
            for (int i = 0; i < file.clips.Length; i++)
            {
                set.clips[i] = Convert(file.clips[i]);
                set.byName[set.clips[i].name] = set.clips[i];
            }
            return set;
        }

        private static GnarClip Convert(ClipEntry e)
        {
            int n = e.tracks?.Length ?? 0;
            var c = new GnarClip
            {
                name = e.name,
                duration = e.duration,
                joints = new string[n],
                times = new float[n][],
                types = new KeyframeChannel[n],
                vec = new Vector3[n][],
                rot = new Quaternion[n][],
            };
            for (int i = 0; i < n; i++)
            {
                TrackEntry t = e.tracks[i];
                c.joints[i] = t.joint;
                c.times[i] = t.times ?? new float[0];
                c.types[i] = (KeyframeChannel)Enum.Parse(typeof(KeyframeChannel), t.channel, true);
                int k = c.times[i].Length;
                // Rotation keys are 4 floats (xyzw) each, Position and Scale keys 3 (xyz).
                if (c.types[i] == KeyframeChannel.Rotation)
                {
                    c.rot[i] = new Quaternion[k];
                    for (int j = 0; j < k; j++) c.rot[i][j] = new Quaternion(t.values[j * 4], t.values[j * 4 + 1], t.values[j * 4 + 2], t.values[j * 4 + 3]);
                }
                else
                {
                    c.vec[i] = new Vector3[k];
                    for (int j = 0; j < k; j++) c.vec[i][j] = new Vector3(t.values[j * 3], t.values[j * 3 + 1], t.values[j * 3 + 2]);
                }
            }
            return c;
        }

        // File shape: { "clips": [ { "name", "duration", "tracks": [ { "joint", "channel", "times", "values" } ] } ] }.
        [Serializable]
        private class ClipFile
        {
            public ClipEntry[] clips;
        }

        [Serializable]
        private class ClipEntry
        {
            public string name;
            public float duration;
            public TrackEntry[] tracks;
        }

        // channel is "Position", "Rotation" or "Scale"; values are flat, League units for positions.
        [Serializable]
        private class TrackEntry
        {
            public string joint;
            public string channel;
            public float[] times;
            public float[] values;
        }
    }
}
