/*
 * Slows or speeds game time by setting the master time multiplier and scaling Time.fixedDeltaTime
 * by the same factor, so physics steps stay in proportion. A change applies at once or eases
 * linearly over a duration on the master clock, which Update advances while startRallentyTimer is
 * positive. The physics step captured in Awake is the base for every scaling and is restored by
 * StopRallenty.
 */
using UnityEngine;
using System;

public class RallentyManager : MonoBehaviour
{
	public class RallentyData
	{
		public float rallentyTo;
		public float rallentyIntTime;
		
		/// <summary>
		/// The default duration of -1 falls below the epsilon check in StartRallenty, so the target
		/// applies at once.
		/// </summary>
		public RallentyData(float _rallentyTo, float _rallentyIntTime = -1)
		{
			rallentyTo = _rallentyTo;
			rallentyIntTime = _rallentyIntTime;
		}
	}
	
	#region private fields
	protected float startRallentyTimer;	
	protected float rallentyStart;
	protected float rallentyTo;
	protected float rallentyIntT;		
	
	protected float rallentyFixedDeltaTime;
	
	#endregion
	
	#region monobehaviour callbacks
	
	private void Awake()
	{		
		InitializeRallenty();
	}	
		
	private void Update()
	{
		if(startRallentyTimer > 0)
		{
			UpdateRallenty(TimeManager.Instance.MasterSource.TotalTime);
		}		
	}
	
	#endregion
		
	#region private methods

	protected void InitializeRallenty()
	{
		startRallentyTimer = -1;
		// Captured once; every later step multiplies this base, never the current value, so
		// repeated changes do not compound.
		rallentyFixedDeltaTime = Time.fixedDeltaTime;
	}

	protected void ResetRallenty()
	{
		startRallentyTimer = -1;
		TimeManager.Instance.MasterSource.TimeMultiplier = 1;
		Time.fixedDeltaTime = rallentyFixedDeltaTime;
	}

	protected void StartRallenty(float _rallentyTo, float _rallentyIntT = 0)
	{
		// A duration at or near zero applies the target at once, with no easing, and ends a running
		// one.
		if(_rallentyIntT < DALTETEC.Math.DALTETECMath.Epsilon)
		{
			startRallentyTimer = -1;
			TimeManager.Instance.MasterSource.TimeMultiplier = _rallentyTo;
			Time.fixedDeltaTime = rallentyFixedDeltaTime * _rallentyTo;
			return;
		}
		
		startRallentyTimer = TimeManager.Instance.MasterSource.TotalTime;		
		// Easing starts from the current multiplier, so a new request during an ease continues
		// from where it is.
		rallentyStart = TimeManager.Instance.MasterSource.TimeMultiplier;
		rallentyTo = _rallentyTo;
		rallentyIntT = _rallentyIntT;
	}

	private void UpdateRallenty(float time)
	{
		// E.g. easing from 1 to 0.25 over 2 s: at 0.5 s param is 0.25, the multiplier 0.8125, and
		// a 0.02 base step becomes 0.01625.
		float param = (time - startRallentyTimer) / rallentyIntT;
		// Past the end the exact target is set and the timer cleared, which stops Update from
		// calling this.
		if(param > 1f)
		{
			param = 1f;
			startRallentyTimer = -1;
			TimeManager.Instance.MasterSource.TimeMultiplier = rallentyTo;
			Time.fixedDeltaTime = rallentyFixedDeltaTime * rallentyTo;
			return;
		}
		float _timeMultiplier = rallentyStart + (rallentyTo - rallentyStart) * param;
		TimeManager.Instance.MasterSource.TimeMultiplier = _timeMultiplier;
		Time.fixedDeltaTime = rallentyFixedDeltaTime * _timeMultiplier;
	}
	
	#endregion
	
	#region public methods
	
	public void BeginRallenty(RallentyData rallentyData)
	{
		StartRallenty(rallentyData.rallentyTo, rallentyData.rallentyIntTime);
	}
	
	public void StopRallenty()
	{
		ResetRallenty();
	}
	
	#endregion
}
