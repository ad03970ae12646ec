// Stand-in for the DOTween plug-in's TweenerCore (not the plug-in itself): one tween of a target's value of type T1,
// with its duration, ease and completion callback; the tween runner advances it each frame.
using System;
using UnityEngine;

namespace DG.Tweening.Core
{
    public class TweenerCore<T1, T2, TOptions>
    {
        readonly UnityEngine.Object m_target;
        readonly float m_duration;
        readonly Func<float, T1> m_evaluate;
        readonly Action<T1> m_setter;
        float m_elapsed;
        bool m_done;
        internal Ease m_ease = Ease.Linear;
        internal TweenCallback m_onComplete;

        // evaluate: the value at an eased share of the way (0..1); setter: puts it on the target
        internal TweenerCore(UnityEngine.Object target, float duration, Func<float, T1> evaluate, Action<T1> setter)
        {
            m_target = target;
            m_duration = duration;
            m_evaluate = evaluate;
            m_setter = setter;
        }

        // One frame of `dt` seconds; false once the tween is over.
        internal bool Advance(float dt)
        {
            if (m_done || !m_target) return false;
            m_elapsed += dt;
            float t = m_duration > 0f ? Mathf.Clamp01(m_elapsed / m_duration) : 1f;
            m_setter(m_evaluate(EaseCurve.Evaluate(m_ease, t)));
            if (t < 1f) return true;
            m_done = true;
            if (m_onComplete != null) m_onComplete();
            return false;
        }
    }
}
