// Stand-in for the iTween plug-in (not the plug-in itself): ShakePosition and MoveTo, each a component added to the
// target that runs in the Unity stand-in's player loop, in game time, and removes itself when done.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
    // linear is the only ease the game asks for: the share of the way done is the share of the time gone
    public enum EaseType { linear }

    enum Kind { Shake, Move }

    const int CurveSteps = 16;  // samples per segment of a path

    Kind m_kind;
    float m_time;
    float m_elapsed;
    bool m_done;

    // shake: the resting position and the reach on each axis
    Vector3 m_origin;
    Vector3 m_amount;

    // move: the path sampled along its length, and what to do on the way and at the end
    readonly List<Vector3> m_samples = new List<Vector3>();
    readonly List<float> m_lengths = new List<float>();
    bool m_orientToPath;
    string m_onComplete;
    GameObject m_onCompleteTarget;

    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
        return table;
    }

    // Moves the position by a random offset within ±amount on each axis every frame for `time` seconds, then puts it
    // back. A shake started during another keeps the first one's resting position.
    public static void ShakePosition(GameObject target, Vector3 amount, float time)
    {
        Vector3 origin = target.transform.position;
        foreach (iTween running in target.GetComponents<iTween>())
        {
            if (running.m_kind != Kind.Shake || running.m_done) continue;
            origin = running.m_origin;
            running.m_done = true;
            Destroy(running);
        }
        iTween shake = target.AddComponent<iTween>();
        shake.m_kind = Kind.Shake;
        shake.m_origin = origin;
        shake.m_amount = amount;
        shake.m_time = time;
    }

    // Keys: position (Vector3, where to go), path (Vector3[], the points to pass through, instead of position),
    // time (seconds) or speed (units per second), orienttopath (bool, face the way of travel), easetype,
    // oncomplete (method name sent to oncompletetarget, or to the target, at the end).
    public static void MoveTo(GameObject target, Hashtable args)
    {
        List<Vector3> points = new List<Vector3> { target.transform.position };
        if (args["path"] is Vector3[] path)
        {
            foreach (Vector3 p in path) AddPoint(points, p);
        }
        else if (args["position"] is Vector3 position)
        {
            AddPoint(points, position);
        }

        iTween move = target.AddComponent<iTween>();
        move.m_kind = Kind.Move;
        move.SamplePath(points);
        float length = move.m_lengths[move.m_lengths.Count - 1];
        if (args.Contains("time")) move.m_time = System.Convert.ToSingle(args["time"]);
        else if (args.Contains("speed")) move.m_time = length / System.Convert.ToSingle(args["speed"]);
        else move.m_time = 1f;
        move.m_orientToPath = args["orienttopath"] is bool orient && orient;
        move.m_onComplete = args["oncomplete"] as string;
        move.m_onCompleteTarget = args["oncompletetarget"] as GameObject;
    }

    static void AddPoint(List<Vector3> points, Vector3 p)
    {
        if (p != points[points.Count - 1]) points.Add(p);
    }

    void Update()
    {
        if (m_done) return;
        m_elapsed += Time.deltaTime;
        float t = m_time > 0f ? Mathf.Clamp01(m_elapsed / m_time) : 1f;
        if (m_kind == Kind.Shake)
        {
            transform.position = t < 1f ? m_origin + new Vector3(Random.Range(-m_amount.x, m_amount.x),
                Random.Range(-m_amount.y, m_amount.y), Random.Range(-m_amount.z, m_amount.z)) : m_origin;
        }
        else
        {
            Vector3 next = PointAt(t);
            if (m_orientToPath && next != transform.position) transform.LookAt(next);
            transform.position = next;
        }
        if (t < 1f) return;
        m_done = true;
        Destroy(this);
        if (!string.IsNullOrEmpty(m_onComplete))
        {
            GameObject receiver = m_onCompleteTarget ? m_onCompleteTarget : gameObject;
            receiver.SendMessage(m_onComplete, null, SendMessageOptions.DontRequireReceiver);
        }
    }

    // Samples a curve through the points (straight between two points), with the length of the path up to each sample.
    void SamplePath(List<Vector3> points)
    {
        m_samples.Add(points[0]);
        m_lengths.Add(0f);
        for (int i = 0; i + 1 < points.Count; ++i)
        {
            for (int k = 1; k <= CurveSteps; ++k)
            {
                Vector3 s = k == CurveSteps ? points[i + 1] : CatmullRom(points, i, (float)k / CurveSteps);
                m_lengths.Add(m_lengths[m_lengths.Count - 1] + Vector3.Distance(m_samples[m_samples.Count - 1], s));
                m_samples.Add(s);
            }
        }
    }

    // the point at a share `perc` (0..1) of the path's length
    Vector3 PointAt(float perc)
    {
        int last = m_samples.Count - 1;
        float total = m_lengths[last];
        if (perc >= 1f || total <= 0f) return m_samples[last];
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
