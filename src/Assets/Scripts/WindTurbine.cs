/*
 * Turns the turbine to face the wind and spins its rotor at a rate set by wind strength. In low
 * lighting it also adds two red signal lights to the world container.
 */
using UnityEngine;

public class WindTurbine : ExplicitInitBehaviour {
    private const float SizeLights = 4f;

    [Space(5f)] public Rigidbody Rotor;
    [Space(5f)] public Vector3 PosLightRotor = new Vector3(0f, 135.4f, 15.7f);
    public Vector3 PosLightNacelle = new Vector3(0f, 140.4f, -18f);

    private static readonly Color ColorLights = Color.red;

    private float maxAngSpeedDeg;
    public float MinRPM = 2f;
    public float MaxRPM = 40f;

    public override void ExplicitInit() {
        var ms = Useful.UseTimeWeatherMng;

        transform.rotation = Quaternion.LookRotation(-Useful.GetPlanarVector(ms.WindDirection));
        // RPM is converted to rad/s, e.g. half strength with the defaults gives 21 RPM, about 2.2
        // rad/s.
        var angSpeedRad = Mathf.Lerp(MinRPM, MaxRPM, ms.WindStrengthNormalized) * 2f * Mathf.PI / 60f;
        Rotor.angularVelocity = Vector3.zero;
        // The velocity is zeroed first, so the velocity-change torque sets the spin about local z
        // to this rate.
        Rotor.AddRelativeTorque(0f, 0f, angSpeedRad, ForceMode.VelocityChange);

        if (ms.LowLighting) {
            var wc = Useful.UseWorldContainer;
            // Light positions are made relative to the container's origin.
            var posCont = -wc.Origin;
            wc.AddSignalLight(transform.TransformPoint(PosLightRotor) + posCont, SizeLights, ColorLights, ColorLights);
            wc.AddSignalLight(transform.TransformPoint(PosLightNacelle) + posCont, SizeLights, ColorLights, ColorLights);
        }
    }
}
