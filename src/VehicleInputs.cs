using UnityEngine;

/// <summary>
/// One source of driving input for a vehicle: throttle -1..1 (negative brakes, then reverses) and
/// steering -1..1 (negative left). The vehicle physics drives with the last enabled source on its
/// object. The base source just holds the values written to it.
/// </summary>
public class VehicleInputs : MonoBehaviour
{
	protected float throttle;
	protected float steering;

	public virtual float Throttle
	{
		get { return throttle; }
		set { throttle = Mathf.Clamp(value, -1.0f, 1.0f); }
	}

	public virtual float Steering
	{
		get { return steering; }
	}
}
