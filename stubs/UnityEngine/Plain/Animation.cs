// Stand-in for Unity's legacy animation types (Animation, AnimationState, AnimationClip; engine stand-in): keeps values and clip timing, animates nothing.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }
    public enum AnimationPlayMode { Stop = 0, Queue = 1, Mix = 2 }
    public enum AnimationBlendMode { Blend = 0, Additive = 1 }

    public class AnimationClip : Object
    {
        public float length;
        public float frameRate = 30f;
        public bool loop;
        public AnimationClip() { name = ""; }
    }

    public class AnimationState
    {
        internal float startTime;
        private float m_Time;
        public string name;
        public AnimationClip clip;
        public bool enabled;
        public float speed = 1f;
        public float weight;
        public int layer;
        public AnimationBlendMode blendMode = AnimationBlendMode.Blend;
        public float length { get { return clip != null ? clip.length : 0f; } }
        // While enabled, time runs with the game clock at the state's speed.
        public float time
        {
            get { return enabled ? m_Time + (Time.time - startTime) * speed : m_Time; }
            set { m_Time = value; startTime = Time.time; }
        }
        public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }
        internal bool Running
        {
            get
            {
                if (!enabled) return false;
                if (clip != null && clip.loop) return true;
                float t = time;
                return speed >= 0f ? t < length : t > 0f;
            }
        }
    }

    public class Animation : Behaviour, IEnumerable
    {
        private readonly List<AnimationState> m_States = new List<AnimationState>();
        private readonly List<string> m_Queue = new List<string>();
        public AnimationClip clip;
        public bool playAutomatically = true;
        public bool animatePhysics;

        public AnimationState this[string name] { get { return Find(name); } }
        private AnimationState Find(string name)
        {
            foreach (AnimationState s in m_States) if (s.name == name) return s;
            return null;
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null) return;
            RemoveClip(newName);
            AnimationState s = new AnimationState();
            s.name = newName; s.clip = clip;
            m_States.Add(s);
        }
        public void RemoveClip(string clipName) { m_States.RemoveAll(s => s.name == clipName); }
        public void RemoveClip(AnimationClip clip) { m_States.RemoveAll(s => s.clip == clip); }
        public int GetClipCount() { return m_States.Count; }

        public bool isPlaying { get { Advance(); foreach (AnimationState s in m_States) if (s.Running) return true; return false; } }
        public bool IsPlaying(string name) { Advance(); AnimationState s = Find(name); return s != null && s.Running; }

        // A queued animation starts when the others have finished.
        private void Advance()
        {
            // Queued clips start only when isPlaying, IsPlaying or PlayQueued runs this loop, not
            // each frame as in Unity.
            while (m_Queue.Count > 0)
            {
                foreach (AnimationState s in m_States) if (s.Running) return;
                string next = m_Queue[0];
                m_Queue.RemoveAt(0);
                Start(Find(next));
            }
        }
        private void Start(AnimationState s)
        {
            if (s == null) return;
            s.enabled = true; s.weight = 1f; s.time = 0f;
        }

        public bool Play() { return clip != null ? Play(clip.name) : (m_States.Count > 0 && Play(m_States[0].name)); }
        /// <summary>
        /// The mode is ignored in this stub: Play() always stops by layer, as StopSameLayer does.
        /// </summary>
        public bool Play(PlayMode mode) { return Play(); }
        public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
        public bool Play(string animation, PlayMode mode)
        {
            AnimationState s = Find(animation);
            if (s == null) return false;
            foreach (AnimationState o in m_States) if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) o.enabled = false;
            m_Queue.Clear();
            Start(s);
            return true;
        }
        public bool Play(string animation, AnimationPlayMode mode)
        {
            if (mode == AnimationPlayMode.Queue) return PlayQueued(animation) != null;
            if (mode == AnimationPlayMode.Mix) { AnimationState s = Find(animation); Start(s); return s != null; }
            return Play(animation, PlayMode.StopSameLayer);
        }
        public AnimationState PlayQueued(string animation) { return PlayQueued(animation, QueueMode.CompleteOthers); }
        public AnimationState PlayQueued(string animation, QueueMode queue) { return PlayQueued(animation, queue, PlayMode.StopSameLayer); }
        /// <summary>
        /// Returns the existing state itself, where Unity creates and returns a queued copy of the
        /// state.
        /// </summary>
        public AnimationState PlayQueued(string animation, QueueMode queue, PlayMode mode)
        {
            AnimationState s = Find(animation);
            if (s == null) return null;
            if (queue == QueueMode.PlayNow) Play(animation, mode);
            else { m_Queue.Add(animation); Advance(); }
            return s;
        }
        public void CrossFade(string animation) { Play(animation); }
        /// <summary>
        /// Here and in the other CrossFade overloads, fadeLength is ignored and the clip starts at
        /// once, where Unity fades it in over fadeLength seconds.
        /// </summary>
        public void CrossFade(string animation, float fadeLength) { Play(animation); }
        public void CrossFade(string animation, float fadeLength, PlayMode mode) { Play(animation, mode); }
        public AnimationState CrossFadeQueued(string animation) { return PlayQueued(animation); }
        public AnimationState CrossFadeQueued(string animation, float fadeLength) { return PlayQueued(animation); }
        public void Blend(string animation) { Blend(animation, 1f, 0.3f); }
        public void Blend(string animation, float targetWeight) { Blend(animation, targetWeight, 0.3f); }
        /// <summary>
        /// fadeLength is ignored and the weight jumps straight to targetWeight, where Unity moves
        /// it there over fadeLength seconds.
        /// </summary>
        public void Blend(string animation, float targetWeight, float fadeLength)
        {
            AnimationState s = Find(animation);
            if (s == null) return;
            if (!s.enabled) Start(s);
            s.weight = targetWeight;
        }
        public void Stop() { m_Queue.Clear(); foreach (AnimationState s in m_States) { s.enabled = false; s.time = 0f; } }
        public void Stop(string name) { AnimationState s = Find(name); if (s != null) { s.enabled = false; s.time = 0f; } }
        public void Rewind() { foreach (AnimationState s in m_States) s.time = 0f; }
        public void Rewind(string name) { AnimationState s = Find(name); if (s != null) s.time = 0f; }
        /// <summary>
        /// Empty here, unlike Unity, which applies the current animation state to the object.
        /// </summary>
        public void Sample() { }

        public IEnumerator GetEnumerator() { return new List<AnimationState>(m_States).GetEnumerator(); }
    }
}
