/*
 * Forwards the player's AI and boost state to the objects under LevelRoot as broadcast messages
 * while isActive is set. Objects without a matching method are skipped rather than raising an
 * error.
 */
using UnityEngine;
using DALTETEC;
using DALTETEC.Math;

public class PlayerEventSignalerToWorld : MonoBehaviour 
{
    protected RR_GameManager gameManager;
    public bool isActive = true;

	// Use this for initialization
	void OnLevelStarted()
    {
        gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<RR_GameManager>();
	}
	
    void SetAIEnabled(bool aiEnabled)
    {
        // Nothing is sent when no TimeManager or LevelRoot instance exists or this signaler is
        // switched off.
        if (TimeManager.Instance != null && isActive && LevelRoot.Instance != null)
        {
            LevelRoot.Instance.BroadcastMessage("IsPlayerAiEnabled", aiEnabled, SendMessageOptions.DontRequireReceiver);
        }

    }    
    
    void IsConsumingBoost(bool value)
    {
        if (TimeManager.Instance != null && isActive)
        {
            LevelRoot.Instance.BroadcastMessage("IsPlayerBoosting", value, SendMessageOptions.DontRequireReceiver);
        }
    }
}
