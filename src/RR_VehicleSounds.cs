/*
 * Drives one vehicle's audio from its VehiclePhysics state: an engine loop pitched and scaled by
 * RPM, throttle and nitro, a skid loop per wheel whose clip follows the surface, a rolling-wheels
 * loop, an off-track loop, nitro start and loop, and rate-limited impact sounds. Update waits
 * until the physics reports it is initialized, then calls Init once to build every source; from
 * the next frame on it recomputes volumes and pitches each frame. A vehicle whose parent is tagged
 * Player plays at full volume and any other at 0.6 of it, through volCoeff. ResetSounds stops or
 * mutes the loops but keeps the sources.
 */
using System.Collections.Generic;
using UnityEngine;
using DALTETEC;
using DALTETEC.Core;

public class RR_VehicleSounds : MonoBehaviour
{
	public enum Sounds
	{
		FR_LEFT=0,
		FR_RIGHT=1,
		RR_LEFT=2,
		RR_RIGHT=3,
		ENGINE_1=4,
		ENGINE_2=5,
		NUM_SOUNDS=6
	}

	/// <summary>
	/// One engine sample's RPM window: volume rises from 0 at minRPM to full at fullGainMinRPM,
	/// holds to fullGainMaxRPM and falls to 0 at maxRPM, while pitch is rpm over sampleRPM;
	/// tmpVolume keeps the frame's raw volume until normalization.
	/// </summary>
	public class EngineSoundData
	{
		//--------------------------------------------
		public enum PowerType
		{
			ON,		//here we enable sample
			OFF,	//here we disable sample
			BOTH	//here we always playing (blend it with power on and off)
		}
		//--------------------------------------------
		public float minRPM;
		public float maxRPM;
		public float sampleRPM;
		public float fullGainMinRPM;
		public float fullGainMaxRPM;
		public PowerType power;
		public AudioSource audioSource;
		public float tmpVolume;
		//--------------------------------------------
		public EngineSoundData(float _minRPM, float _maxRPM, float _sampleRPM, float _fullGainMinRPM, float _fullGainMaxRPM, PowerType _power)
		{
			minRPM = _minRPM;
			maxRPM = _maxRPM;
			sampleRPM = _sampleRPM;
			fullGainMinRPM = _fullGainMinRPM;
			fullGainMaxRPM = _fullGainMaxRPM;
			power = _power;
			audioSource = null;
			tmpVolume = 0;
		}
	}

	public AudioClip engineClip;	
	public AudioClip outOfTrackClip;
	/// <summary>
	/// Indexed in Update by the surface type's integer value, clamped to the array bounds; element
	/// 0 is the starting clip for every wheel.
	/// </summary>
	public AudioClip[] slideClips; //4 wheels	
	public AudioClip[] impactClips;//a bunch of impact sounds
	public AudioClip[] glassBrokeClips;
	public AudioClip nitroStartClip;
	public AudioClip nitroLoopClip;
	public AudioClip wheelsClip;	

	protected RR_GameManager gameManager;
	protected bool started = false;
	protected List<AudioSource> sources;
	protected List<EngineSoundData> engineSoundDatas;
	protected AudioSource outOfTrackSource;
	protected AudioSource collisionSource;
	protected AudioSource nitroStartSource;
	protected AudioSource nitroLoopSource;
	protected AudioSource wheelsSource;
	protected VehiclePhysics vehiclePhysics;
	protected bool initialized = false;	
	/// <summary>
	/// Starts far in the past so the first impact always passes the one-second gap check.
	/// </summary>
	protected float lastCollisionTime = -1000f;
	public float volCoeff = 1.0f;

	#region monobehaviour functions
	/// <summary>
	/// Until this runs started stays false, and PlayCollisionSound skips its game-state check.
	/// </summary>
	private void OnLevelStarted()
	{
		gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<RR_GameManager>();
		started = true;
	}

	private void Start ()
	{
		started = false;
		// Update does nothing while this is null.
		vehiclePhysics = gameObject.GetComponent<VehiclePhysics>();				
	}

	public void Init()
	{
		// Needs a parent transform; its Player tag picks 1.0, anything else 0.6.
		volCoeff = transform.parent.gameObject.CompareTag("Player") ? 1.0f : 0.6f;

		//initializing sound sources
		sources = new List<AudioSource>();
		AudioSource audioSource;
		// One looping skid source per wheel on that wheel's graphics object; list index equals
		// wheel index, which Update relies on. Each starts playing at volume 0 so Update only has
		// to change volume and pitch.
		for (int i=0; i<4; i++)
		{
			//we should find an axle for audiosource
			Transform axleTr = vehiclePhysics.GetWheelGraphics(i);

			audioSource = axleTr.gameObject.AddComponent<AudioSource>();
			audioSource.playOnAwake = false;
			audioSource.clip = slideClips[0];
			audioSource.loop = true;
			audioSource.volume = 0;
			audioSource.rolloffMode = AudioRolloffMode.Custom;
			audioSource.maxDistance = 30;
			audioSource.minDistance = 10;
			audioSource.velocityUpdateMode = AudioVelocityUpdateMode.Fixed;
					
			sources.Add(audioSource);
			//play slide audio
			SoundsManager.Instance.PlaySource(audioSource);
		}

		//prepare sources for sound mixing		
		engineSoundDatas = new List<EngineSoundData>();

		DALTETEC.Racing.Engine engine = vehiclePhysics.Engine;

		// Full gain from rpm 1 to the limit plus 1000, so the ramp terms in Update never apply and
		// the volume is zero only outside that range; at 5000 rpm the pitch ratio is 1 before
		// Update's 0.18 offset.
		EngineSoundData engineData = new EngineSoundData(
			1.0f,	//min rpm on whitch the pitch is 1 (because the original sound was taken for this point)
			engine.RPMLimit + 1000, //max rpm - the higher rpm graphics didn't used
			5000,	//rpm curve of wrapped graph
			1.0f,	//there is no min cutoff
			engine.RPMLimit + 1000, //there is no max cutoff			
			EngineSoundData.PowerType.BOTH);	//both power on/off by default

		audioSource = gameObject.AddComponent<AudioSource>();
		audioSource.playOnAwake = false;
		audioSource.clip = engineClip;
		audioSource.loop = true;
		audioSource.volume = 0;
		audioSource.rolloffMode = AudioRolloffMode.Custom;
		audioSource.maxDistance = 60;
		audioSource.minDistance = 0;
		audioSource.velocityUpdateMode = AudioVelocityUpdateMode.Fixed;
		// Started at volume 0; Update sets its level every frame.
		SoundsManager.Instance.PlaySource(audioSource);

		engineData.audioSource = audioSource;		
		engineSoundDatas.Add(engineData);

		// Not started here; Update plays it while a wheel is on grass and speed is at least 1.
		outOfTrackSource = gameObject.AddComponent<AudioSource>();
		outOfTrackSource.playOnAwake = false;
		outOfTrackSource.clip = outOfTrackClip;
		outOfTrackSource.loop = true;
		outOfTrackSource.volume = 40;
		outOfTrackSource.rolloffMode = AudioRolloffMode.Custom;
		outOfTrackSource.maxDistance = 30;
		outOfTrackSource.minDistance = 6;
		outOfTrackSource.velocityUpdateMode = AudioVelocityUpdateMode.Fixed;

		collisionSource = gameObject.AddComponent<AudioSource>();
		collisionSource.playOnAwake = false;
		// Placeholder clip; PlayCollisionSound picks a random impact clip on each call.
		collisionSource.clip = impactClips[0];
		collisionSource.loop = false;
		collisionSource.volume = 1.0f;
		collisionSource.rolloffMode = AudioRolloffMode.Custom;
		collisionSource.maxDistance = 25;
		collisionSource.minDistance = 5;
		collisionSource.velocityUpdateMode = AudioVelocityUpdateMode.Fixed;
		
		
		wheelsSource = gameObject.AddComponent<AudioSource>();
		wheelsSource.playOnAwake = false;
		wheelsSource.clip = wheelsClip;
		wheelsSource.loop = true;
		wheelsSource.volume = 0;
		wheelsSource.rolloffMode = AudioRolloffMode.Custom;
		wheelsSource.maxDistance = 30;
		wheelsSource.minDistance = 6;
		wheelsSource.velocityUpdateMode = AudioVelocityUpdateMode.Fixed;
		// Runs from here on; Update drives only its volume from speed and grounded wheels.
		SoundsManager.Instance.PlaySource(wheelsSource);

		// Update starts this together with the loop but never stops it; it ends on its own since
		// it does not loop.
		nitroStartSource = gameObject.AddComponent<AudioSource>();
		nitroStartSource.playOnAwake = false;
		nitroStartSource.clip = nitroStartClip;
		nitroStartSource.loop = false;
		nitroStartSource.volume = 50f * volCoeff;
		nitroStartSource.rolloffMode = AudioRolloffMode.Custom;
		nitroStartSource.maxDistance = 25;
		nitroStartSource.minDistance = 5;
		nitroStartSource.velocityUpdateMode = AudioVelocityUpdateMode.Fixed;

		nitroLoopSource = gameObject.AddComponent<AudioSource>();
		nitroLoopSource.playOnAwake = false;
		nitroLoopSource.clip = nitroLoopClip;
		nitroLoopSource.loop = true;
		nitroLoopSource.volume = 50f * volCoeff;
		nitroLoopSource.rolloffMode = AudioRolloffMode.Custom;
		nitroLoopSource.maxDistance = 25;
		nitroLoopSource.minDistance = 5;
		nitroLoopSource.velocityUpdateMode = AudioVelocityUpdateMode.Fixed;
	}
	
	
	
	/// <summary>
	/// Returns until Init has created the sources, and once OnLevelStarted has run, outside the
	/// Race state. Calls within one second of master time after the last impact are dropped.
	/// </summary>
	public void PlayCollisionSound(float relVelocity)
	{
		if(null == collisionSource)
			return;
		
		if(started)
			if(this.gameManager.GameState != RR_GameManager.GameStates.Race)
				return;

		if(TimeManager.Instance.MasterSource.TotalTime > lastCollisionTime + 1.0f) //each X seconds sounds
		{
			// Random.Range with int bounds excludes the upper one, so any index from 0 to Length-1
			// can be chosen; volume is relVelocity times 5, e.g. 0.1 gives 0.5.
			collisionSource.clip = impactClips[UnityEngine.Random.Range(0, impactClips.Length)];
			collisionSource.volume = relVelocity * 5;			
			SoundsManager.Instance.PlaySource(collisionSource);
			lastCollisionTime = TimeManager.Instance.MasterSource.TotalTime;			
		}	
	}

	private void ExplosiveObjectHitted(ExplosiveObject explosiveObj)
	{
	}

	private void Die()
	{
		//switch off all sounds		
		ResetSounds();
	}

	/// <summary>
	/// Needs Init to have run, since the sources are created there.
	/// </summary>
	public void ResetSounds()
	{		
		outOfTrackSource.Stop();
		nitroLoopSource.Stop();
		foreach(AudioSource source in sources)
			source.Stop();				

		for(int i = 0; i < engineSoundDatas.Count; i++)
		{
			EngineSoundData soundData = engineSoundDatas[i];
			// The engine loop keeps playing silently; the next Update raises its volume again.
			soundData.audioSource.volume = 0;
		}
		wheelsSource.Stop();
	}

	private void Update()
	{
		if(null == vehiclePhysics || !vehiclePhysics.Initialized)
			return;
			
		// The frame that runs Init returns early, so sounds start updating on the next frame.
		if(!initialized)
		{
			if(vehiclePhysics.Initialized)
			{
				initialized = true;
				Init();
			}
			return;
		}
		float _rpm = vehiclePhysics.Engine.RPM;
		float _throttle = Mathf.Abs(vehiclePhysics.Engine.Throttle);
		// Zero throttle counts as half throttle, so an idle engine still sounds.
		if(Mathf.Abs(_throttle) < float.Epsilon)
			_throttle = 0.5f;
		
		//update engine sounds
		float totalVolume = 0;
		bool onGroundCached = vehiclePhysics.IsOnGround;
		
		//calc total volume in order to normalize it
		for(int i = 0; i < engineSoundDatas.Count; i++)
		{
			EngineSoundData soundData = engineSoundDatas[i];
			float vol = 1.0f;
			if(_rpm < soundData.minRPM) vol = 0.0f;
			else if(_rpm < soundData.fullGainMinRPM && soundData.fullGainMinRPM > soundData.minRPM) vol *= (_rpm - soundData.minRPM) / (soundData.fullGainMinRPM - soundData.minRPM);

			if(_rpm > soundData.maxRPM) vol = 0.0f;
			else if(_rpm > soundData.fullGainMaxRPM && soundData.fullGainMaxRPM < soundData.maxRPM) vol *= 1.0f - (_rpm - soundData.fullGainMaxRPM) / (soundData.maxRPM - soundData.fullGainMaxRPM);
			
			if(soundData.power == EngineSoundData.PowerType.BOTH) //player
			{
				// E.g. throttle 0.5 and no nitro give 0.5 × 0.6 + 0.45 = 0.75; full throttle with
				// nitro power 1 gives 2.5 × 0.6 + 0.45 = 1.95.
				vol *= (1.0f + vehiclePhysics.EngineNitroPower * 1.5f) * _throttle *0.6f + 0.45f;			
			}
			else if(soundData.power == EngineSoundData.PowerType.ON)
			{
				vol *= _throttle;
			}
			else if(soundData.power == EngineSoundData.PowerType.OFF)
			{
				vol *= (1f - _throttle);
			}
			
			totalVolume += vol;
			float pitch = _rpm / soundData.sampleRPM;
			// E.g. 6000 rpm over a 5000 sample gives 1.2, set as 1.38.
			soundData.audioSource.pitch = pitch + .18f ;
			soundData.tmpVolume = vol;
		}
		//normalize volumes
		for(int i = 0; i<engineSoundDatas.Count; i++)
		{
			EngineSoundData soundData = engineSoundDatas[i];
			if(totalVolume == 0)
				soundData.audioSource.volume = 0;
			else if(engineSoundDatas.Count == 1 && soundData.power == EngineSoundData.PowerType.BOTH)
			{
				soundData.audioSource.volume = soundData.tmpVolume * 0.8f * volCoeff;
			}
			else 
			{				
				soundData.audioSource.volume = (soundData.tmpVolume / totalVolume) *0.8f * volCoeff;
			}
		}
		
		//skidding sounds
		int wheelCounter = 0; //needed to calculate wheelmove volume
		bool outOfTrackFlag = false;
		for(int i = 0; i < 4; i++)
		{
			float _tireSlide = vehiclePhysics.GetTyreSlide(i);
			float basicVolume = 0.7f;
			float basicPitch = 0.025f;
			AudioSource source = sources[i];
			DALTETEC.Racing.ContactData contactData = vehiclePhysics.GetWheelContactProperties(i);
			// A wheel with no contact data counts as Dynamic surface.
			DALTETEC.Racing.ContactData.SurfaceType surface = contactData == null ? DALTETEC.Racing.ContactData.SurfaceType.Dynamic : contactData.TypeOfSurface;
			outOfTrackFlag |= (surface == DALTETEC.Racing.ContactData.SurfaceType.Grass);
			AudioClip newClip = slideClips[Mathf.Clamp((int)surface, 0, slideClips.Length - 1)];
			// Restarting only on a clip change keeps an unchanged loop from jumping back to its
			// start every frame.
			if(newClip != source.clip)
			{
				source.clip = newClip;				
				SoundsManager.Instance.PlaySource(source);
			}
			
			Vector3 wheelVelocity = vehiclePhysics.GetWheelVelocity(i);					
			// Loudness follows tyre slide; when the vehicle is not on the ground every skid source
			// is silent.
			source.volume = onGroundCached ? _tireSlide * basicVolume * volCoeff : 0;
			
			// Worked: wheel speed 5 or less gives 1 and 15 or more gives 0, so the final pitch
			// runs from 0.695 to 0.72; speed 10 gives 0.5 × 0.025 + 0.695 = 0.7075, and the later
			// clamp to 0.1–3 does not bind.
			float dopplerPitch = 1.0f - Mathf.Clamp01((wheelVelocity.magnitude - 5) * 0.1f);//ALMOST in [0..1] range
			dopplerPitch *= basicPitch;//in [0...basicPitch] range
			dopplerPitch = dopplerPitch + (1.0f - basicPitch) - 0.28f; //in [1-basicPitch...1]-0.28f range
			dopplerPitch = Mathf.Clamp(dopplerPitch, 0.1f, 3);
			source.pitch = dopplerPitch;

			if(vehiclePhysics.wheelOnGround(i))
				wheelCounter++;
		}
		
		float speedCached = vehiclePhysics.Speed;
		// Each grounded wheel adds up to 0.25, reached at speed 2.5, so four wheels give at most
		// 1; speed 1 on four wheels gives 0.4.
		float wheelmove = Mathf.Clamp(Mathf.Abs(speedCached*0.1f),0,0.25f) * wheelCounter;
		wheelsSource.volume = wheelmove;
		
		//playing out of track sound
		if(outOfTrackFlag && speedCached >= 1.0f)
		{
			if(!outOfTrackSource.isPlaying)
				SoundsManager.Instance.PlaySource(outOfTrackSource);
		}
		// This test is the exact complement of the one above, so each frame either keeps the loop
		// running or stops it.
		if(!outOfTrackFlag || speedCached < 1.0f)
		{
			if(outOfTrackSource.isPlaying)
				outOfTrackSource.Stop();
		}
		
		//playing nitro sound
		if(vehiclePhysics.EngineNitroPower > 0 && speedCached >= 1.0f)
		{
			// Testing the loop rather than the start clip plays the start sound once when nitro
			// begins, not every frame.
			if(!nitroLoopSource.isPlaying)
			{
				SoundsManager.Instance.PlaySource(nitroStartSource);
				SoundsManager.Instance.PlaySource(nitroLoopSource);
			}
		}
		// Complement of the nitro test above; only the loop is stopped here.
		if(vehiclePhysics.EngineNitroPower <= 0 || speedCached < 1.0f)
		{
			if(nitroLoopSource.isPlaying)
				nitroLoopSource.Stop();
		}
	}	

	#endregion monobehaviour functions
}
