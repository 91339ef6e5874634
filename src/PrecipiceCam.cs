/*
 * Camera state for a short side shot when the vehicle nears a precipice. On enter it saves
 * FollowVehicle's offsets, swings the camera source 55 degrees to a random side of the vehicle and
 * records the field of view. Each exec runs the normal follow logic and sets the rallenty from a
 * curve over one second of state time. It restores the saved offsets from 0.6 s and hands back to
 * FollowVehicle at 1 s. OnLevelStarted must run first so the rallenty manager and the player
 * chassis are found.
 */
using System.Collections.Generic;
using UnityEngine;

public class PrecipiceCam : MonoBehaviour {
  protected VehiclePhysics vehiclePhysics;

  protected RallentyManager rallentyManager;
  protected float rallentyZeroTimer = 0;

  protected float stateEnterTime;

  protected List<GameObject> camPosList = null;
  protected Vector3 targetOffset;
  protected Vector3 sourceOffset;
  protected Vector3 pivotOffset;

  protected bool camRestored = false;

  protected float rallentyValue = 1;

  protected float fieldOfView = 0;

  public void SetCamPosList(List<GameObject> _camPosList) {
    camPosList = _camPosList;
  }

  public void PrecipiceCamEnter(FiniteStateMachine.FSMObject self, float time) {
    Debug.Log("PrecipiceCamEnter");

    stateEnterTime = time;

    FollowVehicle followVehicle = gameObject.GetComponent<FollowVehicle>();

    targetOffset = followVehicle.targetOffset;
    sourceOffset = followVehicle.sourceOffset;
    pivotOffset = followVehicle.pivotOffset;

    float angleSide = 55;
    // The integer Range(0, 100) returns 0 to 99, so -55 is chosen for 51 to 99, which is 49
    // outcomes in 100.
    if(UnityEngine.Random.Range(0, 100) > 50) {
      angleSide = -55;
    }

    Quaternion angle = Quaternion.AngleAxis(angleSide, Vector3.up);

    // The new source is 1.1 times the current offset's length, along the vehicle's forward
    // direction rotated by the side angle. It is then lowered by 1.85.
    Vector3 newSource = (1.1f * sourceOffset.magnitude) * (angle * vehiclePhysics.transform.forward);

    followVehicle.SetupCamInterp(newSource + new Vector3(0, -1.85f, 0) , pivotOffset, time, 0.5f);

    rallentyValue = 1;

    rallentyZeroTimer = -1;
    camRestored = false;

    fieldOfView = gameObject.GetComponent<Camera>().fieldOfView;
  }

  public void PrecipiceCamExec(FiniteStateMachine.FSMObject self, float time) {
    if (TimeManager.Instance.MasterSource.IsPaused) 
      { return; }

    float d = time - stateEnterTime;
    if(d > 1) {
      d = 1;
    }

    // A tent curve over state time. At d 0.25 the value is 0.5, at d 0.5 it reaches 0 and is
    // clamped to 0.1, and at d 1 it is back to 1.
    float factor = (d < 0.5f) ? d / 0.5f : 1 - ((d - 0.5f) / 0.5f);

    float targetRV = 1 - factor;

    if(targetRV < 0.1f) {
      targetRV = 0.1f;
    }

    rallentyValue = Mathf.Clamp(targetRV, 0.1f, 1);

    // A new rallenty request is sent on every exec so the value follows the curve.
    rallentyManager.BeginRallenty(new RallentyManager.RallentyData(rallentyValue, -1));

    float targetFieldOfView = 60;
    // Uses the fixed timestep whatever the frame rate. A step of 0.02 closes 0.18 of the remaining
    // gap toward 60 degrees.
    float deltaTime = Time.fixedDeltaTime;

    FollowVehicle followVehicle = gameObject.GetComponent<FollowVehicle>();

    // The follow logic is reused so the camera keeps tracking the vehicle during the shot.
    followVehicle.OnFollowVehicleExec(self, time);

    if(!camRestored && d >= 0.6f) {
      camRestored = true;
      followVehicle.SetupCamInterp(sourceOffset, targetOffset, time, 0.5f);
    }

    if(d >= 1) {
      // Switching state runs PrecipiceCamExit, which stops the rallenty.
      GameCamera.Instance.State = (int)GameCamera.States.FollowVehicle;
      if(!camRestored) {
        followVehicle.SetupCamInterp(sourceOffset, targetOffset, time, 0.5f);
      }
    }

    fieldOfView = fieldOfView+(targetFieldOfView-fieldOfView)*deltaTime*9;
    gameObject.GetComponent<Camera>().fieldOfView = fieldOfView;
  }

  public void PrecipiceCamExit(FiniteStateMachine.FSMObject self, float time) {
    // Runs on every exit, including the timed hand-back, so the rallenty never outlives this
    // state.
    rallentyManager.StopRallenty();

    if(GameCamera.Instance.State != (int)GameCamera.States.FollowVehicle) {
      FollowVehicle followVehicle = gameObject.GetComponent<FollowVehicle>();

      if(!camRestored) {
        followVehicle.SetupCamInterp(sourceOffset, targetOffset, time, 0.5f);
      }
    }

  }

  private void OnLevelStarted() {
    rallentyManager = GameObject.FindGameObjectWithTag("SpecificGameManagers").GetComponent<RallentyManager>();
    vehiclePhysics = GameObject.FindGameObjectWithTag("Player").transform.Find("veh_chassis_rb").gameObject.GetComponent<VehiclePhysics>();
  }
}
