/*
 * Checks GnarAudio end to end by pointing it at generated WAV files and reading back logs of the
 * streams that reach the audio device, through Host.AudioLog and Host.Streams. Each stream's log
 * records its open format, each write with its peak sample, and events such as pause, restart,
 * done, reset and close. Settings change through Set, which writes the serialized config value and
 * steps a frame so the live setting applies. Dispose restores voice lines and volume and
 * re-initialises audio from the plugin folder, so one test's sounds and settings do not carry into
 * the next.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using GnarSurvivor.Audio;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace GnarSurvivor.Tests
{
    public class AudioTests : HostTest
    {
        /// <summary>
        /// Every generated sample is plus or minus this value, so a logged peak divided by it gives
        /// the gain applied on the way to the device.
        /// </summary>
        const short Peak = 20000;

        static void Set(string section, string key, string value) { Host.Plugin.Config[section, key].SetSerializedValue(value); Engine.Step(0.02f); }

        // Points GnarAudio at 22050 Hz mono WAVs of the test's own, a square wave of the given peak,
        // long enough that they cannot end before the test looks at them.
        static void Sounds(float seconds, short bits, params string[] events)
        {
            // A GUID-named folder per call keeps each generated sound set apart; the files go
            // under assets/audio inside it, one per event name.
            string dir = Path.Combine(Host.Dir, "sounds-" + Guid.NewGuid().ToString("N")), audio = Path.Combine(dir, "assets", "audio");
            Directory.CreateDirectory(audio);
            // Data size in bytes is 22050 samples per second × length × bytes per sample; for
            // example 0.5 s at 16 bits is 11025 × 2 = 22050 bytes.
            int size = (int)(22050 * seconds) * bits / 8;
            var w = new BinaryWriter(new MemoryStream());
            // A 44-byte RIFF/WAVE header: RIFF size is 36 plus the data, then a 16-byte fmt chunk
            // with PCM format 1, one channel, 22050 Hz, byte rate, block align and bit depth, then
            // the data chunk's size.
            w.Write("RIFF"u8); w.Write(36 + size); w.Write("WAVEfmt "u8); w.Write(16); w.Write((short)1); w.Write((short)1);
            w.Write(22050); w.Write(22050 * bits / 8); w.Write((short)(bits / 8)); w.Write(bits); w.Write("data"u8); w.Write(size);
            // The payload is written as 16-bit samples alternating +Peak and -Peak, size / 2 of
            // them, so an 8-bit header still describes size bytes of this same data.
            for (int i = 0; i < size / 2; i++) w.Write(i % 2 == 0 ? Peak : (short)-Peak);
            byte[] wav = ((MemoryStream)w.BaseStream).ToArray();
            foreach (string evt in events) File.WriteAllBytes(Path.Combine(audio, evt + ".wav"), wav);
            GnarAudio.Init(dir, null);
        }

        public override void Dispose()
        {
            Set("Audio", "Voice lines", "true");
            Set("Audio", "Voice volume", "0.8");
            GnarAudio.Init(GnarPlugin.PluginDir, null);
            base.Dispose();
        }

        [Fact]
        public void ASkillsSoundsReachTheDeviceAtTheConfiguredVolumeAndPitch()
        {
            Engine.Step(6f);
            Sounds(0.5f, 16, "Play_sfx_Gnar_GnarQ_OnCast", "Play_vo_Gnar_GnarQ_cast3D");
            string dir = Host.AudioLog();
            Host.Gnar().skillLocator.primary.ExecuteIfReady();
            Engine.Step(0.04f);
            var streams = Host.Streams(dir);
            Assert.Equal(2, streams.Length);
            // The first stream opens at 19845 Hz, 22050 × 0.9, and writes all 22050 bytes at peak
            // 12000, a gain of 0.6; the second plays at 22050 with peak 16000, 0.8 of 20000.
            Assert.StartsWith("open rate=19845 channels=1 bits=16\nwrite 22050 peak 12000\n", streams[0]);
            Assert.StartsWith("open rate=22050 channels=1 bits=16\nwrite 22050 peak 16000\n", streams[1]);
            // Finished streams are closed by the next frame after the device marks them done.
            var clock = Stopwatch.StartNew();
            // Completion is timed by the device in real time, so the loop sleeps 20 ms and steps a
            // frame on each pass, giving up after 30 s of wall-clock time before the final check.
            while (!Host.Streams(dir).All(s => s.EndsWith("done\nclose\n")) && clock.Elapsed.TotalSeconds < 30) { Thread.Sleep(20); Engine.Step(0.02f); }
            Assert.All(Host.Streams(dir), s => Assert.EndsWith("done\nclose\n", s));
        }

        [Fact]
        public void LiveSettingsSilenceSetVolumeAndPauseWithTheTimeScale()
        {
            Engine.Step(6f);
            Sounds(5f, 16, "Play_sfx_Gnar_GnarBasicAttack2_OnCast", "Play_vo_Gnar_GnarBasicAttack2_cast3D");
            string dir = Host.AudioLog();
            Set("Audio", "Voice lines", "false");
            var gnar = Host.Gnar();
            gnar.skillLocator.secondary.ExecuteIfReady();
            Engine.Step(0.04f);
            // With voice lines off, the cast opens no stream at all, not even the sound effect's.
            Assert.Empty(Host.Streams(dir));

            // The secondary has to be ready again after this wait, since the asserts below expect
            // the second cast's two streams.
            Engine.Step(7.5f);
            Set("Audio", "Voice lines", "true");
            Set("Audio", "Voice volume", "0.5");
            gnar.skillLocator.secondary.ExecuteIfReady();
            Engine.Step(0.02f);
            // One step at a zero time scale pauses every open stream, and restoring the scale
            // restarts them, logged as pause then restart.
            Time.timeScale = 0f;
            Engine.Step(0.02f);
            Time.timeScale = 1f;
            Engine.Step(0.02f);
            var streams = Host.Streams(dir);
            Assert.Equal(2, streams.Length);
            // Peak 10000 is 20000 × 0.5, the voice volume just set.
            Assert.Contains("peak 10000\n", streams[1]);
            Assert.All(streams, s => Assert.Contains("pause\nrestart\n", s));
        }

        [Fact]
        public void PlayRulesSkipUnknownDestroyedCoolingDownAndNon16BitEvents()
        {
            Engine.Step(6f);
            Sounds(0.1f, 8, "Test_8bit");
            string dir = Host.AudioLog();
            var source = new GameObject("source");
            GnarAudio.Play(source, "Play_vo_Gnar_Death3D", true, 5f);
            // The repeat inside its 5 s window is skipped, as are the unknown event, the 8-bit
            // file, the null event and the destroyed source, leaving one stream.
            GnarAudio.Play(source, "Play_vo_Gnar_Death3D", true, 5f);
            GnarAudio.Play(source, "No_such_event");
            GnarAudio.Play("Test_8bit");
            GnarAudio.Play(null);
            Object.Destroy(source);
            Engine.Step(0.02f);
            GnarAudio.Play(source, "Play_sfx_Gnar_GnarR_hit");
            Assert.Single(Host.Streams(dir));
            Engine.Step(5.1f);
            // Once more than 5 s have passed, the same event plays again and a second stream
            // opens.
            GnarAudio.Play("Play_vo_Gnar_Death3D", true, 5f);
            Assert.Equal(2, Host.Streams(dir).Length);
        }

        [Fact]
        public void ShutdownClosesOpenStreams()
        {
            Sounds(5f, 16, "Play_sfx_Gnar_GnarR_hit");
            string dir = Host.AudioLog();
            GnarAudio.Play("Play_sfx_Gnar_GnarR_hit");
            GnarAudio.Shutdown();
            // Shutdown ends the still-playing 5 s stream with a reset before it closes.
            Assert.EndsWith("reset\nclose\n", Host.Streams(dir).Single());
        }
    }
}
