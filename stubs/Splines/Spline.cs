// Stand-in for the spline package (Spline, SplineNode): Catmull-Rom (Hermite) curve through the spline object's child transforms, arc-length parameter t in [0,1].
using System;
using UnityEngine;

public class SplineNode
{
    public Transform nodeTransform;
    internal float distance;    // arc length from the first node

    public SplineNode(Transform nodeTransform)
    {
        this.nodeTransform = nodeTransform;
    }

    public Vector3 Position { get { return nodeTransform.position; } }
    public Quaternion Rotation { get { return nodeTransform.rotation; } }
    public Vector3 Scale { get { return nodeTransform.localScale; } }
}

// Nodes are the direct children of the spline's GameObject, in sibling order (or an array assigned to splineNodes). Scale x of a node is the track's half width there.
public class Spline : MonoBehaviour
{
    public enum UpdateMode { DontUpdate, EveryFrame }

    public UpdateMode updateMode = UpdateMode.EveryFrame;
    public bool autoClose = false;

    private const int SamplesPerSegment = 32;

    private SplineNode[] nodes;
    private bool nodesAssigned;
    private Vector3[] samplePos;
    private float[] sampleDist;
    private float length;
    private int builtFrame = -1;

    public SplineNode[] splineNodes
    {
        get { EnsureNodes(); return nodes; }
        set { nodes = value; nodesAssigned = value != null; BuildTable(); }
    }

    public float Length
    {
        get { EnsureNodes(); return length; }
    }

    public void UpdateSplineNodes()
    {
        if (nodesAssigned) { BuildTable(); return; }
        Transform t = transform;
        int count = t.childCount;
        SplineNode[] list = new SplineNode[count];
        for (int i = 0; i < count; i++) list[i] = new SplineNode(t.GetChild(i));
        nodes = list;
        BuildTable();
    }

    private void EnsureNodes()
    {
        if (nodes == null || (updateMode == UpdateMode.EveryFrame && builtFrame != Time.frameCount))
            UpdateSplineNodes();
    }

    private bool Closed { get { return autoClose && nodes != null && nodes.Length > 2; } }
    private int SegmentCount { get { return nodes == null || nodes.Length < 2 ? 0 : (Closed ? nodes.Length : nodes.Length - 1); } }

    private void BuildTable()
    {
        builtFrame = Time.frameCount;
        int segs = SegmentCount;
        if (segs == 0)
        {
            samplePos = null;
            sampleDist = null;
            length = 0f;
            if (nodes != null) foreach (SplineNode n in nodes) n.distance = 0f;
            return;
        }
        int count = segs * SamplesPerSegment + 1;
        samplePos = new Vector3[count];
        sampleDist = new float[count];
        float d = 0f;
        for (int i = 0; i < count; i++)
        {
            int seg = Math.Min(i / SamplesPerSegment, segs - 1);
            float u = (float)(i - seg * SamplesPerSegment) / SamplesPerSegment;
            samplePos[i] = SegmentPosition(seg, u);
            if (i > 0) d += Vector3.Distance(samplePos[i - 1], samplePos[i]);
            sampleDist[i] = d;
        }
        length = d;
        for (int i = 0; i < nodes.Length; i++) nodes[i].distance = sampleDist[Math.Min(i, segs) * SamplesPerSegment];
    }

    // ---- the curve ----

    private Vector3 NodePos(int i)
    {
        int n = nodes.Length;
        if (Closed) return nodes[((i % n) + n) % n].Position;
        if (i < 0) return 2f * nodes[0].Position - nodes[Math.Min(1, n - 1)].Position;
        if (i >= n) return 2f * nodes[n - 1].Position - nodes[Math.Max(n - 2, 0)].Position;
        return nodes[i].Position;
    }

    private SplineNode NodeAt(int i)
    {
        int n = nodes.Length;
        return Closed ? nodes[((i % n) + n) % n] : nodes[Mathf.Clamp(i, 0, n - 1)];
    }

    private Vector3 SegmentPosition(int seg, float u)
    {
        Vector3 p0 = NodePos(seg - 1), p1 = NodePos(seg), p2 = NodePos(seg + 1), p3 = NodePos(seg + 2);
        Vector3 m1 = (p2 - p0) * 0.5f, m2 = (p3 - p1) * 0.5f;
        float u2 = u * u, u3 = u2 * u;
        return (2f * u3 - 3f * u2 + 1f) * p1 + (u3 - 2f * u2 + u) * m1 + (-2f * u3 + 3f * u2) * p2 + (u3 - u2) * m2;
    }

    private Vector3 SegmentDerivative(int seg, float u)
    {
        Vector3 p0 = NodePos(seg - 1), p1 = NodePos(seg), p2 = NodePos(seg + 1), p3 = NodePos(seg + 2);
        Vector3 m1 = (p2 - p0) * 0.5f, m2 = (p3 - p1) * 0.5f;
        float u2 = u * u;
        return (6f * u2 - 6f * u) * p1 + (3f * u2 - 4f * u + 1f) * m1 + (-6f * u2 + 6f * u) * p2 + (3f * u2 - 2f * u) * m2;
    }

    private float WrapParam(float t)
    {
        if (Closed) return t - Mathf.Floor(t);
        return Mathf.Clamp01(t);
    }

    // sample coordinate g (segment * SamplesPerSegment + u * SamplesPerSegment) of an arc-length parameter
    private float SampleCoordinate(float t)
    {
        float d = WrapParam(t) * length;
        int lo = 0, hi = sampleDist.Length - 1;
        while (hi - lo > 1)
        {
            int mid = (lo + hi) >> 1;
            if (sampleDist[mid] <= d) lo = mid; else hi = mid;
        }
        float span = sampleDist[hi] - sampleDist[lo];
        float frac = span > 1e-6f ? Mathf.Clamp01((d - sampleDist[lo]) / span) : 0f;
        return lo + frac;
    }

    private void SegmentOf(float g, out int seg, out float u)
    {
        int segs = SegmentCount;
        seg = Math.Min((int)(g / SamplesPerSegment), segs - 1);
        u = Mathf.Clamp01(g / SamplesPerSegment - seg);
    }

    private float ParamOfSampleCoordinate(float g)
    {
        int k = Mathf.Clamp((int)g, 0, sampleDist.Length - 1);
        int k1 = Math.Min(k + 1, sampleDist.Length - 1);
        float d = sampleDist[k] + (sampleDist[k1] - sampleDist[k]) * (g - k);
        return length > 0f ? Mathf.Clamp01(d / length) : 0f;
    }

    private Vector3 PositionAtSample(float g)
    {
        int seg; float u;
        SegmentOf(g, out seg, out u);
        return SegmentPosition(seg, u);
    }

    public Vector3 GetPositionOnSpline(float t)
    {
        EnsureNodes();
        if (nodes == null || nodes.Length == 0) return transform.position;
        if (SegmentCount == 0) return nodes[0].Position;
        return PositionAtSample(SampleCoordinate(t));
    }

    public Vector3 GetTangentToSpline(float t)
    {
        EnsureNodes();
        if (SegmentCount == 0) return transform.forward;
        int seg; float u;
        SegmentOf(SampleCoordinate(t), out seg, out u);
        Vector3 d = SegmentDerivative(seg, u);
        if (d.sqrMagnitude < 1e-10f) d = NodeAt(seg + 1).Position - NodeAt(seg).Position;
        return d.sqrMagnitude < 1e-10f ? transform.forward : d.normalized;
    }

    // Looks along the tangent; the up vector follows the nodes' rotations (banking).
    public Quaternion GetOrientationOnSpline(float t)
    {
        EnsureNodes();
        if (nodes == null || nodes.Length == 0) return transform.rotation;
        if (SegmentCount == 0) return nodes[0].Rotation;
        int seg; float u;
        SegmentOf(SampleCoordinate(t), out seg, out u);
        Quaternion nodeRot = Quaternion.Slerp(NodeAt(seg).Rotation, NodeAt(seg + 1).Rotation, u);
        Vector3 forward = SegmentDerivative(seg, u);
        if (forward.sqrMagnitude < 1e-10f) forward = NodeAt(seg + 1).Position - NodeAt(seg).Position;
        if (forward.sqrMagnitude < 1e-10f) return nodeRot;
        Vector3 up = nodeRot * Vector3.up;
        if (Vector3.Cross(forward.normalized, up).sqrMagnitude < 1e-6f) up = nodeRot * Vector3.back;
        return Quaternion.LookRotation(forward, up);
    }

    public Vector3 GetScaleOnSpline(float t)
    {
        EnsureNodes();
        if (nodes == null || nodes.Length == 0) return transform.localScale;
        if (SegmentCount == 0) return nodes[0].Scale;
        int seg; float u;
        SegmentOf(SampleCoordinate(t), out seg, out u);
        return Vector3.Lerp(NodeAt(seg).Scale, NodeAt(seg + 1).Scale, u);
    }

    // ---- closest point ----

    // Parameter t of the point of the spline closest to position (global search over the curve, refined `iterations` times).
    public float GetClosestPoint(Vector3 position, int iterations)
    {
        float dist;
        return ClosestParam(position, iterations, out dist);
    }

    // The same, giving the parameter in param and returning the distance from position to the spline.
    public float GetClosestPoint(Vector3 position, float accuracy, int iterations, out float param)
    {
        float dist;
        param = ClosestParam(position, iterations, out dist);
        return dist;
    }

    // The same, giving the parameter in param; true when the spline passes within maxDistance of position.
    public bool GetClosestPoint(Vector3 position, float accuracy, float maxDistance, out float param)
    {
        float dist;
        param = ClosestParam(position, 5, out dist);
        return dist <= maxDistance;
    }

    private float ClosestParam(Vector3 p, int iterations, out float distance)
    {
        EnsureNodes();
        if (nodes == null || nodes.Length == 0) { distance = Vector3.Distance(p, transform.position); return 0f; }
        if (SegmentCount == 0 || length <= 0f) { distance = Vector3.Distance(p, nodes[0].Position); return 0f; }

        // nearest chord of the sampled curve
        float bestG = 0f, bestSq = float.MaxValue;
        for (int k = 0; k < samplePos.Length - 1; k++)
        {
            Vector3 a = samplePos[k], ab = samplePos[k + 1] - a;
            float lenSq = ab.sqrMagnitude;
            float f = lenSq > 1e-12f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / lenSq) : 0f;
            float sq = (a + ab * f - p).sqrMagnitude;
            if (sq < bestSq) { bestSq = sq; bestG = k + f; }
        }

        // refine on the curve itself around the chord
        float maxG = samplePos.Length - 1;
        float lo = Mathf.Max(0f, bestG - 1f), hi = Mathf.Min(maxG, bestG + 1f);
        int steps = Mathf.Max(iterations, 1) * 4;
        const float phi = 0.618034f;
        float x1 = hi - phi * (hi - lo), x2 = lo + phi * (hi - lo);
        float f1 = (PositionAtSample(x1) - p).sqrMagnitude, f2 = (PositionAtSample(x2) - p).sqrMagnitude;
        for (int i = 0; i < steps; i++)
        {
            if (f1 < f2) { hi = x2; x2 = x1; f2 = f1; x1 = hi - phi * (hi - lo); f1 = (PositionAtSample(x1) - p).sqrMagnitude; }
            else { lo = x1; x1 = x2; f1 = f2; x2 = lo + phi * (hi - lo); f2 = (PositionAtSample(x2) - p).sqrMagnitude; }
        }
        float g = (lo + hi) * 0.5f;
        float refinedSq = (PositionAtSample(g) - p).sqrMagnitude;
        if (refinedSq > bestSq) { g = bestG; refinedSq = bestSq; }
        distance = Mathf.Sqrt(refinedSq);
        return ParamOfSampleCoordinate(g);
    }

    // ---- used by SplineInterpolator ----

    internal bool IsClosed { get { EnsureNodes(); return Closed; } }

    internal int NodeCount { get { EnsureNodes(); return nodes == null ? 0 : nodes.Length; } }

    // parameter of node i; i == node count on a closed spline is the end of the closing segment (t = 1)
    internal float GetNodeParameter(int i)
    {
        EnsureNodes();
        if (length <= 0f || nodes == null || nodes.Length == 0) return 0f;
        if (i >= nodes.Length) return 1f;
        return nodes[Math.Max(i, 0)].distance / length;
    }

    internal int GetNodeIndexAtParameter(float t)
    {
        EnsureNodes();
        if (nodes == null || nodes.Length < 2 || length <= 0f) return 0;
        float d = WrapParam(t) * length;
        int index = 0;
        for (int i = 1; i < nodes.Length; i++)
        {
            if (nodes[i].distance <= d) index = i; else break;
        }
        return index;
    }

    public void DrawSplineGizmo()
    {
        EnsureNodes();
        if (samplePos == null) return;
        for (int k = 0; k < samplePos.Length - 1; k++) Gizmos.DrawLine(samplePos[k], samplePos[k + 1]);
    }
}
