// Stand-in for the camera image effect DepthOfField: it keeps its strength and its enabled flag and draws nothing. Not the real effect.
using UnityEngine;

public class DepthOfField : MonoBehaviour
{
    public float strength;
}
