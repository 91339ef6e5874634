/*
 * A pickup that spins and bobs in place, and removes itself when a collider whose parent is tagged
 * Player enters its trigger. Before it goes, it broadcasts a message from LevelRoot chosen by its
 * bonus type. Special bonuses also pass along the index that BonusManager assigns at level start.
 */
using UnityEngine;

public class Bonus : MonoBehaviour {

   	public enum BonusType
	{
		MONEY = 0,
		TURBO,
		SPECIAL		
	};
	public BonusType bonusType;

	public float rotationSpeed;
	public float verticalSpeed;
	public float verticalDistance;

    /// <summary>
    /// Stays -1 until BonusManager numbers this bonus, and is broadcast as is with OnBonusSpecial.
    /// </summary>
    protected int specialBonusIndex = -1;

    public int SpecialBonusIndex
    {
        get { return specialBonusIndex; }
        set { specialBonusIndex = value; }
    }

    protected RR_GameManager gameManager;
    protected Vector3 startPosition;
    protected float startTime;
	
	private void Start () 
	{
        startPosition = transform.localPosition;
        startTime = TimeManager.Instance.MasterSource.TotalTime;
	}
	
	
	private void Update () 
	{
		if( rotationSpeed != 0.0f )
		{
			float dt = TimeManager.Instance.MasterSource.DeltaTime;
			// Turning is scaled by the frame's delta time, so the spin rate does not depend on
			// frame rate.
			transform.RotateAround( Vector3.up, rotationSpeed*dt );
		}
		if( verticalSpeed != 0.0f )
		{
			float timeSinceStart = TimeManager.Instance.MasterSource.TotalTime - startTime;
			// The height swings around the start height. For example, with verticalDistance 0.2 it
			// moves between start−0.2 and start+0.2, with a period of 2π/verticalSpeed seconds
			// measured from Start.
			float y = startPosition.y + verticalDistance * Mathf.Sin( timeSinceStart * verticalSpeed );
			transform.localPosition = new Vector3( startPosition.x, y, startPosition.z );
		}
	}

    private void OnLevelStarted()
    {
        gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<RR_GameManager>();
    }

	private void OnTriggerEnter( Collider other )
	{
		// The tag is read from the entering collider's parent, not from the collider itself.
		if( other.gameObject.transform.parent.gameObject.tag.Equals("Player") )
		{
			if( bonusType == BonusType.MONEY ) LevelRoot.Instance.BroadcastMessage("OnBonusScore");
			else if( bonusType == BonusType.TURBO ) LevelRoot.Instance.BroadcastMessage("OnBonusTurbo");
			else if( bonusType == BonusType.SPECIAL ) LevelRoot.Instance.BroadcastMessage("OnBonusSpecial", specialBonusIndex );

            GameObject.Destroy(this.gameObject);
		}
	}

}
