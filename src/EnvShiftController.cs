/*
 * Spins cube-map reflections on the car's paint in step with its speed. Awake, and any
 * OnCarMaterialChanged message, collect the distinct shared materials under this object that use
 * one named shader. Update adds speed times frame time to an angle and writes a Y-axis rotation by
 * that angle into each material's _CubeMatrix.
 */
using UnityEngine;

public class EnvShiftController : MonoBehaviour {

    protected DALTETEC.Racing.IVehiclePhysics physics;

    protected Material[] materials;

    protected float angle;

    protected Shader shader;

    void Awake()
    {
        this.physics = this.gameObject.GetComponentInChildren<VehiclePhysics>();
        this.angle = 0.0f;

        SetupEnvShiftMaterials();
    }

    void SetupEnvShiftMaterials()
    {
        if(shader == null)
        {
            shader = Shader.Find("Reflective/Bumped Specular RC");
        }

        System.Collections.Generic.List<Material> allMaterials = new System.Collections.Generic.List<Material>();

        MeshRenderer[] all = this.gameObject.GetComponentsInChildren<MeshRenderer>();
        foreach (var rend in all)
        {
            // These are shared material assets, so the matrix reaches every renderer that uses
            // them, including renderers outside this car.
            for (int k = rend.sharedMaterials.Length - 1; k >= 0; k--)
            {
                Material mat = rend.sharedMaterials[k];
                if (mat.shader == shader)
                {
                    if(allMaterials.IndexOf(mat) < 0)
                    {
                        allMaterials.Add(mat);
                    }
                }
            }
        }
        this.materials = allMaterials.ToArray();
    }

    private void OnCarMaterialChanged()
    {
        SetupEnvShiftMaterials();
    }


	// Update is called once per frame
	void Update () {
        // The angle is in degrees: speed 30 with a 0.02 s frame time turns it by 0.6 degrees.
        this.angle += this.physics.CurrentSpeed * TimeManager.Instance.MasterSource.DeltaTime;

        foreach (Material mat in this.materials)
        {
            mat.SetMatrix("_CubeMatrix",
                          Matrix4x4.TRS(Vector3.zero,
                                        Quaternion.AngleAxis(this.angle, Vector3.up),
                                        Vector3.one));
        }
	}
}
