/*
 * Steers an AI racing car each frame by choosing a lateral track offset (Trasversal, clamped to
 * -1..1) and a look-ahead point, then writing a target position, a target speed and a brake flag
 * into VehicleAIBase. Update first reads the sensor's neighbour regions to decide whether to
 * change lanes. It may then pursue the human player's car through a timed approach, and finally
 * pushes the offset away from obstacles and onto the centre of ramps gathered from the current and
 * next track tokens. OnLevelStarted must run before any attack can begin, because it finds the
 * collision manager, game manager and player car. OnStartRace seeds the smoothed offset and
 * staggers the first attack check. Update and OnCollisionEnter share the attack state fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DALTETEC.Racing;
using DALTETEC.Math;

public class RR_VehicleAi : MonoBehaviour {

	protected VehicleCollisionsManager vehicleCollisionsManager;

	protected RR_GameManager gameManager;

	protected AIBalancer aiBalancer;

	/// <summary>
	/// Written to aiBase.targetSpeed every frame, and also the upper bound when braking behind a
	/// close car.
	/// </summary>
	public float limitSpeed;

	public Transform debugTarget;

	/// <summary>
	/// Total time of the last attack check; checks run at most once per 5 s. OnStartRace pushes it
	/// 0 to 5 s into the future, so cars do not all check on the same frame.
	/// </summary>
	protected float lastCheckAttackTimer;

	/// <summary>
	/// Look-ahead at standstill; current speed times lookAheddCoeffSpeed is added to it. Example:
	/// speed 20 gives 10 + 20 * 0.9 = 28.
	/// </summary>
	public float lookAheadMin = 10f;

	public float lookAheddCoeffSpeed = 0.9f;

	/// <summary>
	/// Total time when the current opponent was chosen; the attack can only end by timeout once 20
	/// s have passed since then.
	/// </summary>
	protected float startAttackTimer;

	/// <summary>
	/// Total time when this car entered striking range of the opponent, or -1 while out of range;
	/// it drives the 1 s and 1.5 s attack phases.
	/// </summary>
	protected float attackTimer;

	/// <summary>
	/// True only while the final ramming phase holds; OnCollisionEnter counts a hit only then.
	/// </summary>
	protected bool attacking;

	protected bool attackDone;

	/// <summary>
	/// Car currently being pursued, or null. Only humanOpponent is ever assigned here.
	/// </summary>
	protected VehicleTrackData attackingOpponent;

	protected VehicleTrackData humanOpponent;

	protected VehicleTrackData attackingTarget;

	protected string gameObjectName;

	protected string humanGameObjectName;

	protected VehiclePhysics vehiclePhysics;

	protected VehicleAIBase aiBase;

	protected VehicleTrackData trackData;

	/// <summary>
	/// Smoothed offset actually used to evaluate the target point; it follows targetSensorTrasv at
	/// 0.65 per second unless snapped.
	/// </summary>
	protected float targetTrasv;

	/// <summary>
	/// Applied look-ahead; it drops at once to a smaller wanted value but grows by only 5 units per
	/// second.
	/// </summary>
	protected float lookAheadDistance;

    public float evadeWidth = 0.45f;

    protected FollowVehicle followVehicle;

    /// <summary>
    /// Update dereferences these sibling components without null checks, so each is expected on
    /// this GameObject.
    /// </summary>
    private void Awake()
    {
        vehiclePhysics = base.gameObject.GetComponent<VehiclePhysics>();
        aiBase = base.gameObject.GetComponent<VehicleAIBase>();
        trackData = base.gameObject.GetComponent<VehicleTrackData>();
        aiBalancer = base.gameObject.GetComponent<AIBalancer>();
        lastCheckAttackTimer = -1f;
        lookAheadDistance = 10f;
    }


	/// <summary>
	/// Marks an attack done only when the final phase is active and the contact belongs to the
	/// pursued car. Resetting attackTimer restarts the approach timing. attackDone lets the next
	/// 5-second check end the attack after 20 s, even while still close.
	/// </summary>
	private void OnCollisionEnter(Collision collision)
	{
		if (attackingOpponent != null && attacking) {
			if (collision.transform == null) {
				return;
			}

			if (collision.collider == null) {
				return;
			}
			if (collision.collider.gameObject.GetComponent<VehicleTrackData> () == attackingOpponent) {
                UnityEngine.Debug.Log("ATTACKDONE!!!");
				attackDone = true;
				attackTimer = -1f;
			}

		}
	}



    /// <summary>
    /// For each blocked interval containing targetLat, pushes it 0.075 past the nearer edge, or
    /// past the other edge if the nearer one lies beyond ±0.95. Example: interval [-0.2, 0.3],
    /// targetLat 0.2: the max edge is nearer (0.1 vs 0.4), so targetLat becomes 0.375. Intervals
    /// are checked in list order, so a push can land inside a later interval and be moved again.
    /// Returns true if any interval contained targetLat when it was checked.
    /// </summary>
    private bool AvoidTrasversalMalus(List<AvoidObstacleInfo> trasversalMalus, ref float targetLat, bool bestTrasv = false)
    {
        bool hasBeenModified = false;
        const float realLimit = 0.95f;
        const float offset = 0.075f;
        for (int c = 0; c < trasversalMalus.Count; c++)
        {
            if (targetLat >= trasversalMalus[c].trasvMin && targetLat <= trasversalMalus[c].trasvMax)
            {
                hasBeenModified = true;
                float trasvMinDiff = Mathf.Abs(targetLat - trasversalMalus[c].trasvMin);
                float trasvMaxDiff = Mathf.Abs(targetLat - trasversalMalus[c].trasvMax);
                if (trasvMinDiff > trasvMaxDiff)
                {
                    // If both edges are beyond the ±0.95 limit, targetLat stays inside the
                    // interval.
                    if (trasversalMalus[c].trasvMax < realLimit)
                    {
                        targetLat = trasversalMalus[c].trasvMax + offset;
                    }
                    else if (trasversalMalus[c].trasvMin > -realLimit)
                    {
                        targetLat = trasversalMalus[c].trasvMin - offset;
                    }

                }
                else
                {
                    if (trasversalMalus[c].trasvMin > -realLimit)
                    {
                        targetLat = trasversalMalus[c].trasvMin - offset;
                    }
                    else if (trasversalMalus[c].trasvMax < realLimit)
                    {
                        targetLat = trasversalMalus[c].trasvMax + offset;
                    }
                }
            }
        }
        // Recentres targetLat in its free gap: finds the nearest interval edge below and above it,
        // starting from the track bounds -1 and 1, and takes the midpoint. Example: edges -0.5 and
        // 0.4 around 0 give -0.05; an empty list gives 0. Edges exactly equal to targetLat are
        // ignored.
        if (bestTrasv)
        {
            const float realMin = -1f;
            const float realMax = 1f;
            float minBLimit = realMin;
            float maxBLimit = realMax;
            for (int c = 0; c < trasversalMalus.Count; c++)
            {

                if (trasversalMalus[c].trasvMin < targetLat && trasversalMalus[c].trasvMin > minBLimit)
                {
                    minBLimit = trasversalMalus[c].trasvMin;
                }
                if (trasversalMalus[c].trasvMin > targetLat && trasversalMalus[c].trasvMin < maxBLimit)
                {
                    maxBLimit = trasversalMalus[c].trasvMin;
                }
                if (trasversalMalus[c].trasvMax < targetLat && trasversalMalus[c].trasvMax > minBLimit)
                {
                    minBLimit = trasversalMalus[c].trasvMax;
                }
                if (trasversalMalus[c].trasvMax > targetLat && trasversalMalus[c].trasvMax < maxBLimit)
                {
                    maxBLimit = trasversalMalus[c].trasvMax;
                }
            }
            targetLat = minBLimit + (maxBLimit - minBLimit) * 0.5f;
        }

        return hasBeenModified;
    }

    /// <summary>
    /// Returns the lateral span of every ramp whose track span overlaps the window trackPosToCheck
    /// ±5; the list is empty when none does.
    /// </summary>
    private List<AvoidObstacleInfo> CheckRamps(List<ObstaclesHandler.ObstacleInfo> ramps, float trackPosToCheck)
    {
        List<AvoidObstacleInfo> ri = new List<RR_VehicleAi.AvoidObstacleInfo>();
        for (int c = 0; c < ramps.Count; c++)
        {
            // Check if it's on the same track position OK
            if (ramps[c].trackPosMin < trackPosToCheck + 5f && ramps[c].trackPosMax > trackPosToCheck - 5f)
            {
                AvoidObstacleInfo info = new AvoidObstacleInfo();
                info.trasvMin = ramps[c].trasvMin;
                info.trasvMax = ramps[c].trasvMax;
                ri.Add(info);
            }
        }
        return ri;
    }

        /// <summary>
        /// Uses the same ±5 window as CheckRamps, but for obstacles. A listed entry overlapped by
        /// an incoming interval's endpoint is widened in place to cover that interval.
        /// </summary>
        private List<AvoidObstacleInfo> GetTrasversalMalus(List<ObstaclesHandler.ObstacleInfo> obstacles, float trackPosToCheck, bool debug = false)
    {
        List<AvoidObstacleInfo> avoidTrasversalMalusInfo = new List<RR_VehicleAi.AvoidObstacleInfo>();
        for (int c = 0; c < obstacles.Count; c++)
        {
            // Check if it's on the same track position OK
            if (obstacles[c].trackPosMin < trackPosToCheck + 5f && obstacles[c].trackPosMax > trackPosToCheck - 5f)
            {
                AvoidObstacleInfo info = new AvoidObstacleInfo();
                info.trasvMin = obstacles[c].trasvMin;
                info.trasvMax = obstacles[c].trasvMax;
                avoidTrasversalMalusInfo.Add(info);

                if (avoidTrasversalMalusInfo.Count == 0)
                {
                    avoidTrasversalMalusInfo.Add(info);
                }
                else
                {
                    for (int i = 0; i < avoidTrasversalMalusInfo.Count; i++)
                    {
                        if ((info.trasvMin >= avoidTrasversalMalusInfo[i].trasvMin && info.trasvMin <= avoidTrasversalMalusInfo[i].trasvMax) ||
                           (info.trasvMax >= avoidTrasversalMalusInfo[i].trasvMin && info.trasvMax <= avoidTrasversalMalusInfo[i].trasvMax)
                           )
                        {
                            avoidTrasversalMalusInfo[i].trasvMin = Mathf.Min(avoidTrasversalMalusInfo[i].trasvMin, info.trasvMin);
                            avoidTrasversalMalusInfo[i].trasvMax = Mathf.Max(avoidTrasversalMalusInfo[i].trasvMax, info.trasvMax);
                        }
                        else
                        {
                            avoidTrasversalMalusInfo.Add(info);
                        }
                    }
                }
            }
        }
        return avoidTrasversalMalusInfo;
    }

	/// <summary>
	/// Ages are measured as totalTime minus a stored master-clock time, so every timer in this
	/// class uses TimeManager's clock.
	/// </summary>
	private void Update()
    {
        float totalTime = TimeManager.Instance.MasterSource.TotalTime;
        float deltaTime = TimeManager.Instance.MasterSource.DeltaTime;
        TrackBranch trackBranch = trackData.TrackBranch;
        Token trackToken = trackData.Token;

        // With no track placement the method returns early, and aiBase keeps its previous targets.
        if (trackBranch == null || trackToken == null)
            return;

        float currentLookAheadDistance = lookAheadMin + vehiclePhysics.CurrentSpeed * lookAheddCoeffSpeed;
        // Lowered by lane changes, attacks and obstacles. It only scales the look-ahead distance;
        // the speed sent to aiBase comes from limitSpeed.
        float targetSpeedCoeff = 1f;
        // When false, targetTrasv snaps to the new offset instead of moving toward it at 0.65 per
        // second.
        bool mustLerpTrasv = true;
        // Custom evasion by side
        float targetSensorTrasv = 0;

        GameObject frontRightNeighbour = aiBase.sensor.GetNearestNeighbour(VehicleAISensor.Region.FrontRight);
        GameObject frontNeighbour = aiBase.sensor.GetNearestNeighbour(VehicleAISensor.Region.Front);
        GameObject frontLeftNeighbour = aiBase.sensor.GetNearestNeighbour(VehicleAISensor.Region.FrontLeft);
        VehicleTrackData frontRightTrackData = frontRightNeighbour == null ? null : frontRightNeighbour.GetComponent<VehicleTrackData>();
        VehicleTrackData frontTrackData = frontNeighbour == null ? null : frontNeighbour.GetComponent<VehicleTrackData>();
        VehicleTrackData frontLeftTrackData = frontLeftNeighbour == null ? null : frontLeftNeighbour.GetComponent<VehicleTrackData>();
        // Lateral width, in Trasversal units, used to decide whether a sensed car really sits in a
        // side region.
        float sensorWidth = 0.185f;

        // Check if front side objects are on the same side of sensor
        if (frontRightNeighbour != null)
        {
            // A diagonal neighbour more than 1.1 sensor widths (about 0.2) away laterally is
            // treated as if the region were empty.
            if (Mathf.Abs(frontRightTrackData.Trasversal - trackData.Trasversal) > sensorWidth * 1.1f)
            {
                frontRightNeighbour = null;
                frontRightTrackData = null;
            }
        }
        if (frontLeftNeighbour != null)
        {
            if (Mathf.Abs(frontLeftTrackData.Trasversal - trackData.Trasversal) > sensorWidth * 1.1f)
            {
                frontLeftNeighbour = null;
                frontLeftTrackData = null;
            }
        }

        // The front car may use either physics component; IVehiclePhysics lets both report
        // CurrentSpeed.
        IVehiclePhysics frontIPhysics = null;

        if (frontNeighbour != null)
        {
            frontIPhysics = frontNeighbour.GetComponent<VehiclePhysics>();
            if (frontIPhysics == null)
            {
                frontIPhysics = frontNeighbour.GetComponent<VehiclePhysicsSimple>();
            }
        }

        GameObject backRightNeighbour = aiBase.sensor.GetNearestNeighbour(VehicleAISensor.Region.BackRight);
        GameObject backLeftNeighbour = aiBase.sensor.GetNearestNeighbour(VehicleAISensor.Region.BackLeft);
        VehicleTrackData backRightTrackData = backRightNeighbour == null ? null : backRightNeighbour.GetComponent<VehicleTrackData>();
        VehicleTrackData backLeftTrackData = backLeftNeighbour == null ? null : backLeftNeighbour.GetComponent<VehicleTrackData>();

        // Check if back objects are on the same side of sensor
        bool backRightOccupied = false;
        // Back-right counts as occupied when that car is at most one sensor width toward higher
        // Trasversal; a negative difference also passes. The attack target never counts as
        // occupying a side.
        if (backRightNeighbour != null && backRightTrackData.Trasversal - trackData.Trasversal <= sensorWidth && backRightTrackData != attackingOpponent)
        {
            backRightOccupied = true;
        }
        bool backLeftOccupied = false;
        if (backLeftNeighbour != null && backLeftTrackData.Trasversal - trackData.Trasversal >= -sensorWidth && backLeftTrackData != attackingOpponent)
        {
            backLeftOccupied = true;
        }

        // With a car ahead, a side switch is considered only if this car is no more than 10 slower
        // than it, is below 60 km/h, or the car ahead faces the other way. A side whose diagonal
        // car is further ahead than the front car is preferred; an empty diagonal counts as 150
        // beyond. The car never moves past ±0.9 or into an occupied back side.
        bool moveToLeft = false;
        bool moveToRight = false;
        if (frontNeighbour != null)
        {
            float frontDistance = frontTrackData.TrackPosition - trackData.TrackPosition;
            // A car ahead facing the opposite way gets distance 0, so any open side looks better
            // than staying behind it.
            if (Vector3.Dot(frontNeighbour.transform.forward, transform.forward) < 0)
            {
                frontDistance = 0;
            }
            float frontRightDistance = frontRightTrackData == null ? frontDistance + 150f : (frontRightTrackData.TrackPosition - trackData.TrackPosition);
            float frontLeftDistance = frontLeftTrackData == null ? frontDistance + 150f : (frontLeftTrackData.TrackPosition - trackData.TrackPosition);

            float frontSpeed = frontIPhysics.CurrentSpeed;

            // If the front vehicle is near the same speed of the car or we are in slow speed
            if (vehiclePhysics.CurrentSpeed > (frontSpeed - 10f) || vehiclePhysics.Speed * VehicleUtils.ToKmh < 60 
                || Vector3.Dot(frontNeighbour.transform.forward, transform.forward) < 0)
            {
                // The car being attacked is never steered around.
                if (frontTrackData != attackingOpponent)
                {
                    // Right sensor
                    if (frontRightDistance > frontDistance)
                    {
                        // Right wins if its gap is at least the left gap, or if the car is already
                        // at the far left. Example: front 8, front-right 20, front-left empty
                        // (158): right loses, so the left check runs.
                        if (frontRightDistance >= frontLeftDistance || trackData.Trasversal <= -0.9f)
                        {
                            if (!backRightOccupied && trackData.Trasversal < 0.9f)
                            {
                                moveToRight = true;
                            }
                        }
                    }
                    // Left sensor
                    if (!moveToRight && frontLeftDistance >= frontDistance && !backLeftOccupied && trackData.Trasversal > -0.9f)
                    {
                        moveToLeft = true;
                    }
                }
            }
        }
        else if (backRightOccupied && trackData.Trasversal > -0.9f)
        {
            // No car ahead but one at back right: drift left when front-left is empty or its car
            // is more than 10 ahead, unless the back-left car is laterally closer.
            moveToLeft = frontLeftTrackData == null ? true : frontLeftTrackData.TrackPosition - trackData.TrackPosition > 10f;
            if (backLeftOccupied && Mathf.Abs(backLeftTrackData.Trasversal - trackData.Trasversal) < Mathf.Abs(backRightTrackData.Trasversal - trackData.Trasversal))
            {
                moveToLeft = false;
            }
        }
        else if (backLeftOccupied && trackData.Trasversal < 0.9f && !backRightOccupied && frontRightTrackData == null)
        {
            // Mirror of the case above for a car at back left. It is entered only when back right
            // is free and no front-right car remains.
            moveToRight = frontRightTrackData == null ? true : frontRightTrackData.TrackPosition - trackData.TrackPosition > 10f;
            if (backRightOccupied && Mathf.Abs(backRightTrackData.Trasversal - trackData.Trasversal) < Mathf.Abs(backLeftTrackData.Trasversal - trackData.Trasversal))
            {
                moveToRight = false;
            }
        }
        // With no lane change, the offset drifts toward the centre line at 0.05 per second.
        if (!moveToRight && !moveToLeft)
        {
            targetSensorTrasv = Mathf.MoveTowards(trackData.Trasversal, 0f, deltaTime * 0.05f);
        }

        if (moveToRight)
        {
            // The target is set 0.15 beyond the current offset and recomputed each frame, so it
            // keeps moving with the car while the condition lasts. Coefficient 0.775 shortens the
            // look-ahead by 22.5%.
            targetSensorTrasv = trackData.Trasversal + 0.15f;
            targetSpeedCoeff = 0.775f;
            targetSensorTrasv = Mathf.Clamp(targetSensorTrasv, -1f, 1f);
        }
        else if (moveToLeft)
        {
            targetSensorTrasv = trackData.Trasversal - 0.15f;
            targetSpeedCoeff = 0.775f;
            targetSensorTrasv = Mathf.Clamp(targetSensorTrasv, -1f, 1f);
        }




		// Check attack
		float distanceOpponent = 0f;
		// Positive when the opponent is ahead; stays 0 when there is none.
		if (attackingOpponent != null) {
			distanceOpponent = attackingOpponent.TrackPosition - trackData.TrackPosition;		
		}

        // Attack bookkeeping never runs for the player's own car. It also waits until
        // OnLevelStarted has set vehicleCollisionsManager.
        if (vehicleCollisionsManager != null && humanOpponent != trackData && totalTime - lastCheckAttackTimer > 5f)
        {
            lastCheckAttackTimer = totalTime;
            // No opponent
            if (attackingOpponent == null)
            {
                // Starts an attack only when the player is within 10 track units in either
                // direction and the collision manager allows this pair. The collision manager and
                // AIBalancer are notified, and all phase state is reset.
                if (Mathf.Abs(humanOpponent.TrackPosition - trackData.TrackPosition) < 10f && vehicleCollisionsManager.CanAttack(gameObjectName, humanGameObjectName))
                {
                    attackingOpponent = humanOpponent;
                    vehicleCollisionsManager.NotifyAttack(gameObjectName, humanGameObjectName);
                    aiBalancer.NotifyAttack(attackingOpponent);
                    startAttackTimer = totalTime;
                    attackTimer = -1f;
                    attackDone = false;
                    attacking = false;

                }
            }
            // Remove danger 
            else
            {
                // Ends the attack if, after 20 s, the player is 5 or more units away or has been
                // hit. It also ends if the player is more than 25 ahead or the game leaves the
                // Race state. The same two listeners are notified as at the start.
                if ((totalTime - startAttackTimer > 20f && (!(Mathf.Abs(distanceOpponent) < 5f) || attackDone)) || distanceOpponent > 25f || gameManager.GameState != RR_GameManager.GameStates.Race)
                {
                    vehicleCollisionsManager.NotifyAttackEnd(gameObjectName, humanGameObjectName);
                    aiBalancer.NotifyAttackEnd(attackingOpponent);
                    attackingOpponent = null;
                }
            }
        }

        if (attackingOpponent != null)
        {
            // Recomputed every frame, so it stays true only while the ramming phase holds.
            attacking = false;
            float transDiff = trackData.Trasversal - attackingOpponent.Trasversal;
            bool computeTargert = true;
            // Shadows the opponent at 0.07 on the side this car is already on. This is skipped,
            // keeping the earlier target, if the back region on the side toward the opponent is
            // occupied.
            if (!(transDiff > 0f && backLeftOccupied) && !(transDiff < 0f && backRightOccupied))
            {
                targetSensorTrasv = attackingOpponent.Trasversal + Mathf.Sign(trackData.Trasversal - attackingOpponent.Trasversal) * 0.07f;
                computeTargert = false;
            }
            // Striking range means the opponent is between 4 behind and 1 ahead and within 0.2
            // laterally; attackTimer records when that range was entered.
            if (!computeTargert && distanceOpponent < 1f && distanceOpponent > -4f && Mathf.Abs(transDiff) < 0.2f)
            {
                if (attackTimer <= 0f)
                {
                    attackTimer = totalTime;
                }

                // From 1 to 1.5 s in range, swing out to 0.14 and slow the look-ahead; after 1.5
                // s, steer onto the opponent's offset with coefficient 0.125. Example: entering
                // range at t = 10 gives a wind-up from 11 to 11.5 and ramming after 11.5.
                if (totalTime - attackTimer > 1.0f && totalTime - attackTimer < 1.5f)
                {
                    targetSensorTrasv = attackingOpponent.Trasversal + Mathf.Sign(trackData.Trasversal - attackingOpponent.Trasversal) * 0.14f;
                    mustLerpTrasv = false;
                    targetSpeedCoeff = Mathf.Min(targetSpeedCoeff, 0.55f);
                }
                else if (totalTime - attackTimer > 1.5f)
                {

                    // ATTACK!!
                    mustLerpTrasv = false;
                    targetSensorTrasv = attackingOpponent.Trasversal;
                    targetSpeedCoeff = 0.125f;
                    attacking = true;
                }
            }
            else
            {
                // Leaving range resets the timer, so the wind-up starts over next time.
                attackTimer = -1f;
            }
        }


        // Obstacles and ramps come from the ObstaclesHandler on the parent of the current token
        // and of each next-linked token. They are copied into fresh lists every frame.
        List<ObstaclesHandler.ObstacleInfo> trasvMalus = new List<ObstaclesHandler.ObstacleInfo>();
        List<ObstaclesHandler.ObstacleInfo> ramps = new List<ObstaclesHandler.ObstacleInfo>();
        if (trackData.Token != null)
        {
            ObstaclesHandler obstaclesHandler = trackData.Token.transform.parent.GetComponent<ObstaclesHandler>();
            for (int c = 0; c < obstaclesHandler.obstacles.Count; c++)
            {
                trasvMalus.Add(obstaclesHandler.obstacles[c]);
            }
            for (int c = 0; c < obstaclesHandler.ramps.Count; c++)
            {
                ramps.Add(obstaclesHandler.ramps[c]);
            }

            for (int i = 0; i < trackData.Token.nextLinks.Count; i++)
            {
                Token next = trackData.Token.nextLinks[i];
                ObstaclesHandler nextObstaclesHandler = next.transform.parent.GetComponent<ObstaclesHandler>();
                for (int c = 0; c < nextObstaclesHandler.obstacles.Count; c++)
                {
                    trasvMalus.Add(nextObstaclesHandler.obstacles[c]);
                }
                for (int c = 0; c < nextObstaclesHandler.ramps.Count; c++)
                {
                    ramps.Add(nextObstaclesHandler.ramps[c]);
                }
            }

            bool isAttackingOpponent = false;
            // Within 15 track units of the attack target, the far obstacle check is skipped, so it
            // cannot move the attack offset.
            if (attackingOpponent != null && Mathf.Abs(distanceOpponent) < 15f)
            {
                isAttackingOpponent = true;
            }

            bool mustLimitSpeed = false;
            if (!isAttackingOpponent)
            {
                // Far check at the look-ahead point. A hit caps the coefficient at 0.7 further
                // down. Recentring in the free gap is asked for only when no lane change and no
                // attack is active.
                List<AvoidObstacleInfo> listObstacle = GetTrasversalMalus(trasvMalus, trackData.TrackPosition + currentLookAheadDistance);
                mustLimitSpeed = AvoidTrasversalMalus(listObstacle, ref targetSensorTrasv, !moveToRight && !moveToLeft && attackingOpponent == null);
            }

            // Near check 5 units ahead with three probes: own offset and 0.075 to either side.
            // Only the first probe that hits, in order 1, 3, 5, acts: it caps the coefficient at
            // 0.5 and disables smoothing.
            float trasvObj1 = trackData.Trasversal;
            float trasvObj3 = trackData.Trasversal - 0.075f;
            float trasvObj5 = trackData.Trasversal + 0.075f;
            List<AvoidObstacleInfo> nearObstacles = GetTrasversalMalus(trasvMalus, trackData.TrackPosition + 5f);
            bool limit1 = AvoidTrasversalMalus(nearObstacles, ref trasvObj1);
            bool limit3 = AvoidTrasversalMalus(nearObstacles, ref trasvObj3);
            bool limit5 = AvoidTrasversalMalus(nearObstacles, ref trasvObj5);
            if (limit1)
            {
                mustLerpTrasv = false;
                targetSpeedCoeff = Mathf.Min(targetSpeedCoeff, 0.5f);
                float valueTrasv1 = trasvObj1 - trackData.Trasversal;
                float valueTargetTrasv = targetSensorTrasv - trackData.Trasversal;
                // The target is clamped to the escape offset only when it lies further in the same
                // direction. Example: Trasversal 0.1, escape 0.0 (delta -0.1), target -0.3 (delta
                // -0.4) gives a target of 0.0.
                if (valueTrasv1 < 0 && valueTargetTrasv < valueTrasv1)
                {
                    targetSensorTrasv = trasvObj1;
                }
                if (valueTrasv1 > 0 && valueTargetTrasv > valueTrasv1)
                {
                    targetSensorTrasv = trasvObj1;
                }
            }
            else if (limit3)
            {
                mustLerpTrasv = false;
                targetSpeedCoeff = Mathf.Min(targetSpeedCoeff, 0.5f);
                float valueTrasv3 = trasvObj3 - trackData.Trasversal;
                float valueTargetTrasv = targetSensorTrasv - trackData.Trasversal;
                if (valueTrasv3 < 0 && valueTargetTrasv < valueTrasv3)
                {
                    targetSensorTrasv = trasvObj3;
                }
                if (valueTrasv3 > 0 && valueTargetTrasv > valueTrasv3)
                {
                    targetSensorTrasv = trasvObj3;
                }
            }
            else if (limit5)
            {
                mustLerpTrasv = false;
                targetSpeedCoeff = Mathf.Min(targetSpeedCoeff, 0.5f);
                float valueTrasv5 = trasvObj5 - trackData.Trasversal;
                float valueTargetTrasv = targetSensorTrasv - trackData.Trasversal;
                if (valueTrasv5 < 0 && valueTargetTrasv < valueTrasv5)
                {
                    targetSensorTrasv = trasvObj5;
                }
                if (valueTrasv5 > 0 && valueTargetTrasv > valueTrasv5)
                {
                    targetSensorTrasv = trasvObj5;
                }
            }

            if (mustLimitSpeed)
            {
                targetSpeedCoeff = Mathf.Min(targetSpeedCoeff, 0.7f);
            }

            // The look-ahead shrinks with every coefficient cap above; a shorter wanted distance
            // is applied at once, and a longer one grows at 5 units per second.
            currentLookAheadDistance *= targetSpeedCoeff;

            if (lookAheadDistance > currentLookAheadDistance)
            {
                lookAheadDistance = currentLookAheadDistance;
            }
            else
            {
                lookAheadDistance = Mathf.MoveTowards(lookAheadDistance, currentLookAheadDistance, deltaTime * 5f);
            }


            // Ramps are checked after obstacles, at the applied look-ahead; a target inside a
            // ramp's lateral span is moved to the centre of that span.
            List<AvoidObstacleInfo> listRamps = CheckRamps(ramps, trackData.TrackPosition + lookAheadDistance);
            for (int i = 0; i < listRamps.Count; i++)
            {
                if (targetSensorTrasv >= listRamps[i].trasvMin && targetSensorTrasv <= listRamps[i].trasvMax)
                {
                    targetSensorTrasv = listRamps[i].trasvMin + (listRamps[i].trasvMax - listRamps[i].trasvMin) * 0.5f;
                }
            }
        }
        DALTETECVector3 targetPoint;
        targetPoint = new DALTETECVector3();
        DALTETECVector3 targetTangent;
        targetTangent = new DALTETECVector3();
        // Example: moving from 0 to 0.15 at 0.65 per second takes about 0.23 s.
        if (mustLerpTrasv)
        {
            targetTrasv = Mathf.MoveTowards(targetTrasv, targetSensorTrasv, deltaTime * 0.65f);
        }
        else
        {
            targetTrasv = targetSensorTrasv;
        }
        // Converts track position plus lateral offset on this branch into the world target point;
        // the tangent is not used afterwards.
        RacingManager.Instance.track.EvaluateAt(trackBranch, trackData.TrackPosition + lookAheadDistance, targetTrasv, trackData.branchesMask, out targetPoint, out targetTangent);
        aiBase.targetSpeed = limitSpeed;
        aiBase.targetPosition = targetPoint;

        aiBase.forceBrake = false;
        // Braking behind a car less than 12 ahead and within half a sensor width: target speed
        // becomes 2 below its speed if it faces the same way, otherwise 5, never above limitSpeed.
        // forceBrake is cleared each frame just above.
        if (frontNeighbour != null && (frontTrackData.TrackPosition - trackData.TrackPosition) < 12f)
        {
            if (Mathf.Abs(frontTrackData.Trasversal - trackData.Trasversal) < sensorWidth * 0.5f)
            {
                if (frontIPhysics != null)
                {
                    float maxSpeed = 5f;
                    if (Vector3.Dot(frontNeighbour.transform.forward, transform.forward) > 0)
                    {
                        maxSpeed = frontIPhysics.CurrentSpeed - 2f;
                    }
                    aiBase.targetSpeed = Mathf.Min(limitSpeed, maxSpeed);
                    aiBase.forceBrake = true;
                }
            }
        }


        if (debugTarget != null)
        {
            // The marker adds this car's world height to the target point.
            debugTarget.position = (Vector3)targetPoint + new Vector3(0f, transform.position.y, 0f);
        }

	}

	private void OnStartRace()
    {
        // Smoothing begins from the car's actual offset rather than from 0.
        targetTrasv = trackData.Trasversal;

        // The first attack check is delayed by a random 0 to 5 s.
        lastCheckAttackTimer = TimeManager.Instance.MasterSource.TotalTime + UnityEngine.Random.Range(0, 5f);

    }


	private void OnLevelStarted()
    {
        // Found by tags. humanOpponent is the VehicleTrackData on the object holding the first
        // VehiclePhysics below the player. The collision manager pairs the parent's name with the
        // player object's name.
        vehicleCollisionsManager = GameObject.FindGameObjectWithTag("SpecificGameManagers").GetComponent<VehicleCollisionsManager>();
		gameManager = GameObject.FindGameObjectWithTag ("GameManagers").GetComponent<RR_GameManager> ();
		gameObjectName = transform.parent.gameObject.name;
		GameObject human = GameObject.FindGameObjectWithTag ("Player");
		humanOpponent = human.GetComponentInChildren<VehiclePhysics> ().gameObject.GetComponent<VehicleTrackData> ();
		humanGameObjectName = human.gameObject.name;
		attackingTarget = null;

		followVehicle = GameObject.FindGameObjectWithTag ("MainCamera").GetComponent<FollowVehicle> ();
    }
    
    /// <summary>
    /// A lateral interval, in Trasversal units, that the target offset should stay out of.
    /// </summary>
    protected class AvoidObstacleInfo
    {
        public float trasvMin;
        public float trasvMax;
    }
}
