/*
 * Puts a car back on the track after it has stayed upside down, driven the wrong way, left the
 * track, or stalled while throttled for too long, and at once when the player presses R. Update
 * runs timers for each condition, where -1 means not running, and any expired timer calls
 * StartRestoring, which records the first request time. A pending restore moves an opponent at
 * once; the player instead gets a fade-out, and after half a second a fade-in along with the move.
 * StartRestoreOnTrack looks for ground near the last known track position and resets the car's
 * body, inputs and wheels there. Nothing runs until OnStartRace or after EndTrackPassed.
 */
using System;
using UnityEngine;
using DALTETEC.Core;
using DALTETEC.Math;


public class RestorerOnTrackController : MonoBehaviour {

	  protected RR_Interface interfaces;
      protected VehicleTrackData vehicleTrackData;
      protected VehiclePhysics vehiclePhysics;
      protected float outOfTrackTime; // In seconds.
      protected float upTime; // In seconds.
      protected float wrongWayTime; // In seconds.
      protected float lowSpeedTime; // In seconds.
      protected bool throttled;
      protected float restoreTime; // In seconds.
      protected bool isOpponent;
	  protected float startFadeOutTime;
      /// <summary>
      /// Track position from the last frame the car was on a track token; restores search from here
      /// and may step it backwards.
      /// </summary>
      protected float prevTrackPos;

	  protected bool raceStarted;
	protected bool raceFinished;

      /// <summary>
      /// Evaluates the track point and tangent at trackPos and lateral offset trasv on the car's
      /// branch, then casts a ray down from 500 units above for 1000 units, ignoring the Ignore
      /// Raycast layer. It succeeds only if the hit object's name contains ground, and then gives a
      /// point 1 unit above the hit.
      /// </summary>
      protected bool GetRestoreTrackPosition(float trackPos, float trasv, 
                                             out DALTETECVector3 p, out DALTETECVector3 t, out Vector3 restorePos)
      {
         RacingManager.Instance.track.EvaluateAt( vehicleTrackData.TrackBranch, trackPos, 
                 trasv,
				 vehicleTrackData.branchesMask,
                 out p, out t ); 
         
         RaycastHit hit;
         Physics.Raycast((Vector3)(p + DALTETECVector3.up * 500), 
                              (Vector3)(DALTETECVector3.down), 
                              out hit, 1000, ~(1 << LayerMask.NameToLayer("Ignore Raycast")));

         restorePos = new Vector3();
         
         if (hit.collider != null && hit.collider.gameObject.name.Contains("ground"))
         {
            restorePos = hit.point + Vector3.up * 1;
            return(true);
         }

         return(false);
      }

      protected void StartRestoreOnTrack() {
         DALTETECVector3 p, t;
         t = new DALTETECVector3();
         Vector3 restorePos = new Vector3();

         // Lateral offsets tried in order: centre line, then one side, then the other.
         float[] offsets = { 0.0f, -0.5f, 0.5f};
         bool getPos = false;

         while (!getPos) {
            for (int i=0; i <offsets.Length; ++i) {
               // For one offset, the spots 20, 15, 10 and 5 units ahead and the saved position
               // itself must all be ground; the chain stops at the first miss, and on success
               // restorePos and t come from the last check at prevTrackPos.
               getPos = GetRestoreTrackPosition(prevTrackPos + 20, offsets[i], out p, out t, out restorePos);
               if (getPos)
                  getPos = GetRestoreTrackPosition(prevTrackPos + 15, offsets[i], out p, out t, out restorePos);
               if (getPos)
                  getPos = GetRestoreTrackPosition(prevTrackPos + 10, offsets[i], out p, out t, out restorePos);
               if (getPos)
                  getPos = GetRestoreTrackPosition(prevTrackPos + 5, offsets[i], out p, out t, out restorePos);
               if (getPos)
                  getPos = GetRestoreTrackPosition(prevTrackPos, offsets[i], out p, out t, out restorePos);

               if (getPos)
                  break;
            }

            // If no offset passes, the search moves 10 units back along the track and repeats, and
            // keeps repeating until a spot is found.
            if (!getPos) {
               prevTrackPos -= 10;
            }
         }

         vehiclePhysics.rigidbody.position = restorePos;
         // The car faces along the track tangent and is stopped fully before inputs and wheels are
         // reset.
         vehiclePhysics.rigidbody.rotation = Quaternion.LookRotation((Vector3)t);
         vehiclePhysics.rigidbody.velocity = new Vector3();
         vehiclePhysics.rigidbody.angularVelocity = new Vector3();

         vehiclePhysics.ResetInputs();
         
         vehiclePhysics.resetWheels();

		 vehiclePhysics.DynamicStart = 90;
		
		 // Clearing restoreTime ends the pending request, and clearing throttled means the stall
		 // check needs full throttle again before it can restart.
		 restoreTime = -1;
		
		 throttled = false;
		
		gameObject.SendMessage("RestoredOnTrack", SendMessageOptions.DontRequireReceiver);
      }

      void Start() {
         vehicleTrackData = GetComponent<VehicleTrackData>();
         vehiclePhysics = GetComponent<VehiclePhysics>();
         outOfTrackTime = -1;
         upTime = -1;
         wrongWayTime = -1;
         lowSpeedTime = -1;
         throttled = false;
         restoreTime = -1;
		startFadeOutTime = -1;

		// Here the car root is the parent, unlike the wheel graphics which use the grandparent of
		// the wheel.
		isOpponent = !transform.parent.gameObject.CompareTag("Player");

		interfaces = GameObject.FindGameObjectWithTag("Interface").GetComponent<RR_Interface>();

		raceStarted = false;
		raceFinished = false;
				
		throttled = false;
      }

      /// <summary>
      /// Only the first request counts; later triggers do nothing until StartRestoreOnTrack clears
      /// restoreTime.
      /// </summary>
      void StartRestoring(float time) {
          if (restoreTime < 0) {
             restoreTime = time;
          }
      }

      void Update() {
		if (!raceStarted)
			return;

		if (raceFinished)
			return;

         float currTime = TimeManager.Instance.MasterSource.TotalTime;
         
         // Up-Side Down.
         if (Vector3.Dot(transform.up, Vector3.up) < 0.35f) {
             if (upTime < 0) {
                upTime = currTime;
             } else {
                 if (currTime - upTime > 2.5f) {
                     StartRestoring(currTime);
                 }
             }
         } else {
             upTime = -1;
         }

         // Wrong way.
         if (vehicleTrackData.Token != null) {
            // Driving against the current token's tangent for more than 3 seconds asks for a
            // restore; this is only checked while on a token.
            if (Vector3.Dot(transform.forward, vehicleTrackData.TokenTangent) < 0f) {
                if (wrongWayTime < 0) {
                   wrongWayTime = currTime;
                } else {
                   if (currTime - wrongWayTime > 3) {
                      StartRestoring(currTime);
                   }
                }
            } else {
                wrongWayTime = -1;
            }
         }   
         // Manual restore.
         if(!isOpponent && Input.GetKeyDown(KeyCode.R)){
			 StartRestoreOnTrack();
		 }
		 
         // Out-of-track.
         if (vehicleTrackData.Token == null) {
            if (!isOpponent) {
               // Player-only camera shake while off track, scaled to a tenth of the speed; it
               // fires only from speed 10 upwards, where the strength reaches 1.
               float shakeStrength = Mathf.Abs(vehiclePhysics.Speed * 0.1F);
               if (shakeStrength >= 1.0f) {
                   GameCamera.ShakeData shakeData = 
                      new GameCamera.ShakeData(TimeManager.Instance.MasterSource.TotalTime, 1.0f, shakeStrength, true );
                   GameCamera.Instance.StartShake(shakeData);
               }
            }
            if (outOfTrackTime < 0 ) {
                outOfTrackTime = currTime;
			}
            // Being off track for more than 3 seconds asks for a restore.
            if (currTime - outOfTrackTime > 3) {
         	   StartRestoring(currTime);
			}
         } else {
            prevTrackPos = vehicleTrackData.TrackPosition;
			
            // While a player fade is running the off-track timer is kept even if the car is back
            // on a token; the fade code clears it when it restores.
            if (startFadeOutTime < 0) {
               outOfTrackTime = -1;
            }
         }

         // The stall check stays off until throttle has once reached full magnitude; after that,
         // speed below 2 for more than 4 seconds asks for a restore.
         throttled |= Mathf.Abs(vehiclePhysics.Engine.Throttle) >= 1F; // Threshold for starting the timer.
         bool lowSpeed = Mathf.Abs(vehiclePhysics.Speed) < 2 && throttled;  
         if (lowSpeed) {
            if (lowSpeedTime < 0) {
               lowSpeedTime = currTime;
            } else {
               if (currTime - lowSpeedTime > 4) {
                  StartRestoring(currTime);
               }
            }
         } else {
            lowSpeedTime = -1;
         }

	if (restoreTime > 0) {
		if(isOpponent) {
			StartRestoreOnTrack();
		} else{
			// First pass starts a 0.4 second fade-out; once 0.5 seconds have passed the screen
			// fades back in and the car is moved, hidden behind the fade.
			if (startFadeOutTime< 0) {
				startFadeOutTime = currTime;
				interfaces.StartFadeOut(0.4f);
			} else if (currTime - startFadeOutTime >= 0.5f)
			{
				interfaces.StartFadeIn(0.4f);
				startFadeOutTime = -1;
				outOfTrackTime = -1;
				StartRestoreOnTrack();
			}
		}
	}
}
	void OnStartRace() {
		raceStarted = true;
		raceFinished = false;
	}

	void EndTrackPassed()
	{
		// Finishing the track stops all checks, so a finished car is never moved.
		raceFinished = true;
	}
}
