/*
 * Callbacks for a finite-state-machine state. On entry, the camera's offset from the vehicle, a
 * starting yaw, FollowVehicle's targetOffset and the field of view are recorded. Each Exec first
 * lets FollowVehicle place the camera, then orbits the camera around the vehicle by rotating the
 * recorded offset about world up. It also draws the look target's z offset toward zero and narrows
 * the field of view toward 40. The result blends in from FollowVehicle's pose over the first half
 * second. vehiclePhysics is looked up at level start and is read by both Enter and Exec.
 */
using UnityEngine;

public class FinishCam : MonoBehaviour {

    protected VehiclePhysics vehiclePhysics;
    protected float stateEnterTime;
    protected Vector3 offset;
    protected Vector3 targetOffset;
    protected float rotY;
    protected Quaternion relativeQ;
    protected float fieldOfView;


    public void FinishCamEnter(FiniteStateMachine.FSMObject self, float time)
    {
        Debug.Log("FinishCamEnter");

        stateEnterTime = time;

        Quaternion q = Quaternion.FromToRotation(this.gameObject.transform.forward, vehiclePhysics.transform.forward);
        // The orbit starts at the yaw between the camera's forward and the vehicle's forward.
        rotY = q.eulerAngles.y;

        offset = this.gameObject.transform.position - vehiclePhysics.transform.position;
        // Vector3 is a struct, so shrinking this copy leaves FollowVehicle's own targetOffset
        // unchanged.
        targetOffset = this.gameObject.GetComponent<FollowVehicle>().targetOffset;

        relativeQ = this.gameObject.transform.rotation;
        fieldOfView = this.gameObject.GetComponent<Camera>().fieldOfView;

    }

    public void FinishCamExec(FiniteStateMachine.FSMObject self, float time)
    {
        FollowVehicle fv = this.gameObject.GetComponent<FollowVehicle>();
        fv.OnFollowVehicleExec(self, time);

        Quaternion initialQ = this.gameObject.transform.rotation;
        Vector3 initialPos = this.gameObject.transform.position;

        float finalFieldOfView = 40.0f;

        float dt = Time.fixedDeltaTime;

        // Adds 5 degrees per second of fixed timestep, whatever the actual call rate.
        rotY += dt * 5.0f;
        Quaternion rotation = Quaternion.AngleAxis(rotY, Vector3.up);

        // Each call keeps 90% of z, so the look target slides geometrically toward the vehicle's
        // height line.
        targetOffset.z *= 0.9f;
        Vector3 dir = rotation * offset;
        this.gameObject.transform.position = vehiclePhysics.transform.position + dir;
        
        this.gameObject.transform.LookAt( vehiclePhysics.transform.position + targetOffset );

        // Moves dt * 0.5 of the way from the field of view of the call before toward 40.
        fieldOfView += (finalFieldOfView - fieldOfView) * dt * 0.5f;
        // For example, starting at 60 with dt 0.02, the first call gives 60 + (−20)·0.01 = 59.8.
        this.gameObject.GetComponent<Camera>().fieldOfView = fieldOfView;

        // amount reaches 1 half a second after entry, after which the orbit pose fully replaces
        // the follow pose.
        float amount = (time - stateEnterTime) * 2.0f;
        if (amount > 1.0f) amount = 1.0f;
        // initialQ and initialPos hold the pose FollowVehicle produced in this call, so the blend
        // starts from following.
        this.gameObject.transform.rotation = Quaternion.Slerp( initialQ, this.gameObject.transform.rotation, amount);
        this.gameObject.transform.position = Vector3.Lerp( initialPos, this.gameObject.transform.position, amount);
    }

    public void FinishCamExit(FiniteStateMachine.FSMObject self, float time)
    {
    }

    private void OnLevelStarted()
    {
        vehiclePhysics = GameObject.FindGameObjectWithTag("Player").transform.Find("veh_chassis_rb").gameObject.GetComponent<VehiclePhysics>();
    }

}
