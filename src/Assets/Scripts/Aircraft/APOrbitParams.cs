using System;

// Auto-pilot orbit around a ground pivot (AircraftAIInput.SetOrbitPath), as set for a gunship in the inspector
[Serializable]
public class APOrbitParams {
    public float GndDistMin = 600f;     // m above the pivot: lowest orbit, also the height gained from inner to outer radius
    public float GndDistMax = 1500f;    // m above the pivot: highest orbit
    public float InnerRadius = 1200f;   // m
    public float OuterRadius = 2500f;   // m
    public float SpeedLimit = 300f;     // km/h
}
