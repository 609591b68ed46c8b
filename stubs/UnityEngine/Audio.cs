// A plain stand-in for the Unity engine, written from its callers; not Unity's own code.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Interleaved sample data with its rate and channel count.
    /// </summary>
    public class AudioClip : Object
    {
        private float[] data;

        /// <summary>
        /// Length in sample frames.
        /// </summary>
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        /// <summary>
        /// Creates a silent clip of lengthSamples frames.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip
            {
                data = new float[lengthSamples * channels],
                samples = lengthSamples,
                channels = channels,
                frequency = frequency
            };
        }

        /// <summary>
        /// Copies interleaved samples from frame offsetSamples into data.
        /// </summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            Array.Copy(this.data, start, data, 0, Math.Min(data.Length, this.data.Length - start));
            return true;
        }

        /// <summary>
        /// Copies interleaved samples into the clip from frame offsetSamples.
        /// </summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            Array.Copy(data, 0, this.data, start, Math.Min(data.Length, this.data.Length - start));
            return true;
        }
    }

    /// <summary>
    /// Plays a clip. There is no device: the host calls the scripts' OnAudioFilterRead itself.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public bool playOnAwake { get; set; } = true;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }
    }
}
