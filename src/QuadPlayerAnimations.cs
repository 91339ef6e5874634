/*
 * Drives the rider's Animation clips from a state machine. Message-style methods and SxDx set the
 * state, and Update ticks the machine each frame. The nested machine scrubs a paused "sxdx" clip
 * by a tilt smoothed from the vehicle's sideways velocity. Land and Hit each play a clip and
 * switch back to SxDx when it finishes. Because the machine is created in Start, the state
 * accessors need Start to have run first.
 */
using UnityEngine;
using DALTETEC.Core.FSM;

public class QuadPlayerAnimations : MonoBehaviour
{
	// Enum
	public enum State
	{
		Void = -1,
		SxDx = 0,
		Jump = 1,
		Land = 2,
		Hit = 3,
	};
	protected AnimationsFSM fsm;
	public VehiclePhysics vehiclePhysics;

	// External
	public State FSMState
	{
		get { return fsm.State; }
	}

	public bool IsJumping
	{
		get { return (State.Jump == fsm.State); }
	}

	public bool IsLanding
	{
		get { return (State.Land == fsm.State); }
	}
	
	// Action
	void StartBigJump()
	{
		fsm.State = State.Jump;
	}

	void OnLand(LandController.LandInfo landInfo)
	{
		// Only a downward speed faster than 1 unit per second switches to Land, such as a
		// velocity.y of -3. Softer touchdowns keep the current state.
		if (landInfo.velocity.y < -1.0f)
			fsm.State = State.Land;
	}

	public void SxDx()
	{
		fsm.State = State.SxDx;
	}

	// Input command
	void StartSpectacularCrash(Vector3 collisionPos)
	{
		fsm.State = State.Hit;
	}
	void EndTrackPassed()
	{
	}

	void Awake()
	{
	}

	void Start()
	{
		fsm = new AnimationsFSM(this, vehiclePhysics, GetComponentInChildren<Animation>());
	}

	void Update()
	{
		fsm.Update();
	}

	///////////
	/// AnimationsFSM
	///
	protected class AnimationsFSM : DALTETEC.Core.FSM.Object<AnimationsFSM, State>
	{
		// Parent
		protected QuadPlayerAnimations playerAnimComp;

		// Physics
		protected VehiclePhysics vehiclePhysics;

		// Animation
		protected Animation playerAnim;
		protected float currentTilt;

		// States
		protected float stateEnterTime;
		protected bool actionTaken;


		public AnimationsFSM(QuadPlayerAnimations _playerAnimComp, VehiclePhysics _vehiclePhysics, Animation _playerAnim)
		{
			playerAnimComp = _playerAnimComp;
			vehiclePhysics = _vehiclePhysics;
			playerAnim = _playerAnim;

			// The sxdx clip gets speed 0 so it never advances on its own; OnSxDxExec positions it
			// through normalizedTime instead.
			playerAnim["sxdx"].layer = 0;
			playerAnim["sxdx"].speed = 0.0f;

			playerAnim["land"].layer = 0;
			playerAnim["land"].speed = 1.0f;

			playerAnim["hit1"].layer = 0;
			playerAnim["hit1"].speed = 1.0f;
			playerAnim["hit2"].layer = 0;
			playerAnim["hit2"].speed = 1.0f;
			playerAnim["hit3"].layer = 0;
			playerAnim["hit3"].speed = 1.0f;

			playerAnim.Stop();
			
			// Add states
			Function voidFunc = (a, t) => { return; };
			AddState(State.Void, voidFunc, voidFunc, voidFunc);

			AddState(State.SxDx, OnSxDxEnter, OnSxDxExec, OnSxDxExit);
			AddState(State.Land, OnLandEnter, OnLandExec, OnLandExit);
			AddState(State.Hit, OnHitEnter, OnHitExec, OnHitExit);

			State = State.SxDx;
		}

        public Animation PlayerAnim
        {
            get { return playerAnim; }
        }

		////////////
		/// Update - For now we have only one behaviour for all
		///
		void UpdateTilt()
		{
			float deltaTime = TimeManager.Instance.MasterSource.DeltaTime;
			float targetTilt;

			// Sideways speed is scaled by 0.125 and clamped, so 4 along the vehicle's right gives
			// 0.5, and 10 saturates at 1.
			targetTilt = Mathf.Clamp(0.125f * DALTETEC.Math.DALTETECVector3.Dot(vehiclePhysics.rigidbody.transform.right, vehiclePhysics.rigidbody.velocity), -1.0f, 1.0f);				
			// Eases toward the target by 3.5 times deltaTime per call; going from 0 toward 0.5
			// with a deltaTime of 0.02 moves the tilt 0.035.
			currentTilt += (targetTilt - currentTilt) * deltaTime * 3.5f;
		}

		////////////
		/// OnSxDxExec
		///
		void OnSxDxEnter(AnimationsFSM self, float time)
		{
			playerAnim.CrossFade("sxdx", 0.2f);
		}

		void OnSxDxExec(AnimationsFSM self, float time)
		{
			UpdateTilt();
			// Maps a tilt of -1 to 1 onto a clip time of 0 to 1, so zero tilt shows the clip's
			// midpoint.
			playerAnim["sxdx"].normalizedTime = (currentTilt * 0.5f + 0.5f);
		}

		void OnSxDxExit(AnimationsFSM self, float time)
		{
		}

		////////////
		/// OnLandExec
		///
		void OnLandEnter(AnimationsFSM self, float time)
		{
			playerAnim.CrossFade("land");
		}

		void OnLandExec(AnimationsFSM self, float time)
		{
			UpdateTilt();
			// When the clip reaches its end, the outer component's public SxDx method switches the
			// machine back.
			if (playerAnim["land"].normalizedTime >= 1.0f)
				playerAnimComp.SxDx();
		}

		void OnLandExit(AnimationsFSM self, float time)
		{
		}

		////////////
		/// OnHitExec
		///
		private string hitAnim;
		void OnHitEnter(AnimationsFSM self, float time)
		{
			string[] animHits = new string[3] {"hit1", "hit2", "hit3"};
			// Random.Range with int bounds excludes the upper bound, so index 0, 1 or 2 is chosen.
			hitAnim = animHits[Random.Range(0,animHits.Length)];
			playerAnim.CrossFade(hitAnim);
		}

		void OnHitExec(AnimationsFSM self, float time)
		{
			UpdateTilt();
			if (playerAnim[hitAnim].normalizedTime >= 1.0f)
				playerAnimComp.SxDx();
		}

		void OnHitExit(AnimationsFSM self, float time)
		{
		}
	}
}
