using System.Collections.Generic;
using UnityEngine;
using DALTETEC.Racing;

/// <summary>
/// The race of a level: the track, built on Awake from the Token components under this object
/// (in hierarchy order), and the race's vehicles, which the interface registers as it sets them
/// up. Each frame it ranks the vehicles: those that ended their race first, by race time, then the
/// others by progress along the track.
/// </summary>
public class RacingManager : MonoBehaviour
{
	protected static RacingManager instance;

	public Track track;
	public List<VehicleRaceData> vehicles = new List<VehicleRaceData>();

	public static RacingManager Instance
	{
		get { return instance; }
	}

	void Awake()
	{
		instance = this;
		vehicles = new List<VehicleRaceData>();
		List<Token> tokens = new List<Token>();
		CollectTokens(transform, tokens);
		track = new Track(tokens);
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	protected void CollectTokens(Transform parent, List<Token> tokens)
	{
		for (int i = 0; i < parent.childCount; i++)
		{
			Transform child = parent.GetChild(i);
			Token token = child.GetComponent<Token>();
			if (token != null)
			{
				tokens.Add(token);
			}
			CollectTokens(child, tokens);
		}
	}

	// Ranked after every vehicle's track data has taken this frame's moves.
	void LateUpdate()
	{
		UpdatePositions();
	}

	/// <summary>Gives each vehicle its place, 1 for the leader. Ties keep the registration order.</summary>
	public void UpdatePositions()
	{
		List<VehicleRaceData> ranking = new List<VehicleRaceData>();
		for (int i = 0; i < vehicles.Count; i++)
		{
			if (vehicles[i] != null)
			{
				ranking.Add(vehicles[i]);
			}
		}
		for (int i = 1; i < ranking.Count; i++)
		{
			VehicleRaceData current = ranking[i];
			int j = i - 1;
			while (j >= 0 && IsAhead(current, ranking[j]))
			{
				ranking[j + 1] = ranking[j];
				j--;
			}
			ranking[j + 1] = current;
		}
		for (int i = 0; i < ranking.Count; i++)
		{
			ranking[i].SetPosition(i + 1);
		}
	}

	protected bool IsAhead(VehicleRaceData a, VehicleRaceData b)
	{
		if (a.RaceEnded != b.RaceEnded)
		{
			return a.RaceEnded;
		}
		if (a.RaceEnded)
		{
			return a.RaceTime < b.RaceTime;
		}
		return Progress(a) > Progress(b);
	}

	protected float Progress(VehicleRaceData vehicle)
	{
		VehicleTrackData trackData = vehicle.GetComponent<VehicleTrackData>();
		return trackData != null ? trackData.TrackPosition : 0.0f;
	}
}
