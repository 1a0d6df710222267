/*
 * Records a race as sampled rigidbody points, writes it out as JSON by hand, posts it in a web
 * form, and can later download and decode a stored record with JsonFx. PrepareForUpload must run
 * first: it hands over the record and moves the static bad-time counters into it. UploadEndOfRace
 * then adds time and rank, serializes the record, drops the reference and starts a coroutine that
 * waits on the request. Download is an iterator and does nothing until the caller enumerates it;
 * on success it fills the caller's record.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Globalization;
using JsonFx.Json;

public class RaceRecorder : MonoBehaviour {
	private const bool uploadToWeb = true;
	private const int currentVersion = 1;

	[JsonTypeHint]
	public class RecordData {
		public RecordData() { }
		public virtual void WriteString(StringBuilder output) { }
	}

	public class RecordDataPoint : RecordData {
		public RecordDataPoint() { }
		public float[] position = new float[3];
		public Quaternion rotation;
		public Vector3 velocity;
		public float raceTimer;
		
		public void Set(Rigidbody body, float currentRaceTimer) {
			position[0] = body.position.x;
			position[1] = body.position.y;
			position[2] = body.position.z;
			rotation = body.rotation;
			velocity = body.velocity;
			raceTimer = currentRaceTimer;
		}

		/// <summary>
		/// Only position and raceTimer are written; rotation and velocity are left out. Invariant
		/// culture keeps '.' as the decimal point, and x = 12.345 becomes "12.3". The __type value
		/// matches the "__type" hint name that Download gives the reader.
		/// </summary>
		public override void WriteString(StringBuilder output) {
			output.Append("{\"__type\":\"" + GetType().FullName + ", " + GetType().Assembly.GetName().Name + "\",\"position\":[" + position[0].ToString("F1", CultureInfo.InvariantCulture) + "," + position[1].ToString("F1", CultureInfo.InvariantCulture) + "," + position[2].ToString("F1", CultureInfo.InvariantCulture) + "],\"raceTimer\":" + raceTimer.ToString("F2", CultureInfo.InvariantCulture) + "}");
		}
	}
	
	public class RecordDataRace {
		/// <summary>
		/// Used as the list's starting capacity, which Add treats as a hard limit, so a record
		/// keeps at most 360 points.
		/// </summary>
		private const int maxSamples = 360;
		public RecordDataRace() {
			points = new List<RecordData>(maxSamples);
		}
		public int Version = currentVersion;
		public float time;
		public int rank;
		public int badDeltaTime;
		public int badTimeScale;
		public List<RecordData> points;

		public void WriteString(StringBuilder output) {
			output.Append("{\"Version\":" + Version + ",\"time\":" + time.ToString(CultureInfo.InvariantCulture) + ",\"rank\":" + rank.ToString() + 
				",\"badDeltaTime\":" + badDeltaTime.ToString() + 
				",\"badTimeScale\":" + badTimeScale.ToString() + 
				",\"points\":[");
			foreach(var i in points) {
				i.WriteString(output);
				output.Append(",");
			}
			// Removes the trailing comma left by the loop; an empty list gives "points":[].
			if(points.Count > 0) {
				output.Remove(output.Length - 1, 1);
			}
			output.Append("]}");
		}
		public bool Add(RecordData point) {
			// Once 360 points are stored, the 361st call returns false and the point is not
			// stored.
			if(points.Count >= points.Capacity) return false;
			points.Add(point);
			return true;
		}
		/// <summary>
		/// Only Version and points are taken; time, rank and the counters keep their current
		/// values, and the list is shared by reference with the decoded object.
		/// </summary>
		public void CopyFrom(RecordDataRace src) {
			this.Version = src.Version;
			this.points = src.points;
		}
	}

	public static int badDeltaTime = 0;
	public static int badTimeScale = 0;
	RecordDataRace positionRecord;

	// Use for beginning of Recording
	public void PrepareForUpload(RecordDataRace raceData) {
		// Keeps a reference to the caller's object, so later writes to time and rank change that
		// object.
		positionRecord = raceData;
		positionRecord.badDeltaTime = badDeltaTime;
		positionRecord.badTimeScale = badTimeScale;
		// Resets the counters so the next race starts counting from zero.
		badDeltaTime = 0;
		badTimeScale = 0;
	}

	// Call these two functions to upload data to the web
	public void UploadEndOfRace(string fileId, float raceTime, int newRank) {
		if(positionRecord == null) return;
		GameObject obj = GameObject.Find("/PlayerProfileData");
		PlayerProfileData profile = null;
		if(obj != null)
		{
			profile = obj.GetComponent<PlayerProfileData>();
		}

		System.Text.StringBuilder builder = new System.Text.StringBuilder();
		positionRecord.time = raceTime;
		positionRecord.rank = newRank;
		builder.Capacity = 50000;
		positionRecord.WriteString(builder);
		positionRecord = null;

		UTF8Encoding encoding = new UTF8Encoding();
		byte[] positionBuffer = encoding.GetBytes(builder.ToString());
		
		// The key becomes production/<PrimaryUserId>/<fileId>.json, or
		// production/test_<fileId>.json when no profile object is found. Download builds the same
		// paths.
		string keyName = "production/";
		if(profile != null) {
			keyName += profile.PrimaryUserId + "/" + fileId + ".json";
		} else {
			keyName += "test_" + fileId + ".json";
		}

		// upload to server using WWW POST

		// Create our Amazon S3 upload URL 
		string S3Url = "https://files.example/";

		// Create a Web Form
		WWWForm form = new WWWForm();

		// Add key (file name on S3 Server)
		form.AddField("key", keyName);
		form.AddBinaryData("file", positionBuffer, "position.json", "application/json");

		WWW w = new WWW(S3Url, form);

		StartCoroutine(PositionUploadWait(w));
	}
	/// <summary>
	/// Waits for the request to finish, logs the result, then disposes the request.
	/// </summary>
	IEnumerator PositionUploadWait(WWW w) {
		yield return w;
		if (w.error != null) {
			print(w.error);
		}
		else {
			print ("Finished Uploading Position");
		}
		w.Dispose ();
		w = null;
	}

	// Call this to download from the web
	public IEnumerable Download(string userId, string racedataId, RaceRecorder.RecordDataRace data){
		// Initialize and start download of data from S3
		JsonReaderSettings rsettings = new JsonReaderSettings();
		rsettings.TypeHintName = "__type";
		JsonReader reader = null;
		
		// Create our Amazon S3 download URL 
		string screenshotURL = "https://files.example/production/";
		if(userId != null)
			screenshotURL += userId + "/" + racedataId + ".json";
		else
			screenshotURL += "test_" + racedataId + ".json";
		WWW request = new WWW(screenshotURL);
		yield return request;
		
		// Wait until data is downloaded
		if (request.error != null) {
			Debug.Log("[WWW] request error: " + request.error);
		}
		else {
			// The reader is only created on success, so after an error the caller's data stays
			// unchanged.
			reader = new JsonReader(request.text, rsettings);
		}
		
		//Cleanup
		request.Dispose();
		request = null;

		// dump the data into the racedata
		if(reader != null) {
			RaceRecorder.RecordDataRace decoded = (RecordDataRace)reader.Deserialize(typeof(RecordDataRace));
			data.CopyFrom(decoded);
		}
		yield break;
	}
}
