using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace GnarSurvivor.Audio
{
    // Plays PCM through the Windows mixer (winmm waveOut), one device stream per sound, outside the game's audio engine.
    public static class OsAudio
    {
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        struct WaveFormatEx
        {
            public ushort wFormatTag, nChannels;
            public uint nSamplesPerSec, nAvgBytesPerSec;
            public ushort nBlockAlign, wBitsPerSample, cbSize;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct WaveHdr
        {
            public IntPtr lpData;
            public uint dwBufferLength, dwBytesRecorded;
            public IntPtr dwUser;
            public uint dwFlags, dwLoops;
            public IntPtr lpNext, reserved;
        }

        [DllImport("winmm")] static extern uint waveOutOpen(out IntPtr hwo, uint device, ref WaveFormatEx format, IntPtr callback, IntPtr instance, uint flags);
        [DllImport("winmm")] static extern uint waveOutSetVolume(IntPtr hwo, uint volume);
        [DllImport("winmm")] static extern uint waveOutSetPlaybackRate(IntPtr hwo, uint rate);
        [DllImport("winmm")] static extern uint waveOutPrepareHeader(IntPtr hwo, IntPtr hdr, uint size);
        [DllImport("winmm")] static extern uint waveOutWrite(IntPtr hwo, IntPtr hdr, uint size);
        [DllImport("winmm")] static extern uint waveOutPause(IntPtr hwo);
        [DllImport("winmm")] static extern uint waveOutRestart(IntPtr hwo);
        [DllImport("winmm")] static extern uint waveOutReset(IntPtr hwo);
        [DllImport("winmm")] static extern uint waveOutUnprepareHeader(IntPtr hwo, IntPtr hdr, uint size);
        [DllImport("winmm")] static extern uint waveOutClose(IntPtr hwo);

        const uint WaveMapper = 0xFFFFFFFF, WhdrDone = 1;
        static readonly int HdrSize = Marshal.SizeOf<WaveHdr>();
        static readonly int FlagsOffset = (int)Marshal.OffsetOf<WaveHdr>("dwFlags");

        // An open stream: its device handle and one unmanaged block holding the header, then the PCM.
        struct Stream { public IntPtr Handle, Block; }
        static readonly List<Stream> streams = new List<Stream>();
        static bool paused;

        // Set every frame by the plug-in: every open stream is paused or resumed when the value
        // changes, and each call also closes the streams that have finished.
        public static bool Paused
        {
            get => paused;
            set
            {
                if (value != paused)
                {
                    paused = value;
                    foreach (Stream s in streams)
                    {
                        if (paused) waveOutPause(s.Handle);
                        else waveOutRestart(s.Handle);
                    }
                }
                Sweep();
            }
        }

        // Volume 0..1 goes to both channels (low word left, high word right); pitch becomes the
        // playback rate in 16.16 fixed point, set only when it is not 1.
        public static void Play(int channels, int rate, int bits, byte[] pcm, float volume, float pitch)
        {
            Sweep();
            var format = new WaveFormatEx { wFormatTag = 1, nChannels = (ushort)channels, nSamplesPerSec = (uint)rate, wBitsPerSample = (ushort)bits };
            format.nBlockAlign = (ushort)(channels * bits / 8);
            format.nAvgBytesPerSec = (uint)(rate * format.nBlockAlign);
            if (waveOutOpen(out IntPtr handle, WaveMapper, ref format, IntPtr.Zero, IntPtr.Zero, 0) != 0) return;
            uint level = (uint)Math.Round(Math.Max(0f, Math.Min(1f, volume)) * 0xFFFF);
            waveOutSetVolume(handle, level | level << 16);
            if (pitch != 1f) waveOutSetPlaybackRate(handle, (uint)Math.Round(pitch * 65536.0));
            // A sound started while paused waits for the resume like the others.
            if (paused) waveOutPause(handle);
            IntPtr block = Marshal.AllocHGlobal(HdrSize + pcm.Length);
            Marshal.Copy(pcm, 0, block + HdrSize, pcm.Length);
            Marshal.StructureToPtr(new WaveHdr { lpData = block + HdrSize, dwBufferLength = (uint)pcm.Length }, block, false);
            var stream = new Stream { Handle = handle, Block = block };
            if (waveOutPrepareHeader(handle, block, (uint)HdrSize) == 0 && waveOutWrite(handle, block, (uint)HdrSize) == 0) streams.Add(stream);
            else Close(stream);
        }

        // Closes every stream whose buffer the device has marked done.
        static void Sweep()
        {
            for (int i = streams.Count - 1; i >= 0; i--)
            {
                if ((Marshal.ReadInt32(streams[i].Block, FlagsOffset) & WhdrDone) == 0) continue;
                Close(streams[i]);
                streams.RemoveAt(i);
            }
        }

        // Stops and closes every stream, finished or not.
        public static void Shutdown()
        {
            foreach (Stream s in streams)
            {
                if ((Marshal.ReadInt32(s.Block, FlagsOffset) & WhdrDone) == 0) waveOutReset(s.Handle);
                Close(s);
            }
            streams.Clear();
        }

        static void Close(Stream s)
        {
            waveOutUnprepareHeader(s.Handle, s.Block, (uint)HdrSize);
            waveOutClose(s.Handle);
            Marshal.FreeHGlobal(s.Block);
        }
    }
}
