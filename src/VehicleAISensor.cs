using UnityEngine;

/// <summary>
/// Sees the other vehicles of the race around this one. Regions are read from this object's
/// heading by the bearing of the other vehicle (0 ahead, positive to the right): Front within 15
/// degrees, Frontal within 45, FrontLeft/FrontRight 15 to 60 on that side, Left/Right 45 to 135,
/// BackLeft/BackRight 90 to 180, all within `range` metres.
/// </summary>
public class VehicleAISensor : MonoBehaviour
{
	public enum Region
	{
		Front,
		Frontal,
		FrontLeft,
		FrontRight,
		Left,
		Right,
		BackLeft,
		BackRight
	}

	public float range = 50.0f;

	/// <summary>The nearest other race vehicle in the region, or null.</summary>
	public GameObject GetNearestNeighbour(Region region)
	{
		if (RacingManager.Instance == null)
		{
			return null;
		}
		GameObject nearest = null;
		float nearestDistance = range;
		foreach (VehicleRaceData vehicle in RacingManager.Instance.vehicles)
		{
			if (vehicle == null)
			{
				continue;
			}
			GameObject other = vehicle.gameObject;
			if (other == gameObject || other.transform == transform.parent)
			{
				continue;
			}
			Vector3 diff = other.transform.position - transform.position;
			float forward = Vector3.Dot(diff, transform.forward);
			float right = Vector3.Dot(diff, transform.right);
			float distance = Mathf.Sqrt(forward * forward + right * right);
			if (distance >= nearestDistance || distance < 0.001f)
			{
				continue;
			}
			float bearing = System.MathF.Atan2(right, forward) / Mathf.Deg2Rad;
			if (InRegion(region, bearing))
			{
				nearest = other;
				nearestDistance = distance;
			}
		}
		return nearest;
	}

	protected bool InRegion(Region region, float bearing)
	{
		float absBearing = Mathf.Abs(bearing);
		switch (region)
		{
			case Region.Front:
				return absBearing <= 15.0f;
			case Region.Frontal:
				return absBearing <= 45.0f;
			case Region.FrontLeft:
				return bearing < -15.0f && bearing >= -60.0f;
			case Region.FrontRight:
				return bearing > 15.0f && bearing <= 60.0f;
			case Region.Left:
				return bearing <= -45.0f && bearing >= -135.0f;
			case Region.Right:
				return bearing >= 45.0f && bearing <= 135.0f;
			case Region.BackLeft:
				return bearing <= -90.0f;
			case Region.BackRight:
				return bearing >= 90.0f;
		}
		return false;
	}
}
