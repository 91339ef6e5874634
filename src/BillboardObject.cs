/*
 * Turns the object to face the main camera around the vertical axis only, and bobs it above the
 * position it had in Awake, timed by the master time source.
 */
using UnityEngine;

public class BillboardObject : MonoBehaviour {

    public float floatingAmplitude = 0.5f;

    protected Camera camRef;
    protected bool started;
    protected Vector3 startPos;

    private void OnLevelStarted()
    {
        started = true;
    }

	// Use this for initialization
	private void Awake () 
	{
        camRef = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
        startPos = transform.position;
	}

    private void Update()
    {
        Vector3 lookDir = camRef.transform.position - transform.position;
        // Dropping the height difference keeps the object upright, so it only yaws toward the
        // camera.
        lookDir.y = 0.0f;
        lookDir.Normalize();
        transform.LookAt(transform.position + 5.0f * lookDir, Vector3.up);

        // Adding 1 to the sine keeps the lift in 0..2×amplitude; with 0.5 the object rises up to 1
        // unit above its start and never sinks below it.
        transform.position = startPos + new Vector3(0.0f, (1.0f + Mathf.Sin(TimeManager.Instance.MasterSource.TotalTime)) * floatingAmplitude, 0.0f);

    }



}
