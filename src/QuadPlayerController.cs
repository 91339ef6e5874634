/*
 * Each physics step keeps this object at its Awake-time local offset from quadRef and matches
 * quadRef's rotation pitched -8 degrees about X. It then forces the optional camera state machine
 * to update.
 */
using UnityEngine;

public class QuadPlayerController : MonoBehaviour
{
	public FiniteStateMachine cameraFSM;
	public Transform quadRef;
	
	protected Vector3 offset;

	///////
	/// MonoBehaviour

	void Awake()
	{
		offset = quadRef.InverseTransformPoint(transform.position);
	}

	void FixedUpdate()
	{
		transform.position = quadRef.TransformPoint(offset);
		transform.rotation = quadRef.transform.rotation;

		transform.Rotate(new Vector3(-8.0f, 0.0f, 0.0f));

		if (cameraFSM != null)
			cameraFSM.ForceUpdate();
	}
}
