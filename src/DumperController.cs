/*
 * Points this part at a spot offset from a wheel and can stretch it along local z to span the gap.
 * The VehiclePhysics used is the first one found among its grandparent's children. FixedUpdate
 * waits until that physics reports Initialized, runs Init once, and then aims the part on every
 * physics step.
 */
using UnityEngine;

public class DumperController : MonoBehaviour {
	
	public bool withScale = false;

	public Transform wheelRef;
	public Vector3 offset;
	public Vector3 upVector = new Vector3(0,1,0);
	protected float stayDist;

	protected VehiclePhysics vehiclePhysics;
	protected bool initialized;

	// Use this for initialization
	void Start () {
        initialized = false;
        var parent = transform.parent.transform.parent;
        for (int i = 0; i < parent.childCount; i++)
        {
            this.vehiclePhysics = parent.GetChild(i).GetComponent<VehiclePhysics>();
            if (this.vehiclePhysics != null)
                break;
        }
	}
	
	void Init() {
		if(withScale) {
			this.vehiclePhysics.ForceUpdateGraphics();
			this.wheelRef.rotation = this.vehiclePhysics.transform.rotation;
			var pos0 = this.wheelRef.TransformPoint(offset);
			// Rest length for the stretch, measured once in the initial pose.
			stayDist = (pos0 - this.transform.position).magnitude;
		}
	}

	// Update is called once per frame
	void FixedUpdate () {
		if(!initialized) {
			if(this.vehiclePhysics.Initialized) {
				Init();
				initialized = true;
			}
			return;
		}

		var rot0 = this.wheelRef.rotation;
		// The wheel is turned to the car body's orientation so the offset ignores wheel spin; its
		// rotation is restored at the end.
		this.wheelRef.rotation = this.vehiclePhysics.transform.rotation;

		var pos0 = this.wheelRef.TransformPoint(offset);
		
		this.transform.LookAt(pos0, this.upVector);

		if(withScale) {
			var dist = (pos0 - this.transform.position).magnitude;
			// With stayDist 0.5 and a current gap of 0.6, the z scale is 1.2.
			var scale = dist / stayDist;
			this.transform.localScale = new Vector3(1, 1, scale);
		}

		this.wheelRef.rotation = rot0;
	}

	public Transform debugTr;
}
