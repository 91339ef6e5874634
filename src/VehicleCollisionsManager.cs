/*
 * Collects the contacts that vehicles report during a physics step and merges the two reports of
 * the same pair. In the next FixedUpdate it turns each pair into OnHit calls on the
 * VehicleCollisionHandler components. Each car's intensity comes from how fast each car was
 * heading into the contact points. Separately it keeps attack bookkeeping, mapping attackers to
 * their targets and targets to their attackers, which CanAttack reads. Awake must register the
 * single instance, Start must create the dictionaries, and OnLevelStarted must find the game
 * manager before CanAttack is used.
 */
using System;
using System.Collections.Generic;
using DALTETEC.Core;
using UnityEngine;

public class VehicleCollisionsManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; handlers use it to reach the manager and drop
    /// contacts while it is null.
    /// </summary>
    protected static VehicleCollisionsManager instance = null;
    public static VehicleCollisionsManager Instance
    {
        get
        {
            return instance;
        }
    }

    public class VehicleCollisionData
    {
        public GameObject go;
        public Collision collision;
        public Collision collision2;
        public Vector3 relativePos;
        public Vector3 relativePos2;
    }

    public class VehicleCollisionHit
    {
        public GameObject go;
        public Collision collision;
        public float intensity;
        public Vector3 relativePos;
        public Vector3 relativePos2;
    }

    /// <summary>
    /// Contacts buffered for the current step, keyed by the "reporterId-otherId" pair string.
    /// </summary>
    protected Dictionary<string, VehicleCollisionData> collisions;
    /// <summary>
    /// Maps each attacker id to the ids it is attacking; underAttackList maps the reverse, and both
    /// may hold repeats.
    /// </summary>
    protected Dictionary<string, List<string>> attackList;
    protected Dictionary<string, List<string>> underAttackList;
    protected RR_GameManager gameManager;

    /// <summary>
    /// Quads may never attack trucks. During a race, an attack is allowed only if the attacker has
    /// no current targets and the target has fewer than 3 attackers; outside a race it is always
    /// refused.
    /// </summary>
    public bool CanAttack(string vehicleId, string opponentVehicleId)
    {
        string vehicleStringId = gameManager.GetVehicleStringIdFromName(vehicleId);
        string opponentStringId = gameManager.GetVehicleStringIdFromName(opponentVehicleId);

        switch (vehicleStringId)
        {
            case "quad":
                if (opponentStringId.Equals("truck"))
                    return false;
                break;
        }

        if (gameManager.GameState == RR_GameManager.GameStates.Race)
        {
            List<string> attackers;
            if (!attackList.TryGetValue(vehicleId, out attackers) || attackers.Count == 0)
            {
                List<string> underAttackers;
                if (!underAttackList.TryGetValue(opponentVehicleId, out underAttackers) || underAttackers.Count < 3)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Adds the pair to both lists; repeats are kept, so each notify needs its own NotifyAttackEnd
    /// to clear.
    /// </summary>
    public void NotifyAttack(string vehicleId, string opponentVehicleId)
    {
        //es de quien sale el golpe
        List<string> attackers;
        if (!attackList.TryGetValue(vehicleId, out attackers))
        {
            attackers = new List<string>();
            attackers.Add(opponentVehicleId);
        }
        else
        {
            attackers.Add(opponentVehicleId);
        }
        attackList[vehicleId] = attackers;

        //es de quien recibe el golpe
        List<string> underAttackers;
        if (!underAttackList.TryGetValue(opponentVehicleId, out underAttackers))
        {
            underAttackers = new List<string>();
            underAttackers.Add(vehicleId);
        }
        else
        {
            underAttackers.Add(vehicleId);
        }
        underAttackList[opponentVehicleId] = underAttackers;
    }

    /// <summary>
    /// Removes one matching entry from each list; it expects both lists to exist from an earlier
    /// NotifyAttack with the same ids.
    /// </summary>
    public void NotifyAttackEnd(string vehicleId, string opponentVehicleId)
    {
        List<string> attackers;
        attackList.TryGetValue(vehicleId, out attackers);
        attackers.Remove(opponentVehicleId);

        List<string> underAttackers;
        underAttackList.TryGetValue(opponentVehicleId, out underAttackers);
        underAttackers.Remove(vehicleId);
    }

    void Awake()
    {
        // Only one manager may exist at a time.
        Asserts.Assert(null == instance);

        instance = this;
    }

    void OnDestroy()
    {
        Asserts.Assert(this == instance);

        instance = null;
    }

    void Start()
    {
        collisions = new Dictionary<string, VehicleCollisionData>();
        attackList = new Dictionary<string, List<string>>();
        underAttackList = new Dictionary<string, List<string>>();
    }

    void FixedUpdate()
    {
        // Each buffered pair is handled once, with the reporter as handler 1 and the other object
        // as handler 2.
        foreach (KeyValuePair<string, VehicleCollisionData> collisionData in collisions)
        {
            GameObject go = collisionData.Value.go;
            Collision collision = collisionData.Value.collision;
            Vector3 relativePos = collisionData.Value.relativePos;
            Vector3 relativePos2 = collisionData.Value.relativePos2;

            // Skips pairs whose reporter has been destroyed or whose collider is gone since the
            // report.
            if (go != null && collision.collider != null)
            {
                VehicleCollisionHandler vehicleCollisionHandler = go.GetComponent<VehicleCollisionHandler>();
                VehicleCollisionHandler vehicleCollisionHandler2 = collision.gameObject.GetComponent<VehicleCollisionHandler>();

                // The other object is not a vehicle, such as a wall, so only the reporter gets a
                // hit, at a fixed 0.5 intensity.
                if (vehicleCollisionHandler2 == null)
                {
                    if (vehicleCollisionHandler.isActive)
                    {
                        VehicleCollisionHit vehicleCollisionHit = new VehicleCollisionHit();
                        vehicleCollisionHit.go = collision.gameObject;
                        vehicleCollisionHit.intensity = 0.5f;
                        vehicleCollisionHit.collision = collision;
                        vehicleCollisionHit.relativePos = relativePos;
                        vehicleCollisionHit.relativePos2 = relativePos2;

                        vehicleCollisionHandler.OnHit(vehicleCollisionHit);
                    }
                }
                else
                {
                    float intensity1 = 0.0f;
                    float intensity2 = 0.0f;

                    int k;
                    Vector3 dir;
                    // For each contact, the approach speed is the previous-step velocity along the
                    // direction from the previous position to the contact point; only positive
                    // parts are summed.
                    for (k = 0; k < collision.contacts.Length; k++)
                    {
                        dir = (collision.contacts[k].point - vehicleCollisionHandler.PrevPos).normalized;
                        float speed1 = Vector3.Dot(vehicleCollisionHandler.PrevVel, dir);
                        if (speed1 > 0)
                        {
                            intensity1 += speed1;
                        }

                        dir = (collision.contacts[k].point - vehicleCollisionHandler2.PrevPos).normalized;
                        float speed2 = Vector3.Dot(vehicleCollisionHandler2.PrevVel, dir);
                        if (speed2 > 0)
                        {
                            intensity2 += speed2;
                        }
                    }

                    float perCent1 = 0.0f;
                    float perCent2 = 0.0f;

                    // When neither car was moving toward the contacts, both get zero intensity, so
                    // OnHit plays only sound.
                    if (intensity1 <= 0.0f && intensity2 <= 0.0f)
                    {
                        perCent1 = 0.0f;
                        perCent2 = 0.0f;
                    }
                    else
                    {
                        if (intensity1 < 0.0f)
                        {
                            perCent1 = 1.0f;
                        }
                        else if (intensity2 < 0.0f)
                        {
                            perCent2 = 1.0f;
                        }
                        else
                        {
                            // The faster car gets the smaller share, then the smaller share is
                            // halved; speeds 6 and 2 give 0.25 and 0.75, and then 0.125 and 0.75.
                            perCent1 = Mathf.Clamp(1.0f - intensity1 / (intensity1 + intensity2), 0.0f, 1.0f);
                            perCent2 = Mathf.Clamp(1.0f - intensity2 / (intensity1 + intensity2), 0.0f, 1.0f);

                            if (perCent1 > perCent2)
                                perCent2 *= 0.5f;
                            else if (perCent2 > perCent1)
                                perCent1 *= 0.5f;
                        }
                    }

                    VehicleCollisionHit vehicleCollisionHit1 = new VehicleCollisionHit();
                    // go names the other object, so the handler's relativePos stays in its own
                    // local space.
                    vehicleCollisionHit1.go = collision.gameObject;
                    vehicleCollisionHit1.intensity = perCent1;
                    vehicleCollisionHit1.collision = collision;
                    vehicleCollisionHit1.relativePos = relativePos;
                    vehicleCollisionHit1.relativePos2 = relativePos2;

                    vehicleCollisionHandler.OnHit(vehicleCollisionHit1);

                    VehicleCollisionHit vehicleCollisionHit2 = new VehicleCollisionHit();
                    vehicleCollisionHit2.go = go;
                    vehicleCollisionHit2.intensity = perCent2;
                    // The other car's own report, when it came, so its push follows its own view.
                    vehicleCollisionHit2.collision = collisionData.Value.collision2 != null ? collisionData.Value.collision2 : collision;
                    // The positions are swapped so this handler also reads the contact in its own
                    // local space.
                    vehicleCollisionHit2.relativePos = relativePos2;
                    vehicleCollisionHit2.relativePos2 = relativePos;

                    vehicleCollisionHandler2.OnHit(vehicleCollisionHit2);
                }

            }
        }

        // A new dictionary lets the next step start with an empty buffer.
        collisions = new Dictionary<string, VehicleCollisionData>();
    }

    public void OnCollision(GameObject go, Collision collision)
    {
        // unicidad
        string goId = go.GetInstanceID().ToString();
        string otherId = collision.gameObject.GetInstanceID().ToString();
        // Keys join the two objects' ids in both orders, so A-hits-B and B-hits-A in the same step
        // are processed once; B's report of the contact is kept for B's side.
        string key1 = goId + "-" + otherId;
        string key2 = otherId + "-" + goId;

        VehicleCollisionData reported;
        // If the other car already reported this contact this step, its pair entry keeps this
        // report as collision2 and no new entry is made.
        if (collisions.TryGetValue(key2, out reported))
        {
            reported.collision2 = collision;
            return;
        }
        // Repeat reports in the same direction within one step are dropped.
        if (collisions.ContainsKey(key1))
        {
            return;
        }

        VehicleCollisionData vehicleCollisionData = new VehicleCollisionData();
        vehicleCollisionData.go = go;
        vehicleCollisionData.collision = collision;
        // Only the first contact point is stored, once in each object's local space.
        vehicleCollisionData.relativePos = go.transform.InverseTransformPoint(collision.contacts[0].point);
        vehicleCollisionData.relativePos2 = collision.gameObject.transform.InverseTransformPoint(collision.contacts[0].point);

        collisions.Add(key1, vehicleCollisionData);
    }

    void OnLevelStarted()
    {
        // CanAttack needs this reference, so attacks cannot be checked before the level starts.
        gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<RR_GameManager>();
    }
}
