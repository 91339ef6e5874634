/*
 * Shows or hides the Rain-tagged particle object and tells the sound manager to mute or unmute its
 * ambient loop. OnLevelStarted finds both managers and the rain object by tag and turns rain on
 * only for levels 4, 5 and 8; trigger handlers switch it mid-race and GoToOffgame hides it.
 */
using UnityEngine;

public class RainController : MonoBehaviour 
{
	public bool isActive;
	
	protected RR_GameManager gameManager;
	protected RR_SoundsManager soundsManager;
	protected GameCamera gameCamera;
	protected GameObject rainGo;
	
	private void OnLevelStarted()
	{
		gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<RR_GameManager>();
		soundsManager = GameObject.FindGameObjectWithTag("GameSoundManager").GetComponent<RR_SoundsManager>();
		rainGo = GameObject.FindGameObjectWithTag("Rain");
		
		// Same level names for which RR_SoundsManager gives the ambient source the rain loop.
		if(Application.loadedLevelName.Equals("level_4") ||
			Application.loadedLevelName.Equals("level_5") ||
				Application.loadedLevelName.Equals("level_8"))
		{
			rainGo.active = true;
			rainGo.GetComponent<ParticleSystem>().Play();
			
		}
		else
		{
			rainGo.active = false;
		}
	}

	private void GoToOffgame()
	{
		if(rainGo != null)
		{
			rainGo.active = false;
			rainGo.GetComponent<ParticleSystem>().Stop();			
		}
	
		isActive = false;
	}

	private void Awake()
	{
		isActive = false;
	}
	
	/// <summary>
	/// Does nothing until OnLevelStarted has found a rain object.
	/// </summary>
	private void OnRainStartTrigger()
	{
		if(rainGo != null)
		{
			rainGo.active = true;
			rainGo.GetComponent<ParticleSystem>().Play();			
			soundsManager.IsRaining(true);
		}
	}
	
	private void OnRainStopTrigger()
	{
		if(rainGo != null)
		{
			rainGo.active = false;		
			rainGo.GetComponent<ParticleSystem>().Stop();			
			soundsManager.IsRaining(false);
		}
	}
}
