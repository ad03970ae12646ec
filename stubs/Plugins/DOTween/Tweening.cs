// Stand-in for the DOTween plug-in's DG.Tweening namespace (not the plug-in itself): DOPath on a Transform, the
// ease and completion settings, and the runner that advances live tweens in the Unity stand-in's player loop.
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening
{
    public enum Ease { Linear, OutExpo }

    public enum PathType { Linear, CatmullRom }

    public enum PathMode { Full3D }

    public delegate void TweenCallback();

    public static class ShortcutExtensions
    {
        // Moves the transform from where it is through the points, at an even pace along the path, over `duration`
        // seconds of game time. Full3D: all three axes follow the path.
        public static TweenerCore<Vector3, Path, PathOptions> DOPath(this Transform target, Vector3[] path, float duration,
            PathType pathType, PathMode pathMode)
        {
            Path p = new Path(pathType, target.position, path);
            TweenerCore<Vector3, Path, PathOptions> tween =
                new TweenerCore<Vector3, Path, PathOptions>(target, duration, p.GetPoint, v => target.position = v);
            TweenRunner.Add(tween.Advance);
            return tween;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static TweenerCore<T1, T2, TOptions> SetEase<T1, T2, TOptions>(this TweenerCore<T1, T2, TOptions> t, Ease ease)
        {
            t.m_ease = ease;
            return t;
        }

        public static TweenerCore<T1, T2, TOptions> OnComplete<T1, T2, TOptions>(this TweenerCore<T1, T2, TOptions> t, TweenCallback action)
        {
            t.m_onComplete = action;
            return t;
        }
    }

    static class EaseCurve
    {
        // the eased share of the way done at `t`, the share of the time gone (both 0..1)
        public static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
                default: return t;
            }
        }
    }

    // A hidden object kept across scene loads; its Update advances every live tween by the frame's game time. A tween
    // answers false once it is over (completed, or its target destroyed) and is dropped.
    sealed class TweenRunner : MonoBehaviour
    {
        static TweenRunner s_instance;

        readonly List<Func<float, bool>> m_tweens = new List<Func<float, bool>>();

        public static void Add(Func<float, bool> advance)
        {
            if (!s_instance)
            {
                GameObject go = new GameObject("[DOTween]");
                DontDestroyOnLoad(go);
                s_instance = go.AddComponent<TweenRunner>();
            }
            s_instance.m_tweens.Add(advance);
        }

        void Update()
        {
            foreach (Func<float, bool> advance in m_tweens.ToArray())
            {
                if (!advance(Time.deltaTime)) m_tweens.Remove(advance);
            }
        }
    }
}
