/*
 * Drives the garage camera that frames one of four vehicle placeholders found under the level
 * root. Start adds a CameraOrbit component with fixed limits and disables it. Init then fills
 * per-slot target offsets and fields of view, stores a look-at rotation for each placeholder,
 * starts orbiting the chosen one and switches GameCamera to GarageCam. OnChangeVehicle freezes the
 * orbit and records the current pose. The GarageCam exec callback then blends rotation, position
 * and a field-of-view bump over about 0.38 seconds before orbiting the new placeholder. HasDone
 * reports whether that blend has finished.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GarageCam : MonoBehaviour {
  /// <summary>
  /// Created by Start rather than set in the inspector. Init and OnChangeVehicle both need Start to
  /// have run first.
  /// </summary>
  [NonSerialized]
  public CameraOrbit camOrbit;

  protected List<Vector3> targetOffsets;
  protected List<float> fieldOfViews;
  protected List<GameObject> vehiclesPlaceholders;
  protected List<Quaternion> camRotations;

  protected Vector3 camPos;
  protected Quaternion camRot;
  protected Quaternion camRotTo;
  
  protected int vehicleId;
  /// <summary>
  /// False while a vehicle switch is blending, and true once the camera is orbiting.
  /// </summary>
  protected bool hasDone = true;

  /// <summary>
  /// The camera height at Start. Each vehicle switch moves the camera to (0, camY, 0).
  /// </summary>
  protected float camY;

  /// <summary>
  /// Master time at which the current switch began, or -1 when no switch has started.
  /// </summary>
  protected float startChangeVehicleTimer = -1;
  
  public Vector3 camPrevPivotOffset = Vector3.zero;
  public Vector3 camPrevTargetOffset = Vector3.zero;
  
  public Vector3 camNextPivotOffset = Vector3.zero;
  public Vector3 camNextTargetOffset = Vector3.zero;
  
  public Vector3 camPosBeforeChange = Vector3.zero;
  public Transform fakeTarget;
  
  protected Garage garage;


  void Start () {
    hasDone = false;
    startChangeVehicleTimer = -1;
    camY = transform.position.y;
    camOrbit = gameObject.AddComponent<CameraOrbit>();
    
    camOrbit.pivotOffset = new Vector3(0, 0, 0);
    camOrbit.targetOffset = new Vector3(0, 1, 0);
    camOrbit.sourceOffset = new Vector3(0, 0, 0);
    
    camOrbit.minAngle = new Vector2(-30, -15);
    camOrbit.maxAngle = new Vector2(30, 1);
    camOrbit.minDistance = 1f;
    camOrbit.maxDistance = 15f;
    camOrbit.damping = 0.8f;
    camOrbit.dragScale = new Vector2(.2f, .2f);
    camOrbit.angularVelocityMultiplier = 0.035f;
    camOrbit.maxAngularVelocity = 25f;
    camOrbit.limits = CameraOrbit.Limits.LimitOnY;
    camOrbit.screenArea = new Rect(0,0,Screen.width, Screen.height);
    // The drag area leaves out the bottom 140 pixels of the screen.
    camOrbit.dragArea = new Rect(0,0,Screen.width, Screen.height - 140);
    camOrbit.enabled = false;
    
    garage = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<Garage>();
  }
  
  void OnDestroy() {
    if( fakeTarget != null ) {
      Destroy(fakeTarget.gameObject);
    }    
  }
  
  /// <summary>
  /// vehicleId must be 0 to 3, because each list below has four entries.
  /// </summary>
  public void Init(int _vehicleId) {
    vehicleId = _vehicleId;
    
    vehiclesPlaceholders = new List<GameObject>();
    vehiclesPlaceholders.Add( LevelRoot.Instance.transform.Find("vehiclePlaceholder0").gameObject );
    vehiclesPlaceholders.Add( LevelRoot.Instance.transform.Find("vehiclePlaceholder1").gameObject );
    vehiclesPlaceholders.Add( LevelRoot.Instance.transform.Find("vehiclePlaceholder2").gameObject );
    vehiclesPlaceholders.Add( LevelRoot.Instance.transform.Find("vehiclePlaceholder3").gameObject );
    
    targetOffsets = new List<Vector3>();
    targetOffsets.Add(new Vector3(0, 1, 0));
  	// Slot 1 aims 1.65 up instead of 1 and, below, gets a 50-degree field of view instead of 40.
  	targetOffsets.Add(new Vector3(0, 1.65f, 0));
  	targetOffsets.Add(new Vector3(0, 1, 0));
	  targetOffsets.Add(new Vector3(0, 1, 0));
    
    fieldOfViews = new List<float>();
    fieldOfViews.Add(40);
    fieldOfViews.Add(50);
    fieldOfViews.Add(40);
    fieldOfViews.Add(40);
    
    camOrbit.targetOffset = targetOffsets[vehicleId];
    
    hasDone = true;
    startChangeVehicleTimer = -1;
    
    camRotations = new List<Quaternion>();
    // Each rotation is found by aiming the camera from where it stands during Init, so all four
    // depend on that one position. This loop leaves the camera facing the last placeholder until
    // the next line resets it.
    for(int i = 0; i < vehiclesPlaceholders.Count; ++i) {
      camera.transform.LookAt(vehiclesPlaceholders[i].transform.position + targetOffsets[i]);
      camRotations.Add(transform.rotation);
    }
    camRot = camRotations[vehicleId];
    gameObject.camera.transform.rotation = camRot;
    
    camPos = gameObject.camera.transform.position;
    
    camOrbit.target = vehiclesPlaceholders[vehicleId].transform;
    camera.transform.LookAt(camOrbit.target);
    SetupOrbitCam();
    
    GameCamera.Instance.State = (int)GameCamera.States.GarageCam;
  }
  
  private void SetupOrbitCam() {
    // Setup Orbit
   	Vector3 diff = vehiclesPlaceholders[vehicleId].transform.InverseTransformPoint(gameObject.camera.transform.position);
    camOrbit.ResetSourceOffset(diff);
    
    float distance = diff.magnitude;
    // A camera standing exactly on the placeholder gives zero distance and an invalid direction.
    Vector3 direction = diff / distance;
    Quaternion rotation = Quaternion.FromToRotation(Vector3.forward, direction);
    Vector3 angles = rotation.eulerAngles;
    float angleX = angles.x;
    float angleY = angles.y;
    // eulerAngles come back in the range 0 to 360. Wrapping to -180 to 180 turns, for example, 350
    // into -10, which fits the orbit limits of -30..30 and -15..1.
    if( angleX > 180 ) {
      angleX = angleX - 360;
    }
    if( angleX < -180 ) {
      angleX = angleX + 360;
    }
    if( angleY > 180 ) {
      angleY = angleY - 360;
    }
    if( angleY < -180 ) {
      angleY = angleY + 360;
    }
    camOrbit.enabled = true;
    // The orbit first snaps to the current pose so the view does not jump. It then eases 0.8 units
    // closer and 1.5 degrees further on each angle.
    camOrbit.InterpolateImmediateTo(distance, angleX, angleY);
        
    camOrbit.InterpolateTo(distance-0.8f, angleX + 1.5f, angleY + 1.5f, 1);
  }
  
  public bool HasDone() {
    return hasDone;
  }
  
  public void OnChangeVehicle(int _vehicleId) {
    vehicleId = _vehicleId;
    
    startChangeVehicleTimer = TimeManager.Instance.MasterSource.TotalTime;
    
    hasDone = false;
  
    camPos = gameObject.camera.transform.position;
    camRot = gameObject.camera.transform.rotation;
    // The target rotation is taken from the list Init built, so Init must have run first.
    camRotTo = camRotations[vehicleId];
    
    camOrbit.ResetDragging();
    // The orbit is disabled so that drag input does not fight the scripted blend in
    // OnGarageCamExec.
    camOrbit.enabled = false;
  }
  
  // State machines
  public void OnGarageCamEnter(FiniteStateMachine.FSMObject self, float time) {
    gameObject.camera.fieldOfView = fieldOfViews[vehicleId];
  }

  public void OnGarageCamExec(FiniteStateMachine.FSMObject self, float time) {
    // Cambio automovil
    if(!hasDone) {
      // factor goes from 0 to 1 over 1/2.65 ≈ 0.377 seconds of state time. For example, 0.2 s into
      // the switch gives 0.53.
      float factor = (time - startChangeVehicleTimer) * 2.65f;
      if(factor > 1) {
        // At the end the camera snaps to the target pose, re-enables the orbit and rebuilds it.
        // The blend lines below still run once more with factor 1.
        factor = 1;
        hasDone = true;
        camOrbit.enabled = true;
        camOrbit.target = vehiclesPlaceholders[vehicleId].transform;
        camOrbit.targetOffset = targetOffsets[vehicleId];
        
        gameObject.camera.transform.rotation = camRotTo;
        gameObject.camera.transform.position = new Vector3(0, camY, 0);
        SetupOrbitCam();

      }
      // A tent curve that rises from 0 to 1 at the midpoint and falls back to 0. For slot 0 the
      // field of view peaks at 40 + 8 = 48, and a factor of 0.53 gives a fovFactor of 0.94.
      float fovFactor = (factor < 0.5f) ? factor / 0.5f : 1 - ((factor - 0.5f) / 0.5f);
      gameObject.camera.fieldOfView = fieldOfViews[vehicleId] + 8 * fovFactor;
      gameObject.camera.transform.rotation = Quaternion.Slerp(camRot, camRotTo, factor);
      // Vector3.Slerp treats both positions as directions from the world origin and blends angle
      // and length, so the camera moves along an arc rather than a straight line.
      gameObject.camera.transform.position = Vector3.Slerp(camPos, new Vector3(0, camY, 0), factor);
    }
  }

  public void OnGarageCamExit(FiniteStateMachine.FSMObject self, float time) {
    Debug.Log("OnGarageCamExit");
  }

  public void ChangeVehicle() {
  }
  
  public void StartVehicleChanged() {
  }
  
  public void EndVehicleChanged() {
  }

}
