// Stand-in for the Unity engine's audio (UnityEngine): clips have a length and sources keep
// their play state, which advances with the frame. Nothing is heard; the one-shots a source
// played are kept in PlayedOneShots (stand-in only) for a caller to read.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool playOnAwake = true;
        public float spatialBlend, minDistance = 1f, maxDistance = 500f;
        public readonly List<AudioClip> PlayedOneShots = new List<AudioClip>();
        float m_time;
        bool m_playing;

        public bool isPlaying { get { return m_playing; } }
        public float time { get { return m_time; } set { m_time = value; } }

        // Play restarts a playing clip from its start; a stopped one starts at time.
        public void Play()
        {
            if (m_playing) m_time = 0f;
            m_playing = clip != null;
        }

        public void Stop()
        {
            m_playing = false;
            m_time = 0f;
        }

        public void PlayOneShot(AudioClip oneShot) { PlayedOneShots.Add(oneShot); }

        void Update()
        {
            if (!m_playing) return;
            m_time += Time.deltaTime;
            if (m_time < clip.length) return;
            if (loop) m_time %= clip.length;
            else Stop();
        }
    }
}
