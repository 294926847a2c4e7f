using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace TypingFireworks
{
    /// <summary>
    /// Plays the burst sounds through a small pool of waveOut voices.
    ///
    /// Each device is opened once and reused rather than opened per sound, and closed again after a
    /// few idle seconds.
    ///
    /// Several voices play at once, so two sounds close together in time do not cut each other off.
    ///
    /// When every voice is busy, the one that started longest ago is reset and reused.
    /// </summary>
    public sealed class SoundEngine : IDisposable
    {
        /// <summary>
        /// Six voices let six sounds overlap; a seventh reset-and-reuses the voice with the
        /// earliest Started.
        /// </summary>
        private const int Voices = 6;
        private const double IdleClose = 4.0; // seconds with nothing playing before a voice is closed
        private const uint WAVE_MAPPER = uint.MaxValue;
        /// <summary>
        /// The driver sets this bit in dwFlags once it has finished playing a written buffer.
        /// </summary>
        private const int WHDR_DONE = 1;

        private readonly int headerSize = Marshal.SizeOf(typeof(Native.WAVEHDR));

        // dwFlags is polled to learn whether the driver has finished with a buffer.
        private readonly int flagsOffset = (int)Marshal.OffsetOf(typeof(Native.WAVEHDR), "dwFlags");

        private readonly Thread thread;
        private readonly Queue<Request> queue = new Queue<Request>();
        private readonly AutoResetEvent wake = new AutoResetEvent(false);
        private readonly Voice[] voices = new Voice[Voices];
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private volatile bool stopping;
        /// <summary>
        /// Incremented with Interlocked on the sound thread and read without a lock through Played.
        /// </summary>
        private int played;

        public int Played { get { return played; } }

        public SoundEngine()
        {
            for (int i = 0; i < Voices; i++) voices[i] = new Voice();
            thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Name = "sound";
            thread.Start();
        }

        sealed class Request
        {
            public short[] Samples;
            public double Gain;
        }

        sealed class Voice
        {
            public IntPtr Handle;
            public IntPtr Header;
            public IntPtr Buffer;
            public int Capacity;
            public bool Written;
            public double Started;  // when the last sound began
            public double LastUse;
        }

        public void Play(short[] samples, double gain)
        {
            if (samples == null || gain <= 0 || Broken) return;

            lock (queue)
            {
                // Keep the backlog short so a burst of strokes does not leave a long queue of sound.
                if (queue.Count > 8) queue.Dequeue();
                // With nine waiting, the oldest is dropped first, so at most nine requests are
                // ever pending.
                queue.Enqueue(new Request { Samples = samples, Gain = gain });
            }
            wake.Set();
        }

        /// <summary>
        /// Start resets this to zero on success, so Broken means three failures in a row. Once
        /// Broken, Play queues nothing, so no later success can clear it.
        /// </summary>
        int failures;
        public bool Broken { get { return failures >= 3; } }

        void Run()
        {
            while (!stopping)
            {
                // The timeout makes CloseIdle run at least every half second even when no sound is
                // requested.
                wake.WaitOne(500);

                for (;;)
                {
                    Request r;
                    lock (queue)
                    {
                        if (queue.Count == 0) break;
                        r = queue.Dequeue();
                    }
                    try { Start(r); }
                    catch (Exception) { failures++; }
                }

                CloseIdle();
            }

            for (int i = 0; i < Voices; i++)
            {
                Close(voices[i]);
                // Close keeps the header and buffer for a reopen; once the thread ends they go too.
                Marshal.FreeHGlobal(voices[i].Header);
                Marshal.FreeHGlobal(voices[i].Buffer);
            }
        }

        void Start(Request r)
        {
            double now = clock.Elapsed.TotalSeconds;

            // Free voice first, then the one that began longest ago.
            Voice v = null;
            // A voice counts as free when it is closed, holds no written buffer, or the driver has
            // marked its buffer done.
            for (int i = 0; i < Voices; i++)
                if (voices[i].Handle == IntPtr.Zero || !voices[i].Written || Done(voices[i]))
                { v = voices[i]; break; }
            if (v == null)
            {
                v = voices[0];
                for (int i = 1; i < Voices; i++)
                    if (voices[i].Started < v.Started) v = voices[i];
            }

            if (!Open(v)) { failures++; return; }

            // Stop anything still playing on this voice before the next one.
            Release(v);

            int frames = r.Samples.Length;
            // Samples are 16-bit mono, so bytes = frames * 2. The buffer is at least 88,200 bytes
            // (one second at 44.1 kHz), so short sounds reuse it without reallocating.
            if (frames * 2 > v.Capacity)
            {
                // The old buffer is freed only after Release above has taken it back from the
                // driver.
                if (v.Buffer != IntPtr.Zero) Marshal.FreeHGlobal(v.Buffer);
                v.Capacity = Math.Max(frames * 2, 44100 * 2);
                v.Buffer = Marshal.AllocHGlobal(v.Capacity);
            }

            var pcm = new short[frames];
            // Gain is capped at 1, so scaling only attenuates and the cast to short cannot
            // overflow.
            double g = Math.Min(1.0, r.Gain);
            for (int i = 0; i < frames; i++) pcm[i] = (short)(r.Samples[i] * g);
            Marshal.Copy(pcm, 0, v.Buffer, frames);

            var hdr = new Native.WAVEHDR { lpData = v.Buffer, dwBufferLength = (uint)(frames * 2) };
            // A fresh header has dwFlags zero, so Done reads false until the driver finishes this
            // buffer.
            Marshal.StructureToPtr(hdr, v.Header, false);

            // On either failure Written stays false, so Release and Done skip this header later.
            if (Native.waveOutPrepareHeader(v.Handle, v.Header, (uint)headerSize) != 0) { failures++; return; }
            if (Native.waveOutWrite(v.Handle, v.Header, (uint)headerSize) != 0)
            {
                // A prepared header that was never queued is unprepared here so the next Release
                // does not see it as written.
                Native.waveOutUnprepareHeader(v.Handle, v.Header, (uint)headerSize);
                failures++;
                return;
            }

            v.Written = true;
            v.Started = now;
            v.LastUse = now;
            failures = 0;
            Interlocked.Increment(ref played);
        }

        bool Open(Voice v)
        {
            if (v.Handle != IntPtr.Zero) return true;

            // 44.1 kHz, 16-bit mono PCM, matching the frames * 2 byte count used in Start.
            var fmt = new Native.WAVEFORMATEX
            {
                wFormatTag = 1, nChannels = 1, nSamplesPerSec = 44100,
                nAvgBytesPerSec = 44100 * 2, nBlockAlign = 2, wBitsPerSample = 16, cbSize = 0
            };

            IntPtr h;
            // WAVE_MAPPER lets the system pick the output device.
            if (Native.waveOutOpen(out h, WAVE_MAPPER, ref fmt, IntPtr.Zero, IntPtr.Zero, 0) != 0) return false;
            v.Handle = h;

            // The header block is allocated once per voice and kept across close and reopen.
            if (v.Header == IntPtr.Zero) v.Header = Marshal.AllocHGlobal(headerSize);
            v.Written = false;
            return true;
        }

        bool Done(Voice v)
        {
            return (Marshal.ReadInt32(v.Header, flagsOffset) & WHDR_DONE) != 0;
        }

        // Gives the driver its buffer back before the next write, resetting the voice if it is
        // still playing.
        void Release(Voice v)
        {
            if (!v.Written) return;
            // Unpreparing a buffer the driver still holds fails, so a playing voice is reset
            // first.
            if (!Done(v)) Native.waveOutReset(v.Handle);
            Native.waveOutUnprepareHeader(v.Handle, v.Header, (uint)headerSize);
            v.Written = false;
        }

        void CloseIdle()
        {
            double now = clock.Elapsed.TotalSeconds;
            for (int i = 0; i < Voices; i++)
            {
                Voice v = voices[i];
                if (v.Handle == IntPtr.Zero) continue;
                if (v.Written && !Done(v)) continue; // still sounding, whatever LastUse says
                // Closes only after four seconds without a new sound; Start reopens on demand.
                if (now - v.LastUse > IdleClose) Close(v);
            }
        }

        void Close(Voice v)
        {
            if (v.Handle == IntPtr.Zero) return;
            Release(v);
            Native.waveOutClose(v.Handle);
            v.Handle = IntPtr.Zero;
        }

        public void Dispose()
        {
            stopping = true;
            wake.Set();
            // The wait is bounded to one second; the thread closes every voice and frees its memory
            // itself once it leaves its loop. The wake event goes only once the thread no longer
            // waits on it.
            if (thread.Join(1000)) wake.Dispose();
        }
    }
}
