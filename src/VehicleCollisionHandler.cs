/*
 * Handles one vehicle's physics contacts. Each physics step it records the body's velocity,
 * position and angular velocity, then hands contacts other than ramps and ground to the
 * VehicleCollisionsManager singleton. The manager later calls OnHit back with an intensity it has
 * worked out. From that, OnHit spawns debris, pushes this car according to the two cars' relative
 * strength, and may start a spectacular crash with scoring, a UI flyer and camera effects.
 * Messages switch it on and off: Awake and GoToOffgame turn it off, OnLevelStarted and Resurrect
 * turn it on, and OnLevelSetupped must run before any OnHit, because OnHit reads humanTrackData.
 */
using System;
using DALTETEC.Core;
using UnityEngine;

public class VehicleCollisionHandler : MonoBehaviour
{
    /// <summary>
    /// Particle prefab cloned at the first contact point for every hit with positive intensity,
    /// parented to this vehicle and destroyed after 2 seconds.
    /// </summary>
    public ParticleSystem debrisSrc;
    /// <summary>
    /// Gates OnCollisionEnter and OnHit; the manager also checks it before it delivers a hit from a
    /// contact with something that is not a vehicle.
    /// </summary>
    public bool isActive;
    /// <summary>
    /// Weighed against the other car's strength to split the push; strength 1 against 3 gives this
    /// car pushShare 0.75.
    /// </summary>
    public float strength;

    protected RR_GameManager gameManager;
    protected RR_Interface interfaces;
    protected Health healthRef;
    protected VehiclePhysics vehiclePhysics;
    protected Rigidbody rb;
    protected VehicleTrackData trackData;
    /// <summary>
    /// The player's track data, found in OnLevelSetupped; OnHit drops hits while this vehicle is
    /// more than 20 track units behind it.
    /// </summary>
    protected VehicleTrackData humanTrackData;
    /// <summary>
    /// Set from the vehicle type in OnLevelStarted; for any other type it stays 0, so the
    /// crash-from-behind thresholds become 0.
    /// </summary>
    protected float vehicleLength;
    protected string vehicleType;
    protected RR_VehicleSounds vehicleSounds;
    protected VehiclePhysics lastOpponent;

    public class VehicleCollisionData
    {
        public Collision collision;
        public float intensity;
    }

    protected float lastOpponentHitTimer = -1.0f;
    protected float lastWallHitTimer = -1.0f;
    protected float lastStartRampHitTimer = -1.0f;
    /// <summary>
    /// -1 means no crash yet; OnHit uses it to keep spectacular crashes at least 10 seconds apart.
    /// </summary>
    protected float lastSpectacularCrashTime = -1.0f;
    /// <summary>
    /// Snapshots taken in FixedUpdate, which runs before the physics step whose contacts are
    /// reported, so the manager sees the motion from before the impact.
    /// </summary>
    protected Vector3 prevVel;
    protected Vector3 prevPos;
    protected Vector3 prevAngVel;
    protected bool isOpponent;
    protected bool isTruck;

    public Vector3 PrevVel
    {
        get { return prevVel; }
    }
    public Vector3 PrevPos
    {
        get { return prevPos; }
    }
    public Vector3 PrevAngVel
    {
        get { return prevAngVel; }
    }

    void Awake()
    {
        // Starts inactive so that contacts made before the level starts are ignored.
        isActive = false;
    }

    void Start()
    {
        healthRef = GetComponent<Health>();
        vehiclePhysics = GetComponent<VehiclePhysics>();
        trackData = GetComponent<VehicleTrackData>();
        vehicleSounds = GetComponent<RR_VehicleSounds>();
        rb = GetComponent<Rigidbody>();
        // Any vehicle whose parent is not tagged Player counts as an opponent; the truck test is a
        // case-sensitive check on the parent's name.
        isOpponent = transform.parent.gameObject.tag != "Player";
        isTruck = transform.parent.gameObject.name.Contains("truck");

        prevVel = new Vector3(0, 0, 0);
        prevPos = new Vector3(0, 0, 0);
        prevAngVel = new Vector3(0, 0, 0);

        lastOpponentHitTimer = -1.0f;
        lastWallHitTimer = -1.0f;
        lastStartRampHitTimer = -1.0f;
        lastSpectacularCrashTime = -1.0f;

        lastOpponent = null;
    }

    void FixedUpdate()
    {
        // These feed PrevVel, PrevPos and PrevAngVel, which the manager uses to work out approach
        // speeds and OnCollisionEnter uses to restore spin.
        prevVel = rb.velocity;
        prevPos = rb.position;
        prevAngVel = rb.angularVelocity;
    }

    void Resurrect()
    {
        isActive = true;
    }

    void OnCollisionEnter(Collision collision)
    {
        if (!isActive)
            return;

        if (collision.transform == null)
            return;

        // Names are lowered first, so colliders named "Ramp..." or "GROUND..." are skipped too,
        // and driving over them never counts as a hit.
        string colName = collision.collider.name.ToLower();
        if (colName.StartsWith("ramp") || colName.StartsWith("ground"))
        {
            return;
        }

        // Without a manager instance the contact is simply dropped.
        if (VehicleCollisionsManager.Instance != null)
        {
            VehicleCollisionsManager.Instance.OnCollision(gameObject, collision);

            // Puts back the angular velocity from before the contact so the hit does not spin the
            // car; the push is applied later through OnHit.
            rigidbody.angularVelocity = prevAngVel;

            return;
        }
    }
    /// <summary>
    /// Called by the manager in its FixedUpdate with go set to the other object and intensity
    /// usually in 0..1, or 0.5 for non-vehicle contacts.
    /// </summary>
    public void OnHit(VehicleCollisionsManager.VehicleCollisionHit vehicleCollisionHit)
    {
        if (!isActive)
            return;

        // Example: player at 150, this car at 125, so 125 < 130 and the hit is ignored.
        if (trackData.TrackPosition < humanTrackData.TrackPosition - 20.0f)
            return;


        vehicleCollisionHit.intensity = Mathf.Clamp(vehicleCollisionHit.intensity, 0.0f, 100.0f);

        // The sound uses the raw relative speed, so it plays even for zero-intensity hits.
        vehicleSounds.SendMessage("PlayCollisionSound", vehicleCollisionHit.collision.relativeVelocity.magnitude);

        float time = TimeManager.Instance.MasterSource.TotalTime;

        VehiclePhysics hitVehiclePhysics = vehicleCollisionHit.go.GetComponent<VehiclePhysics>();
        bool hitAnotherVehicle = (hitVehiclePhysics != null);
        if (hitAnotherVehicle)
        {
            // Noted for any vehicle hit, whatever its intensity.
            lastOpponentHitTimer = time;
        }

        if (vehicleCollisionHit.intensity > 0.0f)
        {
            ParticleSystem debris = (ParticleSystem)Instantiate(debrisSrc, vehicleCollisionHit.collision.contacts[0].point, Quaternion.identity);
            debris.gameObject.transform.parent = gameObject.transform;
            Destroy(debris.gameObject, 2.0f);

            if (hitAnotherVehicle)
            {
                //se calculan fuerzas...
                float oppStrength = hitVehiclePhysics.gameObject.GetComponent<VehicleCollisionHandler>().strength;

                float pushShare = 0.0f;
                // With both strengths at 0 the share stays 0, so the push is zero and there is no
                // division by zero.
                if ((strength + oppStrength) > 0.0f)
                {
                    pushShare = (oppStrength / (strength + oppStrength));
                }

                Vector3 impactDir = vehicleCollisionHit.collision.relativeVelocity.normalized;
                // The vertical part is zeroed after normalizing, so a sloped impact pushes with
                // less than unit length.
                impactDir.y = 0.0f;
                Vector3 relVel = vehicleCollisionHit.collision.relativeVelocity;

                // Even a zero-intensity hit keeps 35% of the force. Example: pushShare 0.75 and intensity
                // 0.6 give 0.75 * 0.74 = 0.555.
                float impactStrength = pushShare * (0.35f + 0.65f * vehicleCollisionHit.intensity);

                // Example: relative speed 10 and impactStrength 0.555 give an impulse of 10 *
                // 0.555 * 800 = 4440 along impactDir.
                rigidbody.AddForce(relVel.magnitude * impactDir * impactStrength * 800.0f, ForceMode.Impulse);

                // Lets other components on this object react to the computed strength.
                SendMessage("OnCollisionWithStrength", impactStrength);


                // spectacular crash

                if (vehicleCollisionHit.intensity >= 0.6f && impactStrength >= 0.5f)
                {
                    // A crash also needs intensity ≥ 0.6 and impactStrength ≥ 0.5, and only a
                    // player car or an opponent struck by the player qualifies.
                    if (!isOpponent || hitVehiclePhysics.gameObject.transform.parent.tag == "Player")
                    {
                        Vector3 relativePos;
                        // relativePos is in the reporting car's local space and relativePos2 in
                        // the other's; this picks the contact point in this car's own space.
                        if (vehicleCollisionHit.go == gameObject)
                        {
                            relativePos = vehicleCollisionHit.relativePos2;
                        }
                        else
                        {
                            relativePos = vehicleCollisionHit.relativePos;
                        }

                        bool isCrashFromBehind = false;

                        // Player: the contact lies more than 40% of the length behind and the car
                        // faces along the track; for a rally car (4.4) that means z < -1.76.
                        if (!isOpponent && relativePos.z < -vehicleLength * 0.4f &&
                            Vector3.Dot(trackData.TokenTangent, transform.forward) > 0.65f)
                        {
                            isCrashFromBehind = true;
                        }

                        if (isOpponent)
                        {
                            // Opponents: 45% of the length behind, 55% for quads; a buggy gets
                            // -1.8, a quad -0.935. Hits from trucks never count as from behind.
                            float zThreshold = -vehicleLength * 0.45f;
                            if (vehicleType.Equals("quad"))
                                zThreshold = -vehicleLength * 0.55f;

                            if (relativePos.z < zThreshold && !hitVehiclePhysics.gameObject.transform.parent.name.Contains("truck"))
                            {
                                isCrashFromBehind = true;
                            }
                        }

                        // Trucks never start a spectacular crash, and no vehicle starts one within
                        // 10 seconds of its last.
                        if (!isCrashFromBehind && (time - lastSpectacularCrashTime) > 10.0f &&
                            !isTruck)
                        {
                            LevelRoot.Instance.BroadcastMessage("OnSpectacularCrash", gameObject);

                            gameObject.SendMessage("StartSpectacularCrash", vehicleCollisionHit.collision.contacts[0].point);
                            lastSpectacularCrashTime = time;

                            // The token passed to the flyer; the player's variant replaces it
                            // below.
                            string collStr = "{collision_ok}";
                            if (!isOpponent)
                            {
                                transform.parent.SendMessage("OnGlassCollision", impactStrength, SendMessageOptions.DontRequireReceiver);

                                // Credits the attack against the struck vehicle's race data.
                                interfaces.OnAttackDone(vehicleCollisionHit.go.GetComponent<VehicleRaceData>());
                                collStr = "{collision_ko}";

                                DepthOfFieldController.DepthOfFieldEffectData depthOfFieldData = new DepthOfFieldController.DepthOfFieldEffectData();
                                depthOfFieldData.startTime = time;
                                depthOfFieldData.duration = 1.5f;
                                depthOfFieldData.intensity = 1.0f;
                                GameCamera.Instance.gameObject.GetComponent<DepthOfFieldController>().StartDepthOfFieldEffect(depthOfFieldData);
                            }
                            else
                            {
                                gameManager.AddScore(1000);
                            }

                            // The flyer sits just right of and below screen center; 1920x1080
                            // gives (990, 545).
                            int XcenterScreen = (int)(Screen.width * 0.5f) + 30;
                            int YcenterScreen = (int)(Screen.height * 0.5f) + 5;

                            GameObject.FindGameObjectWithTag("Interface").GetComponent<RR_Interface>().SendMessage("CreateFlyier", new RR_Interface.FlyiersOptions(RR_Interface.FlyiersOptions.FlyierType.CollisionText, collStr, XcenterScreen, YcenterScreen));
                        }
                    }
                }


                // Shake only when the player is the weaker or equal car. Example: intensity 0.5
                // and a strength gap of 2 give shakeStrength 1.1, duration 2.2 and intensity 5.5.
                if (!isOpponent && this.strength <= oppStrength)
                {
                    float shakeStrength = 0.1f + vehicleCollisionHit.intensity * (oppStrength - this.strength);

                    GameCamera.ShakeData shake = new GameCamera.ShakeData(TimeManager.Instance.MasterSource.TotalTime, 2.0f * shakeStrength, 5.0f * shakeStrength, true);
                    GameCamera.Instance.StartShake(shake);
                }

                if (!isOpponent)
                {
                    // Example: pushShare 0.75 and intensity 0.6 give 0.45, so duration 0.54 and
                    // intensity 0.225.
                    float depthTime = pushShare * vehicleCollisionHit.intensity;

                    DepthOfFieldController.DepthOfFieldEffectData depthOfFieldData = new DepthOfFieldController.DepthOfFieldEffectData();
                    depthOfFieldData.startTime = time;
                    depthOfFieldData.duration = depthTime * 1.2f;
                    depthOfFieldData.intensity = depthTime * 0.5f;
                    GameCamera.Instance.gameObject.GetComponent<DepthOfFieldController>().StartDepthOfFieldEffect(depthOfFieldData);
                }
            }
        }
    }

    void OnLevelStarted()
    {
        // Both objects are looked up by tag; OnHit needs them both.
        gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<RR_GameManager>();
        interfaces = GameObject.FindGameObjectWithTag("Interface").GetComponent<RR_Interface>();

        isActive = true;
        vehicleLength = 0;

        // The type string comes from the parent's name and also sets the opponent rear-hit
        // threshold in OnHit.
        vehicleType = gameManager.GetVehicleStringIdFromName(transform.parent.gameObject.name);

        switch (vehicleType)
        {
            case "quad":
                vehicleLength = 1.7f;
                break;
            case "buggy":
                vehicleLength = 4.0f;
                break;
            case "rally":
                vehicleLength = 4.4f;
                break;
            case "truck":
                vehicleLength = 5.5f;
                break;
        }
    }

    void OnLevelSetupped()
    {
        // Searches the Player-tagged object's children, since the track data sits below the
        // vehicle's parent.
        humanTrackData = GameObject.FindGameObjectWithTag("Player").GetComponentInChildren<VehicleTrackData>();
    }

    void GoToOffgame()
    {
        // Stops any further collision handling until Resurrect or OnLevelStarted.
        isActive = false;
    }
}
