/*
 * Moves this object's transform from one camera transform to another over a set time, then hands
 * the object back to a CameraManager. The public Start overload activates the object, keeps the
 * manager and runs a coroutine. Each frame the coroutine blends position, rotation and an x-scale
 * value that carries field of view. When time runs out it deactivates the object and calls
 * PopTransition.
 */
using UnityEngine;
using System.Collections;

public class CameraTransitionLerp : MonoBehaviour 
{
    #region Private Members
    private CameraManager manager;
    #endregion
    #region Callbacks
    void Awake()
    {
        
    }
    void Start()
    {
    }
    #endregion

    #region Public Functions
    /// <summary>
    /// This overload is a plain public method, separate from the parameterless Unity Start above,
    /// so the manager must call it to begin a transition.
    /// </summary>
    public void Start(CameraManager manager, float lerpTime, Transform sourceCamera, Transform destinationCamera)
    {
        
        gameObject.active = true;
        this.manager = manager;
        StartCoroutine(DoLerp(sourceCamera, destinationCamera, lerpTime));
    }
    #endregion

    #region Private Functions
    IEnumerator DoLerp(Transform sourceCamera, Transform destinationCamera, float lerpTime)
    {
        float startTime = Time.time;
        float endTime = lerpTime + startTime;
        float timeElapsed;
        float percentage;
        // If lerpTime is zero or negative the loop body never runs, so the object is deactivated
        // and popped in the same frame it was started.
        while (endTime > Time.time)
        {
            timeElapsed = (Time.time - startTime);
            percentage = Cubic.EaseInOut(timeElapsed, 0f, 1f, lerpTime);
            transform.position = Vector3.Lerp(sourceCamera.position, destinationCamera.position, percentage);
            transform.rotation = Quaternion.Slerp(sourceCamera.rotation, destinationCamera.rotation, percentage);
            // A scale x of 5 or less counts as unset and falls back to 55.
            float sourceFOV = sourceCamera.localScale.x > 5f ? sourceCamera.localScale.x : 55f;
            float destFOV = destinationCamera.localScale.x > 5f ? destinationCamera.localScale.x : 55f;
            transform.localScale = new Vector3(Mathf.Lerp(sourceFOV, destFOV, percentage), 1.0f, 1.0f);
            yield return null;
        }
        gameObject.active = false;
        manager.PopTransition(this);
    }
    #endregion
}
