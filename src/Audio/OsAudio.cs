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

        // PCM16 only. Volume 0..1 scales the samples as they are copied, so each sound has its own
        // level without touching the device's (on Windows that is the whole game's). Pitch opens the
        // stream at rate x pitch samples per second: pitch and speed change together.
        public static void Play(int channels, int rate, byte[] pcm, float volume, float pitch)
        {
            Sweep();
            var format = new WaveFormatEx { wFormatTag = 1, nChannels = (ushort)channels, nSamplesPerSec = (uint)Math.Round(rate * pitch), wBitsPerSample = 16 };
            format.nBlockAlign = (ushort)(channels * 2);
            format.nAvgBytesPerSec = format.nSamplesPerSec * format.nBlockAlign;
            if (waveOutOpen(out IntPtr handle, WaveMapper, ref format, IntPtr.Zero, IntPtr.Zero, 0) != 0) return;
            // A sound started while paused waits for the resume like the others.
            if (paused) waveOutPause(handle);
            IntPtr block = Marshal.AllocHGlobal(HdrSize + pcm.Length);
            float level = Math.Max(0f, Math.Min(1f, volume));
            for (int i = 0; i + 1 < pcm.Length; i += 2)
                Marshal.WriteInt16(block, HdrSize + i, (short)Math.Round(BitConverter.ToInt16(pcm, i) * level));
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
