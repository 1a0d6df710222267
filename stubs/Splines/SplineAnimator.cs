// Stand-in for the spline package (SplineAnimator, SplineInterpolator): moves a transform along a Spline; walks a Spline by distance, taking branches at nodes.
using System;
using UnityEngine;

// passedTime is the progress along the spline (parameter per second times speed); the object sits at passedTime + offSet.
public class SplineAnimator : MonoBehaviour
{
    public Spline spline;
    public float speed = 1f;
    public float offSet = 0f;
    public WrapMode wrapMode = WrapMode.Loop;
    public float passedTime = 0f;

    protected virtual void Update()
    {
        if (spline == null) return;
        passedTime += Time.deltaTime * speed;
        float param = WrapValue(passedTime + offSet);
        transform.position = spline.GetPositionOnSpline(param);
        transform.rotation = spline.GetOrientationOnSpline(param);
    }

    protected float WrapValue(float v)
    {
        switch (wrapMode)
        {
            case WrapMode.Loop: return v - Mathf.Floor(v);
            case WrapMode.PingPong: return Mathf.PingPong(v, 1f);
            default: return Mathf.Clamp01(v);
        }
    }
}

// Walks a spline: T is the arc-length parameter, NodeIndex the last node at or behind T. Moving forward past a node asks
// ShouldTakeBranch(node); a spline returned there is followed from its point closest to the node.
public class SplineInterpolator
{
    protected Spline _spline;
    private float t;
    private int nodeIndex;

    public virtual Spline spline
    {
        get { return _spline; }
        set { _spline = value; nodeIndex = _spline ? _spline.GetNodeIndexAtParameter(t) : 0; }
    }

    public float T
    {
        get { return t; }
        set { t = value; nodeIndex = _spline ? _spline.GetNodeIndexAtParameter(t) : 0; }
    }

    public int NodeIndex { get { return nodeIndex; } }

    public Vector3 position { get { return _spline ? _spline.GetPositionOnSpline(t) : Vector3.zero; } }
    public Quaternion orientation { get { return _spline ? _spline.GetOrientationOnSpline(t) : Quaternion.identity; } }

    public void SnapToClosestPosition(Vector3 pos)
    {
        if (!_spline) return;
        T = _spline.GetClosestPoint(pos, 5);
    }

    protected virtual Spline ShouldTakeBranch(Transform branchingNode)
    {
        return null;
    }

    public void MoveInterpolatorByDistance(float distance)
    {
        for (int guard = 0; guard < 10000 && _spline; guard++)
        {
            Spline s = _spline;
            float len = s.Length;
            int count = s.NodeCount;
            if (len <= 0f || count < 2) return;
            if (distance <= 0f)
            {
                float nt = t + distance / len;
                T = s.IsClosed ? nt - Mathf.Floor(nt) : Mathf.Clamp01(nt);
                return;
            }
            int next = nodeIndex + 1;
            if (!s.IsClosed && next >= count)
            {
                // at the end of an open spline: the last node may hand on to another spline
                Transform last = s.splineNodes[count - 1].nodeTransform;
                Spline onward = ShouldTakeBranch(last);
                if (onward && onward != s)
                {
                    spline = onward;
                    T = onward.GetClosestPoint(last.position, 5);
                    continue;
                }
                t = 1f;
                return;
            }
            float nextParam = s.GetNodeParameter(next);
            float toNext = (nextParam - t) * len;
            if (toNext > distance) { t += distance / len; return; }
            distance -= Mathf.Max(toNext, 0f);
            nodeIndex = next;
            t = nextParam;
            if (s.IsClosed && nodeIndex >= count) { nodeIndex = 0; t = 0f; }
            Transform node = s.splineNodes[nodeIndex].nodeTransform;
            Spline branch = ShouldTakeBranch(node);
            if (branch && branch != s)
            {
                spline = branch;
                T = branch.GetClosestPoint(node.position, 5);
                continue;
            }
            if (!s.IsClosed && nodeIndex >= count - 1) { t = 1f; return; }
        }
    }
}
