/*
 * Captures the default microphone into a looping 10-second clip at 16 kHz. Each time, it converts
 * the samples written since the last read into 16-bit little-endian PCM for ChivoxEngine.
 * StartRecording resets the read position, Update feeds new samples every frame while recording,
 * and StopRecording feeds the remainder before ending capture.
 */
using Client.NativePlugin;
using UnityEngine;

namespace Client.UniMic
{
    /// <summary>
    /// Records the default microphone and, while recording, feeds each new block of samples to the
    /// speech engine as 16-bit PCM.
    /// </summary>
    public class Mic : SingletonMono<Mic>
    {
        private const int cFrequency = 16000;
        /// <summary>
        /// The ring buffer holds 10 seconds at 16000 Hz, which is 160000 samples per channel.
        /// </summary>
        private const int cLengthSec = 10;

        private AudioClip mClip;
        private int mLastPosition;

        public bool IsRecording { get; private set; }

        public void StartRecording()
        {
            if (IsRecording)
            {
                return;
            }
            mClip = Microphone.Start(null, true, cLengthSec, cFrequency);
            mLastPosition = 0;
            IsRecording = true;
        }

        public void StopRecording()
        {
            if (!IsRecording)
            {
                return;
            }
            // The samples written since the last frame are fed before capture ends, so the tail is
            // not lost.
            FeedNewSamples();
            Microphone.End(null);
            IsRecording = false;
        }

        private void Update()
        {
            if (IsRecording)
            {
                FeedNewSamples();
            }
        }

        private void FeedNewSamples()
        {
            int position = Microphone.GetPosition(null);
            // The count is the distance forward from the last read, with wraparound. For example,
            // with 160000 samples, last 159000 and position 1000, it is (1000 - 159000 + 160000) %
            // 160000 = 2000.
            int count = (position - mLastPosition + mClip.samples) % mClip.samples;
            if (count == 0)
            {
                return;
            }
            // GetData returns interleaved samples, so the buffer holds count frames times
            // channels.
            float[] samples = new float[count * mClip.channels];
            mClip.GetData(samples, mLastPosition);
            mLastPosition = position;

            byte[] pcm = new byte[samples.Length * 2];
            for (int i = 0; i < samples.Length; i++)
            {
                // Scales to the 16-bit range. For example, 0.5 gives 16383 (16383.5 truncated),
                // and -1 gives -32767.
                short sample = (short)(Mathf.Clamp(samples[i], -1f, 1f) * short.MaxValue);
                // The low byte is written first, which makes the PCM little-endian.
                pcm[i * 2] = (byte)sample;
                pcm[i * 2 + 1] = (byte)(sample >> 8);
            }
            ChivoxEngine.Singleton.ChivoxFeed(pcm);
        }
    }
}
