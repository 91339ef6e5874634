using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits on the parent of a stretch of track tokens and lists the bands of that stretch the AI must
/// steer round (obstacles) or aim at (ramps). A band spans trackPosMin..trackPosMax metres along the
/// track and trasvMin..trasvMax across it (-1 left edge, 1 right edge).
/// </summary>
public class ObstaclesHandler : MonoBehaviour
{
	[Serializable]
	public class ObstacleInfo
	{
		public float trackPosMin;
		public float trackPosMax;
		public float trasvMin;
		public float trasvMax;
	}

	public List<ObstacleInfo> obstacles = new List<ObstacleInfo>();
	public List<ObstacleInfo> ramps = new List<ObstacleInfo>();
}
