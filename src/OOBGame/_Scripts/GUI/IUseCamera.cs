// A UI part that draws through a camera handed to it (OOB.SetCameraToAllSceneIUseCameras).
using UnityEngine;

public interface IUseCamera
{
	void SetCamera();
	void SetCamera(Camera c);
	Camera RenderCamera { get; set; }
}
