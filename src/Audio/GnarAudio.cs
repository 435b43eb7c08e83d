using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace GnarSurvivor.Audio
{
    // Gnar's sound events: one PCM16 WAV per event under assets/audio, played through OsAudio.
    public static class GnarAudio
    {
        public static bool Enabled = true;
        public static float VoiceVolume = 1f;
        public static float EffectVolume = 1f;

        sealed class Wav
        {
            public int Channels, Rate;
            public byte[] Pcm;
        }

        static readonly Dictionary<string, Wav> sounds = new Dictionary<string, Wav>();
        // Game time of each event's last play, for the per-event cooldown.
        static readonly Dictionary<string, float> lastPlayed = new Dictionary<string, float>();

        // Indexes <pluginDir>/assets/audio/<event>.wav; files that are not 16-bit PCM WAV are skipped.
        public static void Init(string pluginDir, Action<string> log)
        {
            string dir = Path.Combine(pluginDir, "assets", "audio");
            if (Directory.Exists(dir))
            {
                foreach (string file in Directory.GetFiles(dir, "*.wav"))
                {
                    Wav wav = Read(File.ReadAllBytes(file));
                    if (wav != null) sounds[Path.GetFileNameWithoutExtension(file)] = wav;
                }
            }
            log?.Invoke("[audio] " + sounds.Count + " sounds found in " + dir);
        }

        public static void Shutdown()
        {
            OsAudio.Shutdown();
        }

        // A sound tied to an object plays only while that object still exists.
        public static void Play(GameObject source, string evt, bool voice = false, float cooldown = 0f, float pitch = 1f)
        {
            if (!source) return;
            Play(evt, voice, cooldown, pitch);
        }

        public static void Play(string evt, bool voice = false, float cooldown = 0f, float pitch = 1f)
        {
            if (!Enabled || evt == null || !sounds.TryGetValue(evt, out Wav wav)) return;
            // With a cooldown, the event is skipped until that many seconds have passed since it last played.
            if (cooldown > 0f && lastPlayed.TryGetValue(evt, out float last) && Time.time - last < cooldown) return;
            lastPlayed[evt] = Time.time;
            OsAudio.Play(wav.Channels, wav.Rate, wav.Pcm, voice ? VoiceVolume : EffectVolume, pitch);
        }

        // RIFF/WAVE: walks the chunks for "fmt " (PCM format 1, 16 bits) and "data"; null if either is missing.
        static Wav Read(byte[] b)
        {
            if (b.Length < 12 || BitConverter.ToUInt32(b, 0) != 0x46464952 || BitConverter.ToUInt32(b, 8) != 0x45564157) return null;
            Wav wav = null;
            for (int p = 12; p + 8 <= b.Length;)
            {
                string id = System.Text.Encoding.ASCII.GetString(b, p, 4);
                int size = Math.Min(BitConverter.ToInt32(b, p + 4), b.Length - p - 8);
                if (id == "fmt " && BitConverter.ToInt16(b, p + 8) == 1 && BitConverter.ToInt16(b, p + 22) == 16)
                    wav = new Wav { Channels = BitConverter.ToInt16(b, p + 10), Rate = BitConverter.ToInt32(b, p + 12) };
                else if (id == "data" && wav != null)
                {
                    wav.Pcm = new byte[size];
                    Buffer.BlockCopy(b, p + 8, wav.Pcm, 0, size);
                    return wav;
                }
                // Chunks are padded to an even length.
                p += 8 + size + (size & 1);
            }
            return null;
        }
    }
}
