/*
 * A scene-wide container that registers itself in Useful on Awake and holds the islands, airports,
 * lakes and items set up at mission start. Signal lights are particles: those added at mission
 * start are emitted directly, and their count becomes a fixed prefix of two buffers. In low light,
 * Update checks every two seconds for the airport with the lowest LightsCloseFactor. When that
 * airport changes, it rewrites the particles after the prefix through AddSignalLight. Positions
 * are relative to the container's origin.
 */
using System;
using UnityEngine;

public class WorldContainer : MonoBehaviour {
    private const float TimeTryRefreshParticles = 2f;
    private const float FieldLightsSizeBack = 1000f;
    private const float LightsLifetime = 1000000f;

    /// <summary>
    /// A lake built from rectangles on the x-z plane. Init computes a bounding Perimeter so
    /// IsInside can reject far points before testing each rectangle.
    /// </summary>
    [Serializable]
    public sealed class Lake {
        public float WaterLevel;
        [HideInInspector] public Rect Perimeter;
        public Rect[] SubPerimeters;

        public void Init() {
            var xMin = float.MaxValue;
            var yMin = float.MaxValue;
            var xMax = float.MinValue;
            var yMax = float.MinValue;
            for (var i = 0; i < SubPerimeters.Length; i++) {
                var p = SubPerimeters[i];
                // Each rectangle's authored x and y become its centre, so x 100, width 20 spans 90
                // to 110.
                p.center = new Vector2(p.x, p.y);
                SubPerimeters[i] = p;

                if (xMin > p.xMin) xMin = p.xMin;
                if (yMin > p.yMin) yMin = p.yMin;
                if (xMax < p.xMax) xMax = p.xMax;
                if (yMax < p.yMax) yMax = p.yMax;
            }

            Perimeter = Rect.MinMaxRect(xMin, yMin, xMax, yMax);                
        }

        public bool IsInside(Vector2 pos2D) {
            if (!Perimeter.Contains(pos2D)) return false;
            foreach (var r in SubPerimeters) {
                if (r.Contains(pos2D)) return true;
            }

            return false;
        }
    }

    [Space(5f)] public IslandGrid[] Islands;
    [Space(5f)] public Airport[] Airports;
    [Space(5f)] public Lake[] Lakes;
    [Space(5f)] public ExplicitInitBehaviour[] ItemsInitOnMissionStart;

    [Space(5f)] public float HighestPeak = 2290f;
    [Space(5f)] public ParticleSystem SignalLights;
    public ParticleSystem SignalLightsBack;

    public Vector3 Origin { get { return transform.position; } }
    public Vector4 Origin4 { get { var o = transform.position; return new Vector4(o.x, o.y, o.z, 0f); } }
    public float OriginY { get { return transform.position.y; } }
    /// <summary>
    /// 30 units above the highest peak, offset by the container's height.
    /// </summary>
    public float SafePeakY { get { return transform.position.y + HighestPeak + 30f; } }

    private int crtSeason;

    /// <summary>
    /// Negative while mission-start lights are emitted directly. Otherwise it holds the next time
    /// Update may refresh airport lights, and AddSignalLight writes into the buffers instead.
    /// </summary>
    private float changingParticles = -1f;
    private Airport litAirport;
    /// <summary>
    /// The idxFirst fields count the mission-start lights kept at the front of the buffers. The
    /// crtIdx fields are the next free slots during an airport refresh.
    /// </summary>
    private int idxFirstParticle, idxFirstParticleBack, crtIdxParticle, crtIdxParticleBack;
    private ParticleSystem.Particle[] bufferParticles, bufferParticlesBack;

    private void Awake() {
        Useful.UseWorldContainer = this;
        foreach (var lake in Lakes) lake.Init();
    }

    private void Update() {
        if (Useful.UseTimeWeatherMng.LowLighting && bufferParticles != null && Time.time > changingParticles) {
            changingParticles = Time.time + TimeTryRefreshParticles;
            Airport nearestAirport = null;
            var closeFactor = float.MaxValue;
            for (var i = 0; i < Airports.Length; i++) {
                var crtFactor = Airports[i].LightsCloseFactor;
                if (closeFactor > crtFactor) {
                    closeFactor = crtFactor;
                    nearestAirport = Airports[i];
                }
            }

            // Only a change of airport rewrites lights. The particles are read, the write index is
            // reset past the fixed prefix, and the airport adds its lights. The arrays are then
            // set back with only that many particles, so the old airport's lights are dropped.
            // With no airports, nothing changes.
            if (litAirport != nearestAirport) {
                litAirport = nearestAirport;

                SignalLights.GetParticles(bufferParticles);
                crtIdxParticle = idxFirstParticle;
                SignalLightsBack.GetParticles(bufferParticlesBack);
                crtIdxParticleBack = idxFirstParticleBack;

                litAirport.RefreshLights(this);

                SignalLights.SetParticles(bufferParticles, crtIdxParticle);
                SignalLightsBack.SetParticles(bufferParticlesBack, crtIdxParticleBack);
            }
        }
    }

    public void SetIslandsMaterialsQuality(bool bump, int numSplats = 3) {
        foreach (var isl in Islands) isl.SetMaterialsQuality(bump, numSplats, crtSeason);
    }

    public void InitItemsOnMissionStart(TimeWeatherManager.Season season) {
        foreach (var isl in Islands) isl.InitOnMissionStart();

        SignalLights.Clear();
        SignalLightsBack.Clear();
        changingParticles = -1f;
        litAirport = null;

        // Items add their lights here while changingParticles is negative, so those lights are
        // emitted directly.
        foreach (var c in ItemsInitOnMissionStart) c.ExplicitInit();

        idxFirstParticle = SignalLights.particleCount;
        idxFirstParticleBack = SignalLightsBack.particleCount;
        changingParticles = Time.time + 1f;
        // Buffers are made once, sized for the fixed lights plus the largest airport's light
        // count. If no lights were emitted, none are made and Update never refreshes.
        if (bufferParticles == null && idxFirstParticle > 0) {
            var maxTotalNumLights = 0;
            foreach (var ap in Airports) {
                var currLights = ap.GetTotalNumLights();
                if (maxTotalNumLights < currLights) maxTotalNumLights = currLights;
            }

            bufferParticles = new ParticleSystem.Particle[idxFirstParticle + maxTotalNumLights];
            bufferParticlesBack = new ParticleSystem.Particle[idxFirstParticleBack + maxTotalNumLights];
        }

        // crtSeason starts at 0, so a season with value 0 skips this on the first mission.
        if (crtSeason != (int) season) {
            crtSeason = (int) season;
            SetIslandsMaterialsQuality(Useful.TerrainBump, 3);
        }
    }

    public Vector3 ConvertToWorldCont(Vector3 pointWorldSpace) { return pointWorldSpace - Origin; }
    public Vector3 ConvertToWorldSpace(Vector3 pointWorldCont) { return Origin + pointWorldCont; }

    /// <summary>
    /// Each light has a front particle of the given size and a back particle of size 1000. When
    /// buffered, a light past the buffer's end is dropped, and the back particle is written only if
    /// its buffer has room.
    /// </summary>
    public void AddSignalLight(Vector3 contLocation, float size, Color color, Color backColor) {
        if (changingParticles < 0f) {
            SignalLights.Emit(contLocation, Vector3.zero, size, LightsLifetime, color);
            SignalLightsBack.Emit(contLocation, Vector3.zero, FieldLightsSizeBack, LightsLifetime, backColor);
        }
        else if (crtIdxParticle < bufferParticles.Length) {
            var p = new ParticleSystem.Particle();
            p.position = contLocation;
            p.size = size;
            p.color = color;
            p.startLifetime = p.lifetime = LightsLifetime;

            bufferParticles[crtIdxParticle] = p;
            crtIdxParticle++;

            if (crtIdxParticleBack < bufferParticlesBack.Length) {
                p.size = FieldLightsSizeBack;
                p.color = backColor;
                bufferParticlesBack[crtIdxParticleBack] = p;
                crtIdxParticleBack++;
            }
        }
    }

    /// <summary>
    /// Returns the level of the first lake containing the point's x-z position, offset by the
    /// container's y. Outside every lake, it returns the container's y.
    /// </summary>
    public float GetWaterY(Vector3 pointWorldSpace) {
        var posCont = transform.position;
        var posWorldCont = pointWorldSpace - posCont;
        var pos = new Vector2(posWorldCont.x, posWorldCont.z);
        foreach (var l in Lakes) {
            if (l.IsInside(pos)) return posCont.y + l.WaterLevel;
        }

        return posCont.y;
    }
}
