/*
 * Shows mud and glass screen effects on the main camera for the player vehicle. Wheels entering
 * mud are counted, and while any wheel is in, Update runs a countdown on the TimeManager master
 * delta time. Each expiry may splash mud, then rearms the timer. OnStartRace stores the camera
 * ShowMud uses, so it must run before the first splash.
 */
using UnityEngine;


public class PlayerEffectsManger : MonoBehaviour 
{
    protected Rigidbody playerRB;
    protected GameObject mainCamera;

    protected bool isInMud;
    protected int mudCounter;

    /// <summary>
    /// A negative value means the mud countdown is stopped.
    /// </summary>
    protected float randomMudTimer = -1;

	// Use this for initialization
	void Start () 
    {
        playerRB = gameObject.transform.Find("veh_chassis_rb").gameObject.rigidbody;
        mudCounter = 0;
	}
	
	// Update is called once per frame
	void Update () 
    {
        float deltaTime = TimeManager.Instance.MasterSource.DeltaTime;

        if (randomMudTimer >= 0.0f)
        {
            randomMudTimer -= deltaTime;

            if (randomMudTimer < 0.0f)
            {
                ShowMud();
                // Every expiry rearms the timer for a random 0.25 to 1.5 seconds, even when the
                // speed check skipped the splash.
                randomMudTimer = Random.Range(0.25f, 1.5f);
            }
        }
	}

    private void ShowMud()
    {
        float speed = playerRB.velocity.magnitude;

        // Mud appears only above 10 units per second of chassis rigidbody speed.
        if (speed > 10.0f)
        {
            mainCamera.GetComponent<Effects2DController>().ShowEffect(Effects2DController.EffectType.MUD, 0.5f);
        }
    }

    private void ShowGlass()
    {
        GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Effects2DController>().ShowEffect(Effects2DController.EffectType.GLASS, -1.0f); 
    }    

    private void OnStartRace()
    {
        isInMud = false;
        mainCamera = GameObject.FindGameObjectWithTag("MainCamera").gameObject;
    }

    private void OnGlassCollision(float impactStrength)
    {
        // The int overload of Range excludes 100, so only 71 to 99 pass: roughly 29 in 100 weak
        // impacts still crack the glass.
        bool randomVal = Random.Range(0, 100) > 70;

        if (impactStrength > 0.6f || randomVal)
        {
            ShowGlass();
        }
    }  
    
    private void NotifyIntoMud(int wheelIndex)
    {
        mudCounter ++;
        isInMud = true;

        // Only the first wheel in starts the countdown, so more wheels entering don't reset a
        // running timer.
        if (mudCounter == 1)
        {
            randomMudTimer = 0.25f;            
        }
    }

    private void NotifyOufOfMud(int wheelIndex)
    {
        mudCounter --;
        // The countdown stops only once the count drops to zero.
        isInMud = mudCounter > 0;
  
        if (!isInMud)
        {
            randomMudTimer = -1;                       
        }
    }
}
