/*
 * Keeps this object at the average of the car's four wheel contact points, raised by offset and
 * tilted to the ground normal.
 */
using DALTETEC.Racing;
using DALTETEC.Math;
using UnityEngine;

public class PlacerOnGround : MonoBehaviour {

	protected VehiclePhysics vehiclePhysics;
	protected bool initialized;
	public float offset = 0.05f;

	void Awake()
	{
		this.initialized = false;
	}
	
	// Update is called once per frame
	void Update () {
		if(!this.initialized)
		{
			// The first Update only finds the VehiclePhysics among the grandparent's children;
			// placement starts on the next frame.
			this.vehiclePhysics = this.transform.parent.transform.parent.gameObject.GetComponentInChildren<VehiclePhysics>();
			this.initialized = true;
			return;
		}

		
		DALTETECVector3 avgPos = new DALTETECVector3(Vector3.zero);
		// The sum starts at world up, so the normal used is up plus the four contact normals,
		// normalized.
		Vector3 avgNorm = Vector3.up;
		
		ContactData contactData;
		int count = 0;
		for(int i=0; i<4; ++i)
		{
			contactData = vehiclePhysics.GetWheelContactProperties(i);
			if(contactData != null)
			{
				avgPos += contactData.Position;
				avgNorm += contactData.Normal;
				
				count++;
			}
		}
		if(count == 4)
		{
			avgNorm.Normalize();
			
			transform.position = avgPos / count;
			
			transform.position += new Vector3(0.0f, offset, 0.0f);
			
			Vector3 right = transform.parent.transform.right;
			
			// When the normal matches the parent's up, this forward points opposite the parent's
			// forward.
			transform.LookAt(transform.position + Vector3.Cross(avgNorm, right)*1.0f, avgNorm);
		}
	}
}
