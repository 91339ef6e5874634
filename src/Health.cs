/*
 * Tracks a car's energy, nominally 0 to 100, through damage, death, resurrection and energy
 * bonuses. ApplyDamage subtracts scaled damage and decides whether the car dies; on death it
 * broadcasts Die through the parent, and Resurrect undoes that state. gameManager and achievements
 * come from OnLevelStarted, which must run before any damage is applied.
 */
using UnityEngine;

public class Health : MonoBehaviour {
	
	protected RR_GameManager gameManager;
	protected RR_Achievements achievements;

	protected float deadTime;
	
	protected bool dead;
	protected float _energy = 100.0f;
	
	public float energyCoeff = 1.0f;

	public bool isEnabled = true;
	public float minDamageForDead = 2.0f;

	public bool Enabled { 
		get { return isEnabled; } 
		set { isEnabled = value; } 
	}

	public bool Dead { 
		get { return dead; } 
		set { dead = value; } 
	}

	public float Energy { 
		get { return _energy; } 
		set { _energy = value; } 
	}
	
	public void ApplyDamage(float damage, bool canDie = true) {
		// Cars take no damage outside the Race state; objects without VehiclePhysics are not gated
		// this way.
		if(gameObject.GetComponent<VehiclePhysics>() != null && gameManager.GameState != RR_GameManager.GameStates.Race) {
			return;
		}

		if(this.isEnabled) {
			this._energy -= damage * energyCoeff;
			
			if(this._energy < 0.0f) {
				// Energy 3 hit by 4 at coefficient 1 drops to -1, and since 4 is at least 2 the
				// car dies; a hit of 1.5 from energy 1 leaves energy at 1 instead.
				if(minDamageForDead <= damage * energyCoeff && canDie) {
					this._energy = 0.0f;

					// Further damage is ignored until Resurrect.
					isEnabled = false;

					this.dead = true;
					this.deadTime = TimeManager.Instance.MasterSource.TotalTime;
					rigidbody.collider.material.dynamicFriction = 0.35f;

					RR_VehicleRestore restoreScript = this.gameObject.GetComponent<RR_VehicleRestore>();
					if(restoreScript != null) {
						restoreScript.up = -Vector3.up;
					}
					
					this.gameObject.transform.parent.BroadcastMessage("Die", SendMessageOptions.DontRequireReceiver);
				}
				else {
					Debug.Log("NOT ENOUGHT " + (damage*energyCoeff) + " min=" + minDamageForDead + " canDie " + canDie);
					this._energy = 1.0f;
				}
			}

			// Shake only for the player. Damage 100 gives intensity 4 and duration 2; both
			// caps are reached at 250.
			if(this.gameObject.transform.parent.CompareTag("Player")) {
				float time = TimeManager.Instance.MasterSource.TotalTime;
				// Uses the raw damage, not damage times energyCoeff, and also runs on the hit that
				// kills.
				float intensity = damage * 0.04f;
				if(intensity > 10.0f) { intensity = 10.0f; }
				float duration = damage * 0.02f;
				if(duration > 5.0f) { duration = 5.0f; }

				GameCamera.ShakeData data = new GameCamera.ShakeData(time, duration, intensity, true);
				GameCamera.Instance.StartShake(data);

                achievements.SendMessage("PlayerDamageChanged", _energy);
			}
		}
	}

	void Resurrect() {
		this._energy = 100;
		this.isEnabled = true;
		this.dead = false;
		
		RR_VehicleRestore restoreScript = this.gameObject.GetComponent<RR_VehicleRestore>();
		if(restoreScript != null) {
            restoreScript.enabled = true;
			restoreScript.up = Vector3.up;
		}
	}

	void OnBonusEnergy() {
		if(!this.gameObject.transform.parent.CompareTag("Player")) {
			return;
		}

		// Applies to the player only: +25 capped at 100, so energy 90 becomes 100.
		this._energy += 25;
		if(this._energy > 100) {
			this._energy = 100;
		}

		// Sent without DontRequireReceiver, so Unity expects a receiver under the parent.
		this.gameObject.transform.parent.BroadcastMessage("OnHealthRestored", this._energy);
	}

    void OnLevelStarted()
    {
        gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<RR_GameManager>();
        achievements = gameManager.GetComponent<RR_Achievements>();
    }
}
