/*
 * Moves the sky to follow the main camera by a fixed offset each frame after movement, optionally
 * pinning it to its starting height.
 */
using UnityEngine;

public class RR_CameraSky : MonoBehaviour {

    public Transform sky;
    public Vector3 offset;
    protected Transform cam;
    protected float height;
    public bool staticHeight = true;

    void Awake() {
        // Height is captured once here, so changing staticHeight later does not capture a new
        // height.
        if(staticHeight)
            height = sky.position.y;
        cam = GameObject.FindGameObjectWithTag("MainCamera").transform;
    }

    void LateUpdate() {
        sky.transform.position = cam.position + offset;
        if(staticHeight)
            sky.transform.position = new Vector3(sky.transform.position.x, height, sky.transform.position.z);        
    }
}
