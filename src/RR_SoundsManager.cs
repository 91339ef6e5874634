/*
 * Creates its audio sources on its own object in Awake and plays race audio through the
 * SoundsManager singleton: bonus and start cues, a looping ambient clip chosen per level, and
 * jingles that first silence the scene. Bonus and general cues share a pool of one-shot sources,
 * and a cue is dropped when every pooled source is busy. Start finds the game manager by the
 * GameManagers tag and takes the offgame sounds manager from that object, so the hurry-up and
 * jingle paths need Start to have run. Jingle start times are stored so JingleFinished can compare
 * elapsed master time with clip length.
 */
using System.Collections.Generic;
using UnityEngine;
using DALTETEC.Core;

public class RR_SoundsManager : MonoBehaviour
{
	public enum GeneralGameSounds
	{
		HurryUp=0,
		BonusMoney = 1,
		BonusTurbo = 2,
		BonusSpecial = 3,
		Ready=4,
		Go=5,
		garage_car_enter = 6,
		garage_car_exit=7				
	}

	//AudioClips
	public AudioClip hurryUp;
	public AudioClip posJingle;
	public AudioClip negJingle;	
	public AudioClip bonusMoney;
	public AudioClip bonusTurbo;	
	public AudioClip bonusSpecial;
	public AudioClip ready;
	public AudioClip go;
	//Music&ambient
	public AudioClip rainSnd;
	
	//Audio Sources
	protected AudioSource musicSource;
	protected AudioSource ambientSource;
	protected AudioSource bgSource;
	protected AudioSource jingleSource;	
	protected AudioSource garageSource;
	protected AudioSource[] gameSoundsSources;
	/// <summary>
	/// Size of the pool built in Awake; changing it after Awake leaves the array as it is.
	/// </summary>
	protected int gameSourcesNumber = 7;
	protected float fadeSource;
	protected float fadeTarget;
	protected float bgStartPitch;
	protected bool ingameSoundsEnabled;
	
	//Ext. Components
	protected RR_OffgameSoundsManager offgameSounds;
	protected RR_Interface fkInterface;
	protected RR_GameManager gameManager;
	
	protected float fadeStartTime = -1;
	protected bool fadeIntro = false;
	protected bool firstTime = true;	
	/// <summary>
	/// Master-clock time when the positive jingle began, or -1 when none is pending; JingleFinished
	/// puts it back to -1.
	/// </summary>
	protected float posJingleTimer = -1;
	protected float negJingleTimer = -1;
	
	//Dynamic Sounds
	private static Dictionary<string, int> dm;

	private void PlayCarEnter()
	{
	}
	
	private void PlayCarExit()
	{
	}
	
	/// <summary>
	/// Scans in array order and returns the first idle source, or null when all are playing or the
	/// array is empty, so callers skip the sound rather than cut another off.
	/// </summary>
	public AudioSource FreeAudioSource(AudioSource[] sources)
	{
		for(int i = 0; i < sources.Length; i++)
		{
			if(!sources[i].isPlaying)
				return sources[i];
		}
		return null;
	}
	
	private void PlayPosJingle()
	{
		StopSourcesForJingle();
		jingleSource.clip = posJingle;
		SoundsManager.Instance.PlaySource(jingleSource);
				
		// Start time on the master clock, read by JingleFinished to tell when the clip's length
		// has passed.
		posJingleTimer = TimeManager.Instance.MasterSource.TotalTime;
	}
	
	private void PlayNegJingle()
	{		
		StopSourcesForJingle();
		jingleSource.clip = negJingle;
		SoundsManager.Instance.PlaySource(jingleSource);
		
		negJingleTimer = TimeManager.Instance.MasterSource.TotalTime;
	}

	private void OnGarageEnd()
	{
		ambientSource.Stop();
	}	
	
	/// <summary>
	/// Stops offgame music, then every active AudioSource in the scene, including this manager's
	/// own ambient, pooled and jingle sources, so the jingle set up afterwards plays alone.
	/// </summary>
	private void StopSourcesForJingle()
	{
		offgameSounds.StopMusic();
		AudioSource[] allSources = FindObjectsOfType(typeof(AudioSource)) as AudioSource[];
		foreach(AudioSource source in allSources)
			source.Stop();
	}
    
	private void PlayGameSound(AudioClip gameClip)
	{
		AudioSource source = FreeAudioSource(gameSoundsSources);
		if(source != null)
		{
			source.clip = gameClip;
			SoundsManager.Instance.PlaySource(source);
		}
	}
	
	
	private void PlayGeneralGameSound(GeneralGameSounds soundType)
	{
		AudioSource source = FreeAudioSource(gameSoundsSources);		
		if(source != null)
		{
			switch(soundType)
			{
				case GeneralGameSounds.HurryUp:
				// Once the game is over (any type but None) the hurry-up source gets a null clip,
				// so nothing is heard.
				if(gameManager.GameOverType != RR_GameManager.GameOverTypes.None)
					source.clip = null;
				else
					source.clip = hurryUp;
				break;
			case GeneralGameSounds.BonusMoney:
				source.clip = bonusMoney;
				break;
			case GeneralGameSounds.BonusTurbo:
				source.clip = bonusTurbo;
				break;		
			case GeneralGameSounds.BonusSpecial:				
				source.clip = bonusSpecial;
				break;		
			case GeneralGameSounds.Ready:				
				source.clip = ready;
				break;	
			case GeneralGameSounds.Go:				
				source.clip = go;
				break;		
			}
			SoundsManager.Instance.PlaySource(source);
		}
	}
	
	private void OnInitRace()
	{
		// Levels 4, 5 and 8 get the rain loop as ambient clip; other names leave the clip as it
		// was, and the loop is played only if some clip is set.
		switch(Application.loadedLevelName)
		{
			case "level_1": case "level_2": case "level_3":
				break;
			case "level_4":
			case "level_5":				
				ambientSource.clip = rainSnd;
				break;
			case "level_6": case "level_7":
				break;
			case "level_8":
				ambientSource.clip = rainSnd;
				break;
		}
		
		//Play sounds
		if(ambientSource.clip != null)		
			SoundsManager.Instance.PlaySource(ambientSource);
	}
	
	private void StopAllSources()
	{
		bgSource.Stop();		
		ambientSource.Stop();
	}
	
	private void StopAmbientSounds()
	{
		ambientSource.Stop();		
	}
	
	private void PlayBackgroundSounds()
	{
	}
	
	/// <summary>
	/// Only the volume changes, so the ambient loop keeps running and resumes in place; the 0.35
	/// set in Awake is replaced by 1 or 0.
	/// </summary>
	public void IsRaining(bool raining)
	{
		if(raining)
		{
			ambientSource.volume = 1.0f;
		}
		else
		{
			ambientSource.volume = 0.0f;
		}
	}

	public void OnBonusScore()
	{
		PlayGameSound(bonusMoney);
	}
	
	public void OnBonusTurbo()
	{
		PlayGameSound(bonusTurbo);
	}
	
	public void OnBonusSpecial(int index)
	{		
		PlayGameSound(bonusSpecial);
	}

	/// <summary>
	/// Brings music back to full volume and stops the ambient loop without clearing its clip.
	/// </summary>
	private void OnReset()
	{
		fadeIntro = false;
		musicSource.volume = 1f;	
		ambientSource.Stop();
	}
		
	private void OnLevelStarted()
	{
	}
	
	private void Awake()
	{
		musicSource = gameObject.AddComponent<AudioSource>();
		musicSource.volume = 1.0f;	
		musicSource.playOnAwake = false;
		musicSource.loop = true;
		
		bgSource = gameObject.AddComponent<AudioSource>();
		bgSource.volume = 0.5f;
		bgSource.playOnAwake = false;
		bgSource.loop = true;
		
		ambientSource = gameObject.AddComponent<AudioSource>();
		ambientSource.playOnAwake = false;
		ambientSource.loop = true;
		ambientSource.volume = 0.35f;
		
		jingleSource = gameObject.AddComponent<AudioSource>();
		jingleSource.volume = 0.85f;		
		jingleSource.playOnAwake = false;
		jingleSource.loop = false;		

		garageSource = gameObject.AddComponent<AudioSource>();
		garageSource.volume = 0.85f;		
		garageSource.playOnAwake = false;
		garageSource.loop = false;		

		// Pooled one-shot sources used by PlayGameSound and PlayGeneralGameSound,
		// gameSourcesNumber of them (7 unless changed before Awake).
		gameSoundsSources = new AudioSource[gameSourcesNumber];
		for(int i = 0; i < gameSoundsSources.Length; i++)
		{
			gameSoundsSources[i] = gameObject.AddComponent<AudioSource>();
			gameSoundsSources[i].playOnAwake = false;
			gameSoundsSources[i].volume = 1f;			
			gameSoundsSources[i].loop = false;
		}
	}
	
	private void EnableIngameSounds(bool state)
	{
		ingameSoundsEnabled = state;
	}
	
	private void FadeIntro()
	{
		fadeIntro = true;		
	}
	
	// Use this for initialization
	private void Start ()
	{
		// Fails with a null reference if no object has the GameManagers tag.
		gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<RR_GameManager>();
		offgameSounds = gameManager.gameObject.GetComponent<RR_OffgameSoundsManager>();
	}

	private void JingleFinished()
	{		
		float time = TimeManager.Instance.MasterSource.TotalTime;
				
		// A timer clears once master time minus its start reaches the clip length; e.g. a jingle
		// started at 10.0 with a 2.5 s clip clears on the first call at 12.5 or later.
		if(negJingleTimer > 0 && time - negJingleTimer >= negJingle.length)
		{
			Debug.Log("NEGATIVE JINGLE PLAYING!!!");
			negJingleTimer = -1;
		}
		if(posJingleTimer > 0 && time - posJingleTimer >= posJingle.length)
		{
			Debug.Log("POSITIVE JINGLE PLAYING!!!");
			posJingleTimer = -1;
		}
	}

}
