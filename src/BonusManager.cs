/*
 * At level start, sets up one collected flag per expected special bonus. It finds every object
 * tagged SpecialBonus, sends each OnPostInit, sorts them by their VehicleTrackData track position
 * and numbers them in that order. That way each Bonus later reports its place along the track. An
 * incoming OnBonusSpecial message marks the flag at the index it carries.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class BonusManager : MonoBehaviour 
{	
    protected RR_GameManager gameManager;

    protected bool[] specialBonusCollected;

    public int howManySpecialBonuses = 3;

    public bool[] SpecialBonusCollected
    {
        get { return specialBonusCollected; }
    }

    /// <summary>
    /// Orders objects by ascending TrackPosition; both objects must carry a VehicleTrackData.
    /// </summary>
    public class SpecialBonusesComparer : IComparer<GameObject>
    {
        public int Compare( GameObject x, GameObject y )
        {
            VehicleTrackData trackX = x.GetComponent<VehicleTrackData>();
            VehicleTrackData trackY = y.GetComponent<VehicleTrackData>();

            return trackX.TrackPosition.CompareTo(trackY.TrackPosition);
        }
    }

    private void OnLevelStarted()
    {
        gameManager = GameObject.FindGameObjectWithTag("GameManagers").GetComponent<RR_GameManager>();
        // The length comes from howManySpecialBonuses, not from the number of tagged objects
        // found. Indices handed out below must stay under it, because OnBonusSpecial writes into
        // this array directly.
        specialBonusCollected = new bool[howManySpecialBonuses];
        for (int i = 0; i < specialBonusCollected.Length; i++)
        {
            specialBonusCollected[i] = false;
        }


        GameObject[] specialBonusesObjs = GameObject.FindGameObjectsWithTag("SpecialBonus");
        List<GameObject> specialBonusesList = new List<GameObject>(specialBonusesObjs.Length);
        for (int i = 0; i < specialBonusesObjs.Length; i++)
        {
            // OnPostInit is sent to every object before the sort reads their TrackPosition.
            specialBonusesObjs[i].SendMessage("OnPostInit");
            specialBonusesList.Add(specialBonusesObjs[i]);
        }

        specialBonusesList.Sort(new SpecialBonusesComparer());

        for (int i = 0; i < specialBonusesList.Count; i++)
        {
            // For example, bonuses at track positions 50, 10 and 30 receive indices 2, 0 and 1.
            specialBonusesList[i].GetComponent<Bonus>().SpecialBonusIndex = i;
        }

        specialBonusesList.Clear();
    }

    /// <summary>
    /// The index arrives from a Bonus broadcast. A bonus never numbered still holds -1, which is
    /// outside the array.
    /// </summary>
    private void OnBonusSpecial( int index )
    {
        specialBonusCollected[index] = true;
        for (int i = 0; i < specialBonusCollected.Length; i++)
        {
            if (!specialBonusCollected[i])
                return;
        }
    }

}
