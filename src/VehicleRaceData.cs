using UnityEngine;

/// <summary>
/// A vehicle's race: its time from the start (OnStartRace) until it ends its race, its finish-line
/// counter (laps still to run: OnNextLap hands it, 0 ends the race), and the position the
/// RacingManager ranks it at. When the race is forced to end (ForceRaceEnd, sent as the player
/// finishes) a vehicle still running gets a time estimated from its average speed so far.
/// Times are in seconds.
/// </summary>
public class VehicleRaceData : MonoBehaviour
{
	protected int position;
	protected float raceTime;
	protected float raceStartTime = -1.0f;
	protected bool raceEnded;
	protected int finishLineCounter;

	/// <summary>Place in the race, 1 for the leader (ranked by the RacingManager).</summary>
	public int Position
	{
		get
		{
			if (position == 0 && RacingManager.Instance != null)
			{
				RacingManager.Instance.UpdatePositions();
			}
			return position;
		}
	}

	public float RaceTime
	{
		get
		{
			if (raceStartTime >= 0.0f && !raceEnded)
			{
				return TimeManager.Instance.MasterSource.TotalTime - raceStartTime;
			}
			return raceTime;
		}
	}

	public bool RaceEnded
	{
		get { return raceEnded; }
	}

	public int FinishLineCounter
	{
		get { return finishLineCounter; }
		set { finishLineCounter = value; }
	}

	public void SetPosition(int newPosition)
	{
		position = newPosition;
	}

	void OnStartRace()
	{
		raceStartTime = TimeManager.Instance.MasterSource.TotalTime;
		raceTime = 0.0f;
		raceEnded = false;
	}

	/// <summary>`lapsToGo` laps are left to run; at 0 the vehicle has crossed the finish.</summary>
	void OnNextLap(int lapsToGo)
	{
		if (raceEnded)
		{
			return;
		}
		finishLineCounter = lapsToGo;
		if (lapsToGo <= 0 && raceStartTime >= 0.0f)
		{
			EndRace(TimeManager.Instance.MasterSource.TotalTime - raceStartTime);
		}
	}

	/// <summary>
	/// Ends a race still running: the time so far scaled by the course length over the distance
	/// covered (so the ranking by time keeps the order by progress), never under the finisher's
	/// time. The course runs between the game manager's start and end positions.
	/// </summary>
	void ForceRaceEnd(VehicleRaceData finisher)
	{
		if (raceEnded || raceStartTime < 0.0f)
		{
			return;
		}
		float elapsed = TimeManager.Instance.MasterSource.TotalTime - raceStartTime;
		RR_GameManager gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<RR_GameManager>();
		float startPos = gameManager.StartTrackPos;
		float endPos = gameManager.EndTrackPos;
		VehicleTrackData trackData = GetComponent<VehicleTrackData>();
		float covered = trackData != null ? trackData.TrackPosition - startPos : 0.0f;
		float estimate = elapsed * 2.0f;
		if (covered > 1.0f)
		{
			estimate = elapsed * Mathf.Max((endPos - startPos) / covered, 1.0f);
		}
		if (finisher != null && finisher != this)
		{
			estimate = Mathf.Max(estimate, finisher.RaceTime + 0.01f);
		}
		finishLineCounter = 0;
		EndRace(estimate);
	}

	protected void EndRace(float time)
	{
		raceTime = time;
		raceEnded = true;
	}
}
