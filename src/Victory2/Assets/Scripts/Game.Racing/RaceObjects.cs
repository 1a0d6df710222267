using UnityEngine;
using System;
using System.Collections.Generic;

public class RaceObjects {

	List<RacePickup> listOfPickUps;
	List<RaceBoosterPaid> listOfPaidBoosters;
	List<SplineData> listOfSplineData;
	
	public RaceObjects() {
		GameObject rootRace = GameObject.Find("Race"); 
		
		if(rootRace){
			RacePickup[] pickups = rootRace.GetComponentsInChildren<RacePickup>(true);
			listOfPickUps = new List<RacePickup>(pickups.Length);
			
			foreach(RacePickup p in pickups) {
				listOfPickUps.Add(p);
			}	
		}
		
		// Getting the paid race booster for each level
		GameObject rootRaceBoost = GameObject.Find("Race/speedboosts");
		
		if(rootRaceBoost){
			RaceBoosterPaid[] boosters = rootRaceBoost.GetComponentsInChildren<RaceBoosterPaid>();
			if(boosters != null){
				listOfPaidBoosters = new List<RaceBoosterPaid>(boosters.Length);
				
				foreach(RaceBoosterPaid b in boosters) {
					listOfPaidBoosters.Add(b);
				}	
			}
		}
		
		listOfSplineData = new List<SplineData>();
		
		if(listOfPaidBoosters == null){
		    listOfPaidBoosters = new List<RaceBoosterPaid>();
		}
		
		if(listOfPickUps == null){
		    listOfPickUps = new List<RacePickup>();
		}
		
	}
	
	public void AddSpline (Spline spline) {
		SplineData newSplineData = new SplineData();
		newSplineData.spline = spline;
		listOfSplineData.Add(newSplineData);
	}
	
	public void SortPickups()
	{
		for (int j = 0; j < listOfSplineData.Count; ++j) {
			listOfSplineData[j].spline.UpdateSplineNodes();
			for (int i = 0; i < listOfPickUps.Count; ++i) {
				float t = 0.0f;
				Vector3 pickupPos = listOfPickUps[i].transform.position;
				if (listOfSplineData[j].spline.GetClosestPoint(pickupPos, 5.0f, 20.0f, out t)) {
					Vector3 splinePos = listOfSplineData[j].spline.GetPositionOnSpline(t);
					Vector3 splinePerp = listOfSplineData[j].spline.GetOrientationOnSpline(t) * Vector3.forward;
					Vector3 splineToPickup = splinePos - pickupPos;
					Vector3 cross = Vector3.Cross(splineToPickup, splinePerp);
					float u = 0.0f;
					if (cross.y > 0.0f) {
						u = cross.magnitude;
					} else {
						u = -cross.magnitude;
					}

					if (listOfSplineData[j].spline.GetScaleOnSpline(t).x > Mathf.Abs(u)) {
						PickupData newPickupData = new PickupData();
						newPickupData.pickup = listOfPickUps[i];
						newPickupData.splineT = t;
						newPickupData.splineU = u;
						listOfSplineData[j].pickupList.Add(newPickupData);
					}
				}
			}

			listOfSplineData[j].pickupList.Sort((PickupData p1, PickupData p2) => {
				return p1.splineT.CompareTo(p2.splineT);
			});


		}
	}
	
	///<summary>
	/// SortPaidRaceBooster - Helps Sort the paid Booster
	///</summary>
	public void SortPaidRaceBooster(){

		for (int j = 0; j < listOfSplineData.Count; ++j) { 
			for (int i = 0; i < listOfPaidBoosters.Count; ++i) {
				float t = 0.0f;
				Vector3 pickupPos = listOfPaidBoosters[i].transform.position;
				if (listOfSplineData[j].spline.GetClosestPoint(pickupPos, 5.0f, 20.0f, out t)) {
					Vector3 splinePos = listOfSplineData[j].spline.GetPositionOnSpline(t);
					Vector3 splinePerp = listOfSplineData[j].spline.GetOrientationOnSpline(t) * Vector3.forward;
					Vector3 splineToPickup = splinePos - pickupPos;
					Vector3 cross = Vector3.Cross(splineToPickup, splinePerp);
					float u = 0.0f;
					if (cross.y > 0.0f) {
						u = cross.magnitude;
					} else {
						u = -cross.magnitude;
					}

					if (listOfSplineData[j].spline.GetScaleOnSpline(t).x > Mathf.Abs(u)) {
						RaceBoostData newPickupData = new RaceBoostData();
						newPickupData.booster = listOfPaidBoosters[i];
						newPickupData.splineT = t;
						newPickupData.splineU = u;
						listOfSplineData[j].paidBoosterList.Add(newPickupData);
					}
				}
			}
			if(listOfSplineData[j].paidBoosterList.Count > 1){
			    listOfSplineData[j].paidBoosterList.Sort((RaceBoostData r1, RaceBoostData r2) => {
				    return r1.splineT.CompareTo(r2.splineT);
			    });
			}
		}
	}
	
	/// <summary>
	/// findNextClosestPickUp
	/// This function finds the next closest race pickup in "T", which is the number between 0 and 1 denoting from start and finish.
	/// Therefore, we have to match the splineData with the same spline as the one we are asking about and then search those pickups.
	/// We take into account the right offset of the option.
	/// </summary>
	/// <param name="racerPosition"></param>
	/// <param name="racerU"></param>
	/// <param name="ourSpline"></param>
	/// <param name="currentT"></param>
	/// <param name="outPickup"></param>
	/// <returns></returns> 
	public bool FindNextClosestPickUp(Vector3 racerPosition, float racerU, Spline ourSpline, float currentT, out PickupData outPickup)
	{
		// Loop over all the splines we have
		for (int splineIndex = 0; splineIndex < listOfSplineData.Count; ++splineIndex) {
			Spline spline = listOfSplineData[splineIndex].spline;
			// Check to see if this spline matches our target spline
			if (spline == ourSpline) {
				
				float outT = currentT;
				int returnIndex = -1;
				float minDistance = 9999.0f;
				// Loop though all pickups for this spline
				for (int pickupIndex = 0; pickupIndex < listOfSplineData[splineIndex].pickupList.Count; ++pickupIndex) {
					// Ignore anything that isn't visible.
					RacePickup pickup = listOfSplineData[splineIndex].pickupList[pickupIndex].pickup;
					if (!pickup.m_visible || pickup.isAIPickingUp) {
						continue;
					}
					
					// Check to see if the pickup is in front of the racer
					float pickupT = listOfSplineData[splineIndex].pickupList[pickupIndex].splineT;
					if (pickupT > currentT) {
						pickupT *= spline.Length;
						pickupT -= 10.0f * listOfSplineData[splineIndex].pickupList[pickupIndex].splineU;
						outT = currentT * spline.Length - (10.0f * racerU);
						float dist = pickupT - outT;
						if (Mathf.Abs(dist) < 50.0f && dist < minDistance) {
							minDistance = dist;
							returnIndex = pickupIndex;
						}
					}
				}
				
				if (returnIndex != -1) {
					PickupData pickupData = listOfSplineData[splineIndex].pickupList[returnIndex];
					pickupData.pickup.isAIPickingUp = true;
					outPickup = pickupData;
					return true;
				}
				
				outPickup = null;
				return false;
			}
		}

		outPickup = null;
		return false;
	}
	
	public bool FindNextClosestPaidBooster(Vector3 racerPosition, float racerU, Spline ourSpline, float currentT, out RaceBoostData outBooster)
	{
		// Loop over all the splines we have
		for (int splineIndex = 0; splineIndex < listOfSplineData.Count; ++splineIndex) {
			Spline spline = listOfSplineData[splineIndex].spline;
			
			
			// Check to see if this is our target spline
			if (spline == ourSpline) {
				
				float outT = currentT;
				
				// Loop though all boosters for this spline
				for (int pickupIndex = 0; pickupIndex < listOfSplineData[splineIndex].paidBoosterList.Count; ++pickupIndex) {
					// Check to see if the booster is in front of the racer
					float pickupT = listOfSplineData[splineIndex].paidBoosterList[pickupIndex].splineT;
					if (pickupT > currentT) {
						pickupT *= spline.Length;
						pickupT += listOfSplineData[splineIndex].paidBoosterList[pickupIndex].splineU;
						outT = (currentT * spline.Length) + racerU;
						float dist = pickupT - outT;

						if (Mathf.Abs(dist) < 100.0f) {

							outBooster =  listOfSplineData[splineIndex].paidBoosterList[pickupIndex];
							return true;
						}
					}
				}
			}
		}
		
		outBooster = null;
		return false;
		
	}

	
	public void EnableRaceBoosters(bool activate)
	{
		foreach(RaceBoosterPaid boosters in listOfPaidBoosters){
			boosters.EnablePaidRaceBooster(activate);
		}
	}

}
