// Stand-in for the DOTween plug-in's path and path options (not the plug-in itself): the curve a DOPath tween
// follows, measured along its length so the tween keeps an even pace.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening.Plugins.Options
{
    public struct PathOptions { }
}

namespace DG.Tweening.Plugins.Core.PathCore
{
    public class Path
    {
        const int CurveSteps = 16;  // samples per segment of a CatmullRom path

        readonly List<Vector3> m_samples = new List<Vector3>();
        readonly List<float> m_lengths = new List<float>();  // length of the path up to each sample

        // From `start` through the waypoints (a first waypoint at the start is not repeated): straight segments for
        // Linear, a CatmullRom curve through every point otherwise.
        internal Path(PathType type, Vector3 start, Vector3[] waypoints)
        {
            List<Vector3> points = new List<Vector3> { start };
            foreach (Vector3 p in waypoints)
            {
                if (p != points[points.Count - 1]) points.Add(p);
            }
            int steps = type == PathType.Linear ? 1 : CurveSteps;
            m_samples.Add(start);
            m_lengths.Add(0f);
            for (int i = 0; i + 1 < points.Count; ++i)
            {
                for (int k = 1; k <= steps; ++k)
                {
                    Vector3 s = k == steps ? points[i + 1] : CatmullRom(points, i, (float)k / steps);
                    m_lengths.Add(m_lengths[m_lengths.Count - 1] + Vector3.Distance(m_samples[m_samples.Count - 1], s));
                    m_samples.Add(s);
                }
            }
        }

        // the point at a share `perc` (0..1) of the path's length
        internal Vector3 GetPoint(float perc)
        {
            int last = m_samples.Count - 1;
            float total = m_lengths[last];
            if (perc >= 1f || total <= 0f) return m_samples[last];
            if (perc <= 0f) return m_samples[0];
            float d = perc * total;
            int j = 1;
            while (j < last && m_lengths[j] < d) ++j;
            float span = m_lengths[j] - m_lengths[j - 1];
            float f = span > 0f ? (d - m_lengths[j - 1]) / span : 1f;
            return Vector3.LerpUnclamped(m_samples[j - 1], m_samples[j], f);
        }

        // the curve from points[i] to points[i + 1] at t (0..1); the end points stand in for the missing neighbours
        static Vector3 CatmullRom(List<Vector3> points, int i, float t)
        {
            Vector3 p0 = points[i > 0 ? i - 1 : i];
            Vector3 p1 = points[i];
            Vector3 p2 = points[i + 1];
            Vector3 p3 = points[i + 2 < points.Count ? i + 2 : i + 1];
            float t2 = t * t, t3 = t2 * t;
            return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
        }
    }
}
