/*
 * Keeps a back dumper aimed at the midpoint between two wheel reference points on every physics
 * step. Start takes the rigidbody of the first child of the grandparent that has a VehiclePhysics
 * component.
 */
using UnityEngine;
using DALTETEC;

public class QuadBackDumperController : MonoBehaviour
{
    public Transform wheelRefRight;
    public Transform wheelRefLeft;

    protected Rigidbody rb;

	// Use this for initialization
	void Start () 
    {
        Transform parent = transform.parent.transform.parent;
        for (int i = 0; i < parent.childCount; i ++) 
        {
            VehiclePhysics tmpVP = parent.GetChild(i).GetComponent<VehiclePhysics>();
            if (tmpVP != null)
            {
                // rb stays null when no such child exists.
                rb = tmpVP.gameObject.rigidbody;
                break;
            }
        }
	}
	
	void FixedUpdate () 
    {
        Vector3 wheelPos = (wheelRefRight.position + wheelRefLeft.position) * 0.5f;
        Vector3 axisWheel = wheelRefRight.position - wheelRefLeft.position;

        // Up is perpendicular to the parent's forward and the left-to-right wheel axis, so the
        // dumper rolls with the axle's tilt.
        Vector3 up = Vector3.Cross(transform.parent.forward, axisWheel);
        transform.LookAt(wheelPos, up);
	}

}
