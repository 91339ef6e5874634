/*
 * Reads throttle and steering from Unity's Vertical and Horizontal axes, and turns itself off
 * while AI drives.
 */
using UnityEngine;
using DALTETEC;
using DALTETEC.Math;

public class PlayerKeyboardInputs : VehicleInputs 
{
	public override float Throttle
	{
		get{ return Input.GetAxis("Vertical"); }

	}

    public override float Steering
    {
        get
        {
			float val = Input.GetAxis("Horizontal"); 

            // Steering keeps its sign but raises the magnitude to the power 0.55, so 0.25 becomes
            // about 0.47.
            if (val >= 0.0f)
            {
                return DALTETECMath.Pow(val, 0.55f);
            }
            else
            {
                return -DALTETECMath.Pow(-val, 0.55f);
            }
        }
    }

	void SetAIEnabled(bool aiEnabled)
	{
		enabled = !aiEnabled;
	}

    void DisableInputs()
    {
        enabled = false;
    }

}
