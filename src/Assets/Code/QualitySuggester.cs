/*
 * Tracks a smoothed frame rate and recommends a quality change: -1 below 30 FPS, +1 above 60, 0
 * otherwise. The single instance lives on a GameObject created by Init and registers itself in
 * Start, so GetInstance returns null until Start runs.
 */
using UnityEngine;

public class QualitySuggester : MonoBehaviour
{
    private static QualitySuggester sm_Instance = null;
    public static QualitySuggester GetInstance()
    {
        return sm_Instance;
    }

    public static void Init(GameObject parent)
    {
        if (sm_Instance == null)
        {
            GameObject go = new GameObject("QualitySuggester");
            // Adds the component by its type name.
            go.AddComponent("QualitySuggester");
            go.transform.parent = parent.transform;
        }
    }

    private const float MAX_FRAMES = 30.0f;

    private float m_numFrames;
    private float m_avgDelta;
    private float m_avgFPS;

    void Start()
    {
        sm_Instance = this;
        Clear();
    }

    public void Clear()
    {
        m_numFrames = 0.0f;
        m_avgDelta = 0.0f;
        m_avgFPS = 0.0f;
    }

    public int GetRecommendation()
    {
        int recommendation = 0;
        // Example: an average delta of 0.04 s gives 25 FPS, which yields -1.
        if (m_avgFPS < (int)MAX_FRAMES)
        {
            recommendation = -1;
        }
        else if (m_avgFPS > 60.0f)
        {
            recommendation = 1;
        }
        return recommendation;
    }

    void Update()
    {
        float a = 1.0f;
        if (m_numFrames > 0)
        {
            // The weight is 1/n with n capped at 30. The first frames give nearly a plain average;
            // after that, each new frame counts for 1/30 of the result.
            a = 1.0f / m_numFrames;
            m_avgDelta = (Time.deltaTime * a) + m_avgDelta * (1.0f - a);
        }
        else
        {
            // The very first frame after Clear seeds the average directly.
            m_avgDelta = Time.deltaTime;
        }

        if (m_avgDelta > 0)
        {
            m_avgFPS = 1.0f / m_avgDelta;
        }
        m_numFrames = Mathf.Min(m_numFrames + 1.0f, MAX_FRAMES);
    }
}
