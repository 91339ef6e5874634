/*
 * Singleton finite state machine that chooses which sibling camera component drives the camera
 * each frame. OnStart registers enter, exec and exit callbacks taken from the FollowVehicle,
 * PrecipiceCam, GarageCam and FinishCam components on this object, plus a logging void state, then
 * selects VoidState. On level start it resolves the player's vehicle id, keeps the matching
 * per-vehicle camera setup, gives the player's controller a reference to itself and applies setup
 * 0. Later calls switch states for precipice shots, the back camera and level end. Back-camera and
 * setup changes push offsets and field-of-view values into FollowVehicle.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using DALTETEC.Math;
using DALTETEC.Core;
using DALTETEC.Core.FSM;

public class GameCamera : FiniteStateMachine {
  public enum States {
    VoidState = -1,
    FollowVehicle,
    PrecipiceCam,
    GarageCam,
    FinishCam
  }

  /// <summary>
  /// Passed unchanged by StartShake through the "StartCamShake" message to whichever component on
  /// this object handles it.
  /// </summary>
  public class ShakeData {
    public float time;
    public float duration;
    public float intensity;
    public bool progressive;
    public ShakeData(float _time, float _duration, float _intensity, bool _progressive) {
      time = _time;
      duration = _duration;
      intensity = _intensity;
      progressive = _progressive;
    }
  }

  [Serializable] 
  public class CamSetup {
    public string vehicleID;
    public Vector3 sourceOffset;
    public Vector3 targetOffset;
    public float fovBase;
    public float fovSpeedMult;
  }

  public CamSetup backCamSetup;
  /// <summary>
  /// Rebuilt each level from vehicleCamSetupList, and holds at most one entry: the first setup
  /// whose vehicleID matches the current vehicle.
  /// </summary>
  protected List<CamSetup> camSetupList;
  public List<CamSetup> vehicleCamSetupList;

  protected int currentCam = 0;

  protected bool backCamOn = false;

  /// <summary>
  /// Reset to -1 at level start. Because of the 10-second gap, the first precipice shot needs a
  /// master TotalTime above 9.
  /// </summary>
  protected float lastPrecipiceCamTime = 0;

  protected RR_GameManager gameManager;

  // Static

  protected static GameCamera instance = null;

  public static GameCamera Instance {
    get {
      return instance;
    }
  }

  public bool BackCamOn {
    get {
      return backCamOn;
    }
  }

  public int CurrentCam {
    get {
      return currentCam;
    }
  }

  public void StartShake(ShakeData shakeData) {
    // SendMessage uses Unity's default options here, which log an error when no component handles
    // the message.
    gameObject.SendMessage("StartCamShake", shakeData);
  }

  public void OnStart() {
    // States are keyed by the enum's int values. Every GetComponent call needs that component on
    // this object, or the line throws.
    fsmObject.AddState((int)States.VoidState, OnVoidEnter, OnVoidExec, OnVoidExit);
    fsmObject.AddState((int)States.FollowVehicle, gameObject.GetComponent<FollowVehicle>().OnFollowVehicleEnter, gameObject.GetComponent<FollowVehicle>().OnFollowVehicleExec, gameObject.GetComponent<FollowVehicle>().OnFollowVehicleExit);
    fsmObject.AddState((int)States.PrecipiceCam, gameObject.GetComponent<PrecipiceCam>().PrecipiceCamEnter, gameObject.GetComponent<PrecipiceCam>().PrecipiceCamExec, gameObject.GetComponent<PrecipiceCam>().PrecipiceCamExit);
    fsmObject.AddState((int)States.GarageCam, gameObject.GetComponent<GarageCam>().OnGarageCamEnter, gameObject.GetComponent<GarageCam>().OnGarageCamExec, gameObject.GetComponent<GarageCam>().OnGarageCamExit);
    fsmObject.AddState((int)States.FinishCam, gameObject.GetComponent<FinishCam>().FinishCamEnter, gameObject.GetComponent<FinishCam>().FinishCamExec, gameObject.GetComponent<FinishCam>().FinishCamExit);

    // VoidState's exec does nothing, so the camera stays put until another call selects a state.
    State = (int)States.VoidState;
  }

  private void OnLevelStarted() {
    Debug.Log("GameCamera OnLevelStarted");
    gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<RR_GameManager>();
    
    OnStart();

    currentCam = 0;
    lastPrecipiceCamTime = -1;

    camSetupList = new List<CamSetup>();

    // In special championship mode the vehicle comes from the static table indexed by championship
    // level. Otherwise it is the player's chosen vehicle.
    string vehicleId = gameManager.GetVehicleStringId(gameManager.persistentData.SpecialChampionshipMode ? RR_GameManager.PlayerPersistentData.specialChampionshipVehicles[gameManager.persistentData.LevelSpecialChampionship] : gameManager.persistentData.Vehicle);

    for(int i = 0; i < vehicleCamSetupList.Count; ++i) {
      // camSetupList must receive an entry here, because ChangeCamSetup(currentCam) below indexes
      // it at 0.
      if(vehicleCamSetupList[i].vehicleID.Equals(vehicleId)) {
        camSetupList.Add(vehicleCamSetupList[i]);
        break;
      }
    }

    GameObject player = GameObject.FindGameObjectWithTag("Player");
    // Players whose object name contains "quad" use QuadPlayerController. All others use
    // VehiclePhysics, and both kinds receive this camera as cameraFSM.
    if(player.name.Contains("quad")) {
      player.GetComponentInChildren<QuadPlayerController>().cameraFSM = this;
    }else {
      player.GetComponentInChildren<VehiclePhysics>().cameraFSM = this;
    }
    

    ChangeCamSetup(currentCam);

    gameObject.GetComponent<FollowVehicle>().Init();

    backCamOn = false;
    
    manualUpdate = true;
  }

  private void OnGarageStarted() {
    OnStart();
    manualUpdate = true;
    
    State = (int)States.VoidState;
  }

  private void OnBackToFollowCamera() {
    State = (int)States.FollowVehicle;
  }

  private void Awake() {
    // Awake sets the singleton and OnDestroy clears it, so the asserts catch a second live
    // GameCamera.
    Asserts.Assert(null == instance);
    instance = this;
  }

  /// <summary>
  /// A negative argument steps to the next setup and wraps at the list's end. With one setup, 0
  /// becomes 1 and then wraps back to 0. A non-negative argument is used as given, without a range
  /// check.
  /// </summary>
  public void ChangeCamSetup(int wantedCam = -1) {
    if(wantedCam >= 0) {
      currentCam = wantedCam;
    }else {
      currentCam++;
      if(currentCam >= camSetupList.Count) {
        currentCam = 0;
      }
    }
    float time = TimeManager.Instance.MasterSource.TotalTime;
    FollowVehicle followVehicle = gameObject.GetComponent<FollowVehicle>();
    followVehicle.SetupCamInterp(camSetupList[currentCam].sourceOffset, camSetupList[currentCam].targetOffset, time, 0);
    followVehicle.fovBase = camSetupList[currentCam].fovBase;
    followVehicle.fovSpeedMult = camSetupList[currentCam].fovSpeedMult;
  }

  public void StartBackCam() {
    // currentCam is left unchanged, so EndBackCam can reapply the setup that was active before.
    backCamOn = true;

    float time = TimeManager.Instance.MasterSource.TotalTime;
    FollowVehicle followVehicle = gameObject.GetComponent<FollowVehicle>();
    followVehicle.SetupCamInterp(backCamSetup.sourceOffset, backCamSetup.targetOffset, time, 0);
    followVehicle.fovBase = backCamSetup.fovBase;
    followVehicle.fovSpeedMult = backCamSetup.fovSpeedMult;
  }

  public void EndBackCam() {
    backCamOn = false;

    ChangeCamSetup(currentCam);
  }

  public void OnPrecipiceSpecialCam(List<GameObject> camPosList) {
    
    float seconds = TimeManager.Instance.MasterSource.TotalTime;

    // Enforces a 10-second cooldown on master time. If the last shot was at 30, a call at 38 is
    // ignored and one at 40.5 starts the shot.
    if( (seconds - lastPrecipiceCamTime) > 10 ) {
      gameObject.GetComponent<PrecipiceCam>().SetCamPosList(camPosList);
      
      State = (int)States.PrecipiceCam;
      
      lastPrecipiceCamTime = seconds;  
    }
  }

  public void OnPrecipiceSpecialCamExit() {
    // The state is only set when the camera is not already following.
    if(State != (int)States.FollowVehicle) {
      State = (int)States.FollowVehicle;
    }
  }

  private void OnLevelEnd() {
    // The back camera is ended first, so FollowVehicle has the normal setup's offsets again before
    // FinishCam takes over.
    if(backCamOn) {
      EndBackCam();
    }
    State = (int)States.FinishCam;
  }

  private void OnDestroy() {
    Asserts.Assert(this == instance);
    instance = null;
  }

  // State machines
  private void OnVoidEnter(FiniteStateMachine.FSMObject self, float time) {
    Debug.Log("Camera OnVoidEnter");
  }

  private void OnVoidExec(FiniteStateMachine.FSMObject self, float time) {}

  private void OnVoidExit(FiniteStateMachine.FSMObject self, float time) {
    Debug.Log("Camera OnVoidExit");
  }
}
