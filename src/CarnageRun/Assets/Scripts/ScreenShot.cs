/*
 * Renders a PNG from the attached camera on request and uploads it with an HTTP form POST. Setting
 * takeHiResShot makes the next LateUpdate render into a temporary RenderTexture, read the pixels
 * back, encode them and post them under a key built from the player's id and the current time. The
 * camera stays disabled the rest of the time, so it renders only when asked. A coroutine waits for
 * the upload and logs the outcome.
 */
using System;
using System.Collections;
using System.Runtime.ConstrainedExecution;
using System.Security.Cryptography;
using UnityEngine;
using System.IO;

[RequireComponent(typeof(Camera))]
public class Screenshotter : MonoBehaviour {
    /// <summary>
    /// LateUpdate consumes this flag, so each time it is set produces one shot.
    /// </summary>
    public bool takeHiResShot = false;

    public int resWidth = 200; 
	public int resHeight = 200;

    public void TakeHiResShot(Vector3 camFrom, Vector3 camTo) {
    }

	// Use this for initialization
	public void Awake () {
        // Keeps the camera from rendering every frame; LateUpdate enables it only while taking a
        // shot.
        this.camera.enabled = false;
	}
	
	void LateUpdate () {
	    if (takeHiResShot) {
			// The profile is looked up as a root object; without it, the upload falls back to a
			// fixed test key.
			GameObject obj = GameObject.Find("/PlayerProfileData");
			PlayerProfileData profile = null;
			if(obj != null)
			{
				profile = obj.GetComponent<PlayerProfileData>();
			}


	        RenderTexture rt = new RenderTexture(resWidth, resHeight, 24);
	        camera.targetTexture = rt;
	        camera.enabled = true;

	        Texture2D screenShot = new Texture2D(resWidth, resHeight, TextureFormat.RGB24, false);
	        
			// Update shadow
			LightManager lights = LightManager.GetInstance();
			if(lights != null){
				// Picks the main light for a point 3 units ahead of the camera and enables shadows
				// before rendering.
				Vector3 lightTarget = camera.transform.position + camera.transform.forward * 3.0f;
				lights.PickMainLight(lightTarget);
				lights.EnableShadows();

				camera.depthTextureMode = DepthTextureMode.DepthNormals;
			}

	        camera.Render();
	        // ReadPixels copies from the active RenderTexture, so rt must be active before the
	        // read and reset to null afterwards.
	        RenderTexture.active = rt;
	        screenShot.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);
	        camera.targetTexture = null;
	        camera.enabled = false;
	        RenderTexture.active = null; 
	        Destroy(rt);
	        byte[] bytes = screenShot.EncodeToPNG();

			// upload to server using WWW POST
			
			// Create our Amazon S3 upload URL 
			string keyName = "production/";
			if(profile != null) {
				// The key's file name is the 64-bit binary form of the current UTC time.
				keyName += profile.PrimaryUserId + "/" + DateTime.UtcNow.ToBinary() + ".png";
			} else {
				keyName += "test.png";
			}
			string S3Url = "https://files.example/";

			// Create a Web Form
			WWWForm form = new WWWForm();
			
			// Add key (file name on S3 Server)
			form.AddField("key", keyName);
			form.AddBinaryData("file", bytes, "screenShot.png", "image/png");
			
			WWW w = new WWW(S3Url, form);
			
			StartCoroutine(ScreenshotUploadWait(w));

	        // Cleared after the upload starts, so the following frame does not take the shot
	        // again.
	        takeHiResShot = false;
	    }
	}
	IEnumerator ScreenshotUploadWait(WWW w) {
		yield return w;
		if (w.error != null) {
			print(w.error);
		}
		else {
			print ("Finished Uploading Screenshot");
		}
		// The request is disposed whether the upload succeeded or failed.
		w.Dispose ();
		w = null;
	}

	/// <summary>
	/// Creates or overwrites the file at path and writes the bytes to it, then closes the writer
	/// and the stream.
	/// </summary>
	void WriteAllBytes(string path, byte[] bytes) {
		FileStream file = new FileStream(path, FileMode.Create);
		BinaryWriter bw = new BinaryWriter(file);
		bw.Write(bytes);
		bw.Close();
		file.Close();
	}
}
