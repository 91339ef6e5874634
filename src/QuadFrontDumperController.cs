/*
 * Finds a VehiclePhysics among its grandparent's children in Start. FixedUpdate then waits until
 * that physics reports Initialized, forces its graphics update once and records the wheel's offset
 * from this object.
 */
using UnityEngine;
using DALTETEC.Math;

public class QuadFrontDumperController : MonoBehaviour
{
	public Transform chassisRef;
	public Transform wheelRef;
	
	protected Vector3 offset;
	protected bool initialized;
	
	// Vehicle physics
	protected VehiclePhysics vehiclePhysics;

	/////
	/// MonoBehaviour

	void Start()
	{
		initialized = false;

		// Search for physics
		Transform parent = transform.parent.transform.parent;
		// The first child that carries the component is used; if no child has one, vehiclePhysics
		// stays null.
		for (int i = 0; i < parent.childCount; i++)
		{
			vehiclePhysics = parent.GetChild(i).GetComponent<VehiclePhysics>();
			if (vehiclePhysics != null)
				break;
		}
	}

	void Init()
	{
		vehiclePhysics.ForceUpdateGraphics();
		
		offset = (wheelRef.position - transform.position);
	}

	void FixedUpdate()
	{
		if (!initialized)
		{
			if (vehiclePhysics.Initialized)
			{
				Init();
				initialized = true;
			}
			return;
		}
	}
}
