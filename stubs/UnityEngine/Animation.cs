// Stand-in for Unity's legacy Animation (not the Unity engine): named clips with a length, played, cross-faded and
// advanced with game time; no pose is computed. A view lists the clips as `Animation(clips="Idle:1.5;Run:0.8")`.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum AnimationCullingType { AlwaysAnimate, BasedOnRenderers }

    public class AnimationState
    {
        public string name;
        public float length;
        public float time;
        public float speed = 1f;
        public bool enabled;
        public WrapMode wrapMode = WrapMode.Once;

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 1f; }
            set { time = value * length; }
        }
    }

    public class AnimationClip : Object
    {
        public float length;
        public WrapMode wrapMode;
    }

    public class Animation : Behaviour, IEnumerable
    {
        // name:length pairs separated by ';'
        public string clips = string.Empty;
        public AnimationCullingType cullingType;

        List<AnimationState> m_states;

        List<AnimationState> States()
        {
            if (m_states != null) return m_states;
            m_states = new List<AnimationState>();
            foreach (string clip in clips.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = clip.Split(':');
                float length = parts.Length > 1 ? float.Parse(parts[1], CultureInfo.InvariantCulture) : 1f;
                m_states.Add(new AnimationState { name = parts[0].Trim(), length = length });
            }
            return m_states;
        }

        public AnimationState this[string name]
        {
            get { return States().Find(s => s.name == name); }
        }

        public IEnumerator GetEnumerator() { return States().GetEnumerator(); }

        public bool Play(string name)
        {
            AnimationState state = this[name];
            if (state == null) return false;
            foreach (AnimationState s in States()) s.enabled = false;
            state.time = 0f;
            state.enabled = true;
            return true;
        }

        /// <summary>
        /// Switches to the clip at once with no fade, unlike Unity, whose CrossFade blends over a
        /// fade length (0.3 seconds by default).
        /// </summary>
        public void CrossFade(string name) { Play(name); }


        /// <summary>
        /// Each state keeps its time, unlike Unity, whose Stop also rewinds the animations.
        /// </summary>
        public void Stop()
        {
            foreach (AnimationState s in States()) s.enabled = false;
        }

        void Update()
        {
            foreach (AnimationState s in States())
            {
                if (!s.enabled) continue;
                s.time += Time.deltaTime * s.speed;
                if (s.time < s.length) continue;
                // PingPong stops here like Once, unlike Unity, where it plays back and forth.
                if (s.wrapMode == WrapMode.Loop) s.time = s.length > 0f ? s.time % s.length : 0f;
                else if (s.wrapMode == WrapMode.ClampForever) s.time = s.length;
                else s.enabled = false;
            }
        }
    }
}
