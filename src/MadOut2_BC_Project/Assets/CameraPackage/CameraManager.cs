/*
 * Drives the Camera on this object from a list of Transforms that other code pushes. Each
 * LateUpdate copies position, rotation and field of view (read from localScale.x) from the last
 * list entry, lets a running debug camera override that, then updates planar reflections and
 * portals. PushCamera can add a pooled CameraTransitionLerp above the new camera so the lerp is
 * what gets followed, and PopTransition removes it and returns it to the pool. Awake builds
 * per-layer cull distances from layer names set in the inspector, and OnPreRender picks the main
 * light.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(OcclusionCamera))]
[RequireComponent(typeof(Camera))]
public class CameraManager : MonoBehaviour {
	/// <summary>
	/// Inspector entry that maps a layer name to the distance beyond which that layer is culled.
	/// </summary>
	[Serializable]
	public class CameraLayerDistanceCulling {
		public string layer;
		public float cullDistance;
	}
	
	public const float                          defaultFov = 55f;
	private const int                           kMaxActiveCameras = 10;
	private const int                           kMaxTransitions = 5;
	
	// In pairs, each transition is: 1. A CameraTransition  2. the option camera at the end
	private List<CameraTransitionLerp>          lerpTransitions_free;
	private List<CameraTransitionLerp>          lerpTransitions_used;
	
	// The active cameras are taken as a stack, and the camera most recently pushed is used
	private List<Transform>                     activeCameraList;
	
	/// <summary>
	/// Indexed by layer number; entries left at 0 use the camera's far clip plane, as Unity treats
	/// them.
	/// </summary>
	private float[]                             layerCullDistances;
	
	private DebugCamera                         debugCamera;
	
	public CameraLayerDistanceCulling[]            layerDistanceCulling;
	
	public bool HasDebugCamera(){
		return debugCamera != null;
	}
	
	public bool IsDebugCameraMoving(){
		return HasDebugCamera() && debugCamera.moving;
	}
	
	private void Awake(){
		activeCameraList = new List<Transform>(kMaxActiveCameras+kMaxTransitions);
		
		GameObject debugCameraObj = new GameObject("DebugCamera");
		debugCamera = debugCameraObj.AddComponent<DebugCamera>();
		
		lerpTransitions_free = new List<CameraTransitionLerp>(kMaxTransitions);
		lerpTransitions_used = new List<CameraTransitionLerp>(kMaxTransitions);
		// Each pooled transition gets its own inactive child object, so at most kMaxTransitions
		// lerps can be in use at once.
		for (int i=0; i<kMaxTransitions; i++) {
			GameObject go = new GameObject();
			go.transform.parent = this.gameObject.transform;
			lerpTransitions_free.Add(go.AddComponent<CameraTransitionLerp>());
			go.active = false;
		}
		
		layerCullDistances = new float[32];
		if (layerDistanceCulling != null) {
			foreach (CameraLayerDistanceCulling entry in layerDistanceCulling) {
				int layer = LayerMask.NameToLayer(entry.layer);
				// NameToLayer returns -1 for an unknown name, so misspelled entries are skipped.
				if (layer >= 0) {
					layerCullDistances[layer] = entry.cullDistance;
				}
			}
		}
		SetCameraPerLayerCullDistances(camera);
	}
	
	// Needed separately as other cameras can be called from outside after Awake
	public void SetCameraPerLayerCullDistances(Camera camera){
		camera.layerCullDistances = layerCullDistances;
	}
	
	private void Start(){
		if (GetComponent<OcclusionCamera>() == null){
			gameObject.AddComponent<OcclusionCamera>();
		}
	}
	
	private void LateUpdate(){
		if (activeCameraList == null) {
			return;
		}
		int cameraCount = activeCameraList.Count;
		if (cameraCount > 0) {
			Transform targetCameraTr = activeCameraList[cameraCount-1];
			transform.position = targetCameraTr.position;
			transform.rotation = targetCameraTr.rotation;
			// FOV travels in localScale.x; any value at or below 5 falls back to 55, so a unit
			// scale (1,1,1) gives 55 and x = 70 gives 70.
			float fov = targetCameraTr.localScale.x;
			camera.fieldOfView = (fov > 5.0f)? fov : defaultFov;
		}
		
		// Runs after the stack copy, so a running debug camera wins over any pushed camera.
		if (debugCamera != null && debugCamera.running) {
			Transform targetCameraTr = debugCamera.transform;
			transform.position = targetCameraTr.position;
			transform.rotation = targetCameraTr.rotation;
			float fov = targetCameraTr.localScale.x;
			camera.fieldOfView = (fov > 5.0f)? fov : defaultFov;
		}
		
		
		//post render processing
		PlanarReflectionMaker.UpdatePlanarReflections(camera);
		
		PortalManager portalManager = PortalManager.GetInstance();
		if (portalManager){
			portalManager.UpdatePortals(camera);
		}
	}
	
	public void PushCamera(Transform camera, CameraTransitionType transitionType, float transitionDuration){
		// With nothing on the list yet there is no previous camera to blend from, so the camera is
		// just added.
		if (transitionType == CameraTransitionType.NONE || transitionDuration <= 0.0f || activeCameraList.Count == 0) {
			activeCameraList.Add(camera);
			return;
		} else {
			activeCameraList.Add(camera);
			CameraTransitionLerp transitionToUse = lerpTransitions_free[0];
			lerpTransitions_free.RemoveAt(0);
			lerpTransitions_used.Add(transitionToUse);
			activeCameraList.Add(transitionToUse.transform);
			int listCount = activeCameraList.Count;
			// After the two Adds, listCount-3 is the previous top camera and listCount-2 the new
			// one, so the lerp blends between those two while its own transform sits on top.
			transitionToUse.Start(this, transitionDuration, activeCameraList[listCount-3], activeCameraList[listCount-2]);
		}
	}
	
	/// <summary>
	/// Only removes entries that are present, so popping a transition twice has no further effect.
	/// </summary>
	public void PopTransition(CameraTransitionLerp transition){
		int index = activeCameraList.IndexOf(transition.transform);
		if (index >= 0) {
			activeCameraList.RemoveAt(index);
		}
		
		index = lerpTransitions_used.IndexOf(transition);
		if (index >= 0) {
			lerpTransitions_used.RemoveAt(index);
			lerpTransitions_free.Add(transition);
		}
	}

	/// <summary>
	/// Unity calls this before the camera renders, so the main light is picked from the camera
	/// position of this frame.
	/// </summary>
	void OnPreRender(){
		LightManager lightManager = LightManager.GetInstance();
		if (lightManager != null) {
			lightManager.PickMainLight(transform.position);
			lightManager.EnableShadows();
		}
	}
}
