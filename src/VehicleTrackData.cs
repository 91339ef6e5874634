using UnityEngine;
using DALTETEC.Racing;

/// <summary>
/// Where an object stands on the track, updated every frame while enabled and at once on
/// OnPostInit: TrackPosition (metres along the course), Trasversal (-1 left edge .. 1 right
/// edge, beyond when off the road), Longitudinal (metres into the current token), the Token (null
/// off the track), its tangent (zero off the track) and the branch. Used on vehicles and on
/// markers of the level (start, end, bonuses, restore points).
/// </summary>
public class VehicleTrackData : MonoBehaviour
{
	/// <summary>Bit mask of the track branches the object may be on.</summary>
	public int branchesMask = 1;

	protected Token token;
	protected TrackBranch trackBranch;
	protected float trackPosition;
	protected float trasversal;
	protected float longitudinal;
	protected Vector3 tokenTangent;

	public Token Token
	{
		get { return token; }
	}

	public TrackBranch TrackBranch
	{
		get { return trackBranch; }
	}

	public float TrackPosition
	{
		get { return trackPosition; }
	}

	public float Trasversal
	{
		get { return trasversal; }
	}

	public float Longitudinal
	{
		get { return longitudinal; }
	}

	public Vector3 TokenTangent
	{
		get { return tokenTangent; }
	}

	void OnPostInit()
	{
		UpdateTrackData();
	}

	void Update()
	{
		UpdateTrackData();
	}

	/// <summary>
	/// Projects the object's position onto the track. Off the road the place along and across the
	/// nearest token is still kept, so progress and restore keep working.
	/// </summary>
	public void UpdateTrackData()
	{
		if (RacingManager.Instance == null || RacingManager.Instance.track == null)
		{
			return;
		}
		Track track = RacingManager.Instance.track;
		Token onToken, nearest;
		float l, tr;
		if (!track.Project(transform.position, out onToken, out nearest, out l, out tr))
		{
			return;
		}
		token = onToken;
		trackBranch = nearest.Branch;
		longitudinal = l;
		trasversal = tr;
		trackPosition = nearest.StartPosition + l;
		tokenTangent = onToken != null ? onToken.Tangent : Vector3.zero;
	}
}
