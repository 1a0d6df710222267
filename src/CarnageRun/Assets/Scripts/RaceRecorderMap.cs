/*
 * Downloads a recorded race path as JSON for a given user and race, parses it as version-1 point
 * data and draws it in the scene as colored line segments. Download starts a coroutine that waits
 * for the request, deserializes the text and assigns racePathData. The setter raises a flag, and
 * the next Update removes the old child LineRenderers and builds new ones. Consecutive points
 * farther apart than maxMovePerFrame start a separate segment, so large jumps are not drawn as
 * lines. Colors fade from green to red by point index across the whole path, and a glow particle
 * object marks both ends of each drawn segment.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;

public class RaceRecorderMap : MonoBehaviour {
	/// <summary>
	/// World-unit distance between consecutive points above which the path is split into a new
	/// segment instead of being joined.
	/// </summary>
	private const float maxMovePerFrame = 50;
	
	private RaceDataDownload _racePathData = null;
	/// <summary>
	/// Set by the racePathData setter and cleared at the end of Update, so each assignment causes
	/// one rebuild on the next frame.
	/// </summary>
	private bool regenerate = false;

	private GameObject warpGlow;

	public string userIdToDownload;
	public string raceToDownload;

	/// <summary>
	/// The drawing code reads points through these interfaces, so it does not depend on the JSON
	/// layout; only version 1 is implemented.
	/// </summary>
	public interface RaceDataDownload {
		int GetVersion();
		RaceDataPointDownload[] GetPoints();
	}

	public class RaceDataDownload_v1 : RaceDataDownload {
		public int Version;
		public RaceDataPointDownload_v1[] points;

		public int GetVersion(){
			return Version;
		}
		public RaceDataPointDownload[] GetPoints(){
			return points;
		}
	}
	
	public interface RaceDataPointDownload {
		Vector3 GetPosition();
	}
	
	public class RaceDataPointDownload_v1 : RaceDataPointDownload {
		/// <summary>
		/// Holds x, y and z in that order; GetPosition reads indices 0 to 2.
		/// </summary>
		public float[] position = new float[3];
		
		public Vector3 GetPosition(){
			return new Vector3(position[0],position[1],position[2]);
		}
	}

	/// <summary>
	/// Any assignment, including null or the same object, marks the path for a rebuild.
	/// </summary>
	public RaceDataDownload racePathData {
		protected get { 
			return _racePathData; 
		}
		set { 
			regenerate = true;
			_racePathData = value; 
		}
	}

	void Start() {
		// The automatic download only starts when both inspector fields are set.
		if(userIdToDownload != null && raceToDownload != null) {
			Download(userIdToDownload, raceToDownload);
		}
		warpGlow = (GameObject)SystemAssets.Load("Particles/fx_PortalExit_Glow");
	}
	
	/// <summary>
	/// The URL is built by plain concatenation of userId and race.
	/// </summary>
	public void Download(string userId, string race) {
		// Create our Amazon S3 download URL 
		string positionUrl = "https://files.example/production/" + userId + "/" + race + ".json";
		WWW request = new WWW(positionUrl);
		StartCoroutine(PositionDownloadWait(request));
	}
	
	IEnumerator PositionDownloadWait(WWW request) {
		// Yielding the WWW suspends the coroutine until the request completes or fails.
		yield return request;
		if (request.error != null) {
			print(request.error);
			request.Dispose();
			request = null;
		} else {
			// Initialize and start download of data from S3
			JsonReader reader = new JsonReader(request.text);
			
			//Cleanup
			request.Dispose();
			request = null;

			// The text is always read as version 1, whatever its Version field says.
			RaceDataDownload_v1 responseData = (RaceDataDownload_v1)reader.Deserialize(typeof(RaceDataDownload_v1));

			// Only a parsed object with a points array replaces the path; otherwise the current
			// drawing stays.
			if(responseData != null && responseData.points != null) {
				racePathData = responseData;
			}
		}
	}
	
	void Update() {
		if (regenerate)
		{
			// Remove existing segments
			LineRenderer[] segments = this.gameObject.GetComponentsInChildren<LineRenderer>();
			foreach(LineRenderer i in segments) {
				Destroy(i.gameObject);
			}
			
			// Generate new race path
			if (racePathData != null)
			{
				// Create beams between points
				RaceDataPointDownload[] points = racePathData.GetPoints();
				
				if (points != null && points.Length > 0) {
					List<List<RaceDataPointDownload>> separateBeams = new List<List<RaceDataPointDownload>>();
				
					RaceDataPointDownload previousPoint = null;
					List<RaceDataPointDownload> currentBeam = null;
					
					// create separate lines for points that more than maxMovePerFrame away each other
					foreach(RaceDataPointDownload newPoint in points) {
						// Example: points at x=0, 10, 100 and 105 give two lists, [0,10] and
						// [100,105], because the jump of 90 exceeds 50.
						if(previousPoint == null || Vector3.Distance(previousPoint.GetPosition(), newPoint.GetPosition()) > maxMovePerFrame) {
							currentBeam = new List<RaceDataPointDownload>();
							separateBeams.Add(currentBeam);
						}
						currentBeam.Add(newPoint);
						previousPoint = newPoint;
					}

					// Dividing by the total point count spreads the gradient over the whole path
					// rather than over each segment.
					float divideStep = (float)points.Length;
					int pointCounter = 0;

					foreach(List<RaceDataPointDownload> beamList in separateBeams) {
						// A LineRenderer needs at least two vertices. Skipped single points do not
						// advance pointCounter, so later segments take colors slightly earlier in
						// the gradient.
						if(beamList.Count < 2) continue;
						// instantiate a new unity beamer
						GameObject beamObj = new GameObject("seg", typeof(LineRenderer));
						beamObj.transform.parent = this.gameObject.transform;

						// get the beamer
						LineRenderer beam = beamObj.GetComponent<LineRenderer>();
						beam.material = new Material(Shader.Find("OOB Particles/Particle ScreenSpace"));
						// Example: with 100 points, a 20-point segment starting at counter 40
						// fades from the 0.4 to the 0.6 blend of green toward red.
						beam.SetColors(Color.Lerp(Color.green, Color.red, (float)pointCounter / divideStep),Color.Lerp(Color.green, Color.red, ((float)pointCounter + (float)beamList.Count) / divideStep));
						beam.SetWidth(0.2f, 0.2f);

						// Glows go at the segment's first and last point. Autodestruct is turned
						// off so they stay until destroyed.
						GameObject tmp1 = Instantiate(warpGlow, beamList[0].GetPosition(), Quaternion.identity) as GameObject;
						tmp1.GetComponent<ParticleAnimator>().autodestruct = false;
						tmp1.transform.parent = this.gameObject.transform;
						tmp1 = Instantiate(warpGlow, beamList[beamList.Count-1].GetPosition(), Quaternion.identity) as GameObject;
						tmp1.GetComponent<ParticleAnimator>().autodestruct = false;
						tmp1.transform.parent = this.gameObject.transform;

						// copy the points
						int index = 0;
						// The vertex count must be set before SetPosition can address indices 0 to
						// Count-1.
						beam.SetVertexCount(beamList.Count);
						foreach(RaceDataPointDownload segment in beamList){
							beam.SetPosition(index,segment.GetPosition());
							index++;
							pointCounter++;
						}

					}
				}
			}
			regenerate = false;
		}
	}
}
