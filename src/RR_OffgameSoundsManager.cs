/*
 * Plays the offgame interface sounds and music. Awake gives each sound its own AudioSource on this
 * GameObject, so a click does not cut off a jingle. Other code triggers the private Play methods
 * by name through SendMessage. Playback itself is handed to SoundsManager, which is also told the
 * current music clip. Start looks up the RR_Interface on the object tagged "Interface", and
 * PlayMusic needs that reference to read the interface state.
 */
using UnityEngine;
using pumpkin.text;



public class RR_OffgameSoundsManager : MonoBehaviour
{
    public AudioClip click;
    public AudioClip music;
    public AudioClip interfaceMusic;
    public AudioClip endGame;
    public AudioClip unlock;
    public AudioClip unlockPopup;
    public AudioClip rewardPanel;

    protected AudioSource musicSource;
    protected AudioSource logSource;
    protected AudioSource jingleSource;
    protected AudioSource unlockSource;
    protected AudioSource unlockPopupSource;
    protected AudioSource bgSource;
    protected AudioSource animSource;
    protected AudioSource rewardPanelSource;

    protected RR_Interface interfaces;

    private void Awake()
    {
        // set audio  
        musicSource =  gameObject.AddComponent<AudioSource>();
        // Music loops. Every other source plays once.
        musicSource.volume = 0.7f;
        musicSource.playOnAwake = false;
        musicSource.loop = true;

        logSource =  gameObject.AddComponent<AudioSource>();
        logSource.playOnAwake = false;
        logSource.volume = 1.0f;

        jingleSource =  gameObject.AddComponent<AudioSource>();
        jingleSource.playOnAwake = false;
        jingleSource.volume = 0.5f;


        unlockSource = gameObject.AddComponent<AudioSource>();
        unlockSource.playOnAwake = false;
        unlockSource.volume = 1.0f;

        unlockPopupSource = gameObject.AddComponent<AudioSource>();
        unlockPopupSource.playOnAwake = false;
        unlockPopupSource.volume = 1.0f;

        rewardPanelSource = gameObject.AddComponent<AudioSource>();
        rewardPanelSource.playOnAwake = false;
        rewardPanelSource.volume = 1.0f;

        bgSource =  gameObject.AddComponent<AudioSource>();
        bgSource.volume = 0.5f;
        bgSource.playOnAwake = false;
        bgSource.loop = false;

        animSource =  gameObject.AddComponent<AudioSource>();
        animSource.volume = 0.5f;
        animSource.playOnAwake = false;
        animSource.loop = false;
    }

    private void Start () {
        // Needs an object tagged "Interface" that carries RR_Interface, or PlayMusic fails when it
        // reads interfaces.State.
        interfaces = GameObject.FindGameObjectWithTag("Interface").GetComponent<RR_Interface>();
    }

    /// <summary>
    /// Starts the interface music only if it is not already the clip that is playing, and only on
    /// the start, reward or negative reward page. In any other case it returns without touching the
    /// source.
    /// </summary>
    private void PlayMusic(){
        Debug.Log("play music" + musicSource.isPlaying + "clip" + musicSource.clip + "int" + interfaceMusic);
        if(musicSource.clip != interfaceMusic || musicSource.isPlaying == false)
        {
	        if(interfaces.State == RR_Interface.StartPage || interfaces.State == RR_Interface.RewardPage || interfaces.State == RR_Interface.NegRewardPage)
	        {
                musicSource.clip = interfaceMusic;
                SoundsManager.Instance.musicClip = interfaceMusic;
                musicSource.volume = 0.9f;
            }
            else
            {
                return;
            }
        }
        else
        {
            return;
        }
        SoundsManager.Instance.PlayMusicSource(musicSource);
    }

    /// <summary>
    /// Always restarts the in-game track from the beginning, whatever is playing.
    /// </summary>
    private void PlayIngameMusic(){
        musicSource.volume = 0.9f;
        musicSource.clip = music;
        SoundsManager.Instance.musicClip = music;
        musicSource.time = 0;
        SoundsManager.Instance.PlayMusicSource(musicSource);
    }

    private void PlayClick(){
    	logSource.clip = click;
        SoundsManager.Instance.PlaySource(logSource);
    }

    private void PlayEndGame(){
        jingleSource.clip = endGame;
        SoundsManager.Instance.PlaySource(jingleSource);
    }

    private void PlayUnlock(){
        unlockSource.clip = unlock;
        SoundsManager.Instance.PlaySource(unlockSource);
    }

    private void PlayRewardPanel(){
        rewardPanelSource.clip = rewardPanel;
        SoundsManager.Instance.PlaySource(rewardPanelSource);
    }

    private void PlayUnlockPopup(){
        unlockPopupSource.clip = unlockPopup;
        SoundsManager.Instance.PlaySource(unlockPopupSource);
    }

    /// <summary>
    /// Clearing the clip makes the next PlayMusic see a different clip and start the interface
    /// music again.
    /// </summary>
    public void StopMusic()
    {
        musicSource.Stop();
        musicSource.clip = null;
    }
}
