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
        static void Set(string section, string key, string value) { Host.Plugin.Config[section, key].SetSerializedValue(value); Engine.Step(0.02f); }

        public override void Dispose()
        {
            Set("Audio", "Voice lines", "true");
            Set("Audio", "Voice volume", "0.8");
            base.Dispose();
        }

        [Fact]
        public void ASkillsSoundsReachTheDeviceAtTheConfiguredVolumeAndPitch()
        {
            Engine.Step(6f);
            string dir = Host.AudioLog();
            Host.Gnar().skillLocator.primary.ExecuteIfReady();
            Engine.Step(0.04f);
            var streams = Host.Streams(dir);
            Assert.Equal(2, streams.Length);
            Assert.Contains("open rate=22050 channels=1 bits=16\nvolume 0x99999999\nrate 0x0000E666\nwrite 11024", streams[0]);
            Assert.Contains("volume 0xCCCCCCCC\nwrite 11024", streams[1]);
            Thread.Sleep(400);
            Engine.Step(0.02f);
            Assert.All(Host.Streams(dir), s => Assert.EndsWith("done\nclose\n", s));
        }

        [Fact]
        public void LiveSettingsSilenceSetVolumeAndPauseWithTheTimeScale()
        {
            Engine.Step(6f);
            string dir = Host.AudioLog();
            Set("Audio", "Voice lines", "false");
            var gnar = Host.Gnar();
            gnar.skillLocator.secondary.ExecuteIfReady();
            Engine.Step(0.04f);
            Assert.Empty(Host.Streams(dir));

            Engine.Step(7.5f);
            Set("Audio", "Voice lines", "true");
            Set("Audio", "Voice volume", "0.5");
            gnar.skillLocator.secondary.ExecuteIfReady();
            Engine.Step(0.02f);
            Time.timeScale = 0f;
            Engine.Step(0.02f);
            Time.timeScale = 1f;
            Engine.Step(0.02f);
            var streams = Host.Streams(dir);
            Assert.Contains(streams, s => s.Contains("volume 0x80008000"));
            Assert.All(streams, s => Assert.Contains("pause\nrestart\n", s));
        }

        [Fact]
        public void PlayRulesSkipUnknownDestroyedAndCoolingDownEvents()
        {
            Engine.Step(6f);
            string dir = Host.AudioLog();
            var source = new GameObject("source");
            GnarAudio.Play(source, "Play_vo_Gnar_Death3D", true, 5f);
            GnarAudio.Play(source, "Play_vo_Gnar_Death3D", true, 5f);
            GnarAudio.Play(source, "No_such_event");
            GnarAudio.Play(null);
            Object.Destroy(source);
            Engine.Step(0.02f);
            GnarAudio.Play(source, "Play_sfx_Gnar_GnarR_hit");
            Assert.Single(Host.Streams(dir));
            Engine.Step(5.1f);
            GnarAudio.Play("Play_vo_Gnar_Death3D", true, 5f);
            Assert.Equal(2, Host.Streams(dir).Length);
        }

        [Fact]
        public void ShutdownClosesOpenStreams()
        {
            string dir = Host.AudioLog();
            GnarAudio.Play("Play_sfx_Gnar_GnarR_hit");
            GnarAudio.Shutdown();
            Assert.EndsWith("reset\nclose\n", Host.Streams(dir).Single());
        }
    }
}
