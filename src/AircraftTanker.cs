/*
 * Runs mid-air refueling for a tanker with hose-and-drogue pods, stepped as a state machine
 * through the inherited refuelStatus. PrepTransferFuelToNearest unstows the pods.
 * ExecuteFuelTransfer, called repeatedly with Time.deltaTime, extends the drogues together and
 * steers each drogue to the probe that PrepTransferFuelTo assigned to its pod. It transfers fuel
 * while connected and retracts when finishing, then rebuilds each visible pod's procedural hose
 * mesh from a shared set of locator transforms. StopFuelTransfer ends the cycle, and damage
 * removes wrecked pods, moving to AirDestroyed when none remain.
 */
using System.Collections.Generic;
using UnityEngine;

public class AircraftTanker : FuelSupplier, IDamageReceiver
{
    [Space(5.0f)]
    public Transform PodsParent;
    public List<RefuelingPod> Pods;

    /// <summary>
    /// Drogue XY scale while stowed; it grows to 1 across the band set by DeployDroguesDistRescale.
    /// </summary>
    public float StowedDroguesScaleXY = 0.4f;
    [Space(4.0f)]
    public Vector3 StowedDroguesPos;
    /// <summary>
    /// Distance behind the stowed z where drogue scaling starts; scaling ends at three times it.
    /// IsWithinLimits also rejects drogues closer than this to the stowed z.
    /// </summary>
    public float DeployDroguesDistRescale = 1.6f;
    public Vector3 DeployedDroguesPos;
    public float SpeedDeployDrogues = 7.0f;
    [Space(5.0f)]
    public float ToleranceZ = 2.0f;
    public float ToleranceSideUp = 1.0f;
    public float LimitZ = -20.0f;
    public float LimitDown = -20.0f;
    public float LimitLateral = 14;
    [Space(5.0f)]
    public Transform SectionProcHose;
    public float RadProceduralHose = 0.04f;
    [Space(3.0f)]
    public Vector2 UVProceduralHose;
    public float PodHoseSectionZOffset = -0.6f;
    public float DrogueHoseSectionZOffset = -0.2f;
    /// <summary>
    /// Shared by all pods. Their count plus one gives the ring count, and the last one is moved to
    /// each pod's drogue before that pod's mesh is filled.
    /// </summary>
    public Transform[] LocatorsSectionsProcHose;

    //

    private const int NumVertsPerSection = 6;

    /// <summary>
    /// 1 / (deployed z − stowed z). It is negative when deployed z is behind stowed z, which the
    /// deploy and retract code expects, and infinite when they are equal.
    /// </summary>
    private float fullDeployedDistInv;
    /// <summary>
    /// Start and end of the scaling band as deploy ratios. Example: stowed z 0, deployed z −10 and
    /// DeployDroguesDistRescale 1.6 give 0.16 and 0.48, so scaling runs from 1.6 to 4.8 behind the
    /// stowed z.
    /// </summary>
    private float distStartRescaleNormalized;
    private float distEndRescaleNormalized;
    /// <summary>
    /// Normalizes a squared lateral offset: offset 7 with LimitLateral 14 gives 49/196 = 0.25.
    /// </summary>
    private float limitLateralSqInv;
    private int numSections;

    /// <summary>
    /// Template ring, static so it is built once and shared by every tanker, using the
    /// RadProceduralHose of whichever instance builds it first.
    /// </summary>
    private static Vector3[] VertsSectionProceduralHose = null;
    private static Vector3[] NormsSectionProceduralHose;

    //

    public AircraftPhysics AircraftPhys { get { return FuelSystem.PhysSystem as AircraftPhysics; } }
    public override bool IsAbleToTransferFuel
    {
        // Only AirDestroyed stops the tanker from transferring fuel.
        get { return refuelStatus == FuelSystem.RefuelState.AirDestroyed ? false : true; }
    }

    //

    public override void ExplicitInit()
    {
        if (initialized)
            return;

        //

        fullDeployedDistInv = 1.0f / (DeployedDroguesPos.z - StowedDroguesPos.z);
        distStartRescaleNormalized = -fullDeployedDistInv * DeployDroguesDistRescale;
        distEndRescaleNormalized = -fullDeployedDistInv * DeployDroguesDistRescale * 3.0f;
        limitLateralSqInv = 1.0f / (LimitLateral * LimitLateral);
        // One ring for the fixed pod-side end plus one per locator; four locators give five rings.
        numSections = LocatorsSectionsProcHose.Length + 1;

        foreach (var pod in Pods)
            pod.Init(this);

        initialized = true;
    }

    private void OnDestroy()
    {
        // A mesh made with new Mesh is not freed with its GameObject, so each pod's hose mesh is
        // destroyed here.
        foreach (var pod in Pods)
            pod.DestroyProceduralHose();
    }

    //

    public override void PrepTransferFuelToNearest()
    {
        refuelStatus = FuelSystem.RefuelState.AirPreparing;

        foreach (var pod in Pods)
            pod.UnStow();
    }

    public override void ExecuteFuelTransfer()
    {
        // AirDestroyed returns here too, so a cleared Pods list is never indexed below.
        if (refuelStatus == FuelSystem.RefuelState.None || refuelStatus == FuelSystem.RefuelState.AirDestroyed)
            return;

        float dt = Time.deltaTime;

        if (refuelStatus == FuelSystem.RefuelState.AirDisconnected)
        {
            foreach (var pod in Pods)
            {
                bool deploy = true;
                // Per pod, the drogue homes on the assigned probe if the probe lies near the
                // drogue's straight stowed-to-deployed path. If the probe is ahead and off to the
                // side, the drogue holds or creeps; otherwise it finishes deploying.
                Vector3 droguePos = pod.Drogue.localPosition;
                Vector3 deployedDroguePos = pod.GetDeployedPos(this);

                if (pod.FuelReceiver != null) // probe reference may have been cleared by RefreshConnection below
                {
                    // Probe tip converted to PodsParent local space for comparison with the drogue
                    // positions.
                    Vector3 targetProbePos = PodsParent.InverseTransformPoint(pod.FuelReceiver.ProbeTip.position);

                    Vector3 stowedDroguePos = pod.GetStowedPos(this);
                    // expected position along fixed path
                    float fraction = Mathf.InverseLerp(stowedDroguePos.z, deployedDroguePos.z, droguePos.z);
                    // Point on the straight path at the drogue's current depth; the tolerances are
                    // measured from it, not from the drogue.
                    Vector3 expPos = Vector3.Lerp(stowedDroguePos, deployedDroguePos, fraction);

                    if (Mathf.Abs(expPos.z - targetProbePos.z) < ToleranceZ &&
                        Mathf.Abs(expPos.x - targetProbePos.x) < ToleranceSideUp &&
                        Mathf.Abs(expPos.y - targetProbePos.y) < ToleranceSideUp)
                    {
                        deploy = false;
                        pod.Drogue.localPosition = droguePos = Vector3.MoveTowards(droguePos,
                            targetProbePos, SpeedDeployDrogues * dt);

                        // Within about 0.32 (0.1 squared), the whole tanker enters
                        // AirTransferring, since refuelStatus is shared by all pods, and the
                        // receiver is told.
                        if ((droguePos - targetProbePos).sqrMagnitude < 0.1f)
                        {
                            refuelStatus = FuelSystem.RefuelState.AirTransferring;
                            pod.FuelReceiver.ChangeRefuelStatus(refuelStatus);
                        }
                    }
                    else
                    {
                        // Lateral offset normalized by LimitLateral² picks a target z. It is 1.2
                        // above the probe z when aligned and the drogue's own z at or beyond
                        // LimitLateral, since Lerp clamps. Example: offset 7 of 14 gives 0.25, so
                        // target z = 0.75·(probe z + 1.2) + 0.25·drogue z.
                        if (droguePos.z < targetProbePos.z + 2.0f)
                        {
                            deploy = false;

                            // drogue is too much forward: follow with fixed path
                            Vector2 pointDir = new Vector2(
                                droguePos.x - targetProbePos.x, droguePos.y - targetProbePos.y);

                            float dist = pointDir.sqrMagnitude * limitLateralSqInv;

                            fraction = Mathf.InverseLerp(stowedDroguePos.z, deployedDroguePos.z,
                                Mathf.Lerp(targetProbePos.z + 1.2f, droguePos.z, dist));
                            Vector3 minExpPosNoEqThan = Vector3.Lerp(stowedDroguePos, deployedDroguePos, fraction);
                            pod.Drogue.localPosition = Vector3.MoveTowards(
                                droguePos, minExpPosNoEqThan, SpeedDeployDrogues * dt);
                        }

                        // A probe off the path loses its pod this frame; PrepTransferFuelTo must
                        // assign it again before homing resumes.
                        pod.FuelReceiver = null;
                    }
                }

                // The remaining drogues keep moving to the deployed position until within 0.1.
                if (deploy && (droguePos - deployedDroguePos).sqrMagnitude > 0.01f)
                    pod.Drogue.localPosition = Vector3.MoveTowards(droguePos, deployedDroguePos,
                        SpeedDeployDrogues * dt);
            }
        }
        else if (refuelStatus == FuelSystem.RefuelState.AirPreparing)
        {
            // All drogues extend together using the first pod's z, so Pods must not be empty here.
            float newDroguePos = Pods[0].Drogue.localPosition.z - SpeedDeployDrogues * dt;
            // True while the new z has not yet passed the deployed z.
            if (-newDroguePos < -DeployedDroguesPos.z)
            {
                // Example with stowed z 0 and deployed z −10: new z −3.2 gives ratio 0.32, band
                // fraction (0.32 − 0.16) / 0.32 = 0.5 and XY scale Lerp(0.4, 1, 0.5) = 0.7. The y
                // follows the plain ratio.
                float ratio = (newDroguePos - StowedDroguesPos.z) * fullDeployedDistInv;
                float newDroguePosY = Mathf.Lerp(StowedDroguesPos.y, DeployedDroguesPos.y, ratio);
                ratio = Mathf.InverseLerp(distStartRescaleNormalized, distEndRescaleNormalized, ratio);
                float newDroguePosXY = Mathf.Lerp(StowedDroguesScaleXY, 1.0f, ratio);
                Vector3 droguesScale = new Vector3(newDroguePosXY, newDroguePosXY, 1.0f);

                // x is left 0 because RefreshPosAndScale replaces it with each pod's own x.
                Vector3 deployedDroguesPos = new Vector3(0.0f, newDroguePosY, newDroguePos);
                foreach (var pod in Pods)
                    pod.RefreshPosAndScale(deployedDroguesPos, droguesScale);
            }
            else
            {
                // Once past the deployed z, the drogues snap to the exact deployed pose at full
                // scale.
                foreach (var pod in Pods)
                    pod.RefreshPosAndScale(DeployedDroguesPos, Vector3.one);
                refuelStatus = FuelSystem.RefuelState.AirDisconnected;
            }
        }
        else if (refuelStatus == FuelSystem.RefuelState.AirTransferring)
        {
            // Ends up holding the flow of the last pod that stays connected. Status returns to
            // AirDisconnected when that value is 0, which includes no pod staying connected.
            int maxFuelFlow = 0;
            foreach (var pod in Pods)
            {
                if (pod.RefreshConnection(this))
                {
                    int fuelFlow = UpdateFuelFlowTransfer(dt, pod.FuelReceiver, pod.FuelReceiver.RefuelRateMidAir);
                    maxFuelFlow = fuelFlow;
                    // A negative flow tells the receiver to stop refueling.
                    if (fuelFlow < 0)
                        pod.FuelReceiver.StopRefuel(false);
                }
            }

            if (maxFuelFlow == 0)
                refuelStatus = FuelSystem.RefuelState.AirDisconnected;
        }
        else if (refuelStatus == FuelSystem.RefuelState.AirFinishing)
        {
            bool finishedAll = true;
            foreach (var pod in Pods)
            {
                // Each unstowed drogue moves toward its stowed position, rescaling over the same
                // band as deployment, and is stowed once within 0.1.
                if (!pod.IsStowed)
                {
                    Transform drogueTr = pod.Drogue;
                    Vector3 droguePos = drogueTr.localPosition;
                    Vector3 stowedPos = pod.GetStowedPos(this);
                    Vector3 newPos = Vector3.MoveTowards(droguePos, stowedPos, SpeedDeployDrogues * dt);

                    float ratio = (newPos.z - StowedDroguesPos.z) * fullDeployedDistInv;
                    ratio = Mathf.InverseLerp(distStartRescaleNormalized, distEndRescaleNormalized, ratio);
                    float newDroguePosXY = Mathf.Lerp(StowedDroguesScaleXY, 1.0f, ratio);
                    drogueTr.localScale = new Vector3(newDroguePosXY, newDroguePosXY, 1.0f);

                    if ((newPos - stowedPos).sqrMagnitude < 0.01f)
                    {
                        drogueTr.localPosition = stowedPos;
                        pod.Stow(this);
                    }
                    else
                    {
                        drogueTr.localPosition = newPos;
                        finishedAll = false;
                    }
                }
            }

            // The cycle ends at None only when no pod was still moving this frame.
            if (finishedAll)
                refuelStatus = FuelSystem.RefuelState.None;
        }

        // The shared last locator is placed at this pod's drogue end and rotation just before its
        // mesh is filled, so these steps must stay in this order.
        foreach (var pod in Pods)
        {
            if (!pod.IsStowed)
            {
                LocatorsSectionsProcHose[numSections - 2].position = pod.GetHoseSectionDrogueSideWS(this);
                LocatorsSectionsProcHose[numSections - 2].rotation = pod.Drogue.rotation;
                FillProceduralHoseMesh(pod.ProceduralHose, pod.GetHoseSectionPodSide(this));
            }
        }
    }

    public override void StopFuelTransfer(bool immediate)
    {
        if (refuelStatus == FuelSystem.RefuelState.AirDestroyed)
            return;

        // An immediate stop snaps pods away and ends the cycle. Otherwise receivers are released
        // and AirFinishing retracts the drogues over the following frames.
        if (immediate)
        {
            foreach (var pod in Pods)
                pod.Stow(this);
            refuelStatus = FuelSystem.RefuelState.None;
        }
        else
        {
            foreach (var pod in Pods)
                pod.FuelReceiver = null;
            refuelStatus = FuelSystem.RefuelState.AirFinishing;
        }
    }

    public override bool PrepTransferFuelTo(FuelSystem fuelReceiver)
    {
        // Receivers more than 100 from PodsParent are refused, compared squared.
        if ((fuelReceiver.transform.position - PodsParent.position).sqrMagnitude > 100.0f * 100.0f)
            return false;

        AircraftFuelSystem acFS = fuelReceiver as AircraftFuelSystem;

        Vector3 relPos = acFS.ProbeTip.position - PodsParent.position;
        // Probe offset along PodsParent's right axis, matched against each pod's stored local x.
        float posLateralGlobal = Vector3.Dot(PodsParent.right, relPos);

        foreach (var pod in Pods)
        {
            // The first free pod within LimitLateral takes the receiver; pods already assigned are
            // skipped.
            if (pod.FuelReceiver != null)
                continue;

            if (Mathf.Abs(pod.DroguePosX - posLateralGlobal) < LimitLateral)
            {
                pod.FuelReceiver = acFS;
                return true;
            }
        }

        return false;
    }

    private void FillProceduralHoseMesh(MeshFilter proceduralHose, Vector3 hoseFixedSectionLocalPos)
    {
        Vector3[] vertices, normals;
        Mesh mesh;

        // The mesh is built on a pod's first fill; later fills only move the locator-driven rings.
        if (proceduralHose.sharedMesh == null)
        {
            if (VertsSectionProceduralHose == null)
            {
                VertsSectionProceduralHose = new Vector3[NumVertsPerSection];
                NormsSectionProceduralHose = new Vector3[NumVertsPerSection];
                float accAngle = 0.0f;
                Vector2 initDir = Vector2.up;
                for (int idxVertSecHose = 0; idxVertSecHose < NumVertsPerSection; idxVertSecHose++)
                {
                    var normDir = Useful.RotateVector2D(initDir, -accAngle);
                    var norm = new Vector3(normDir.x, normDir.y, 0.0f);
                    VertsSectionProceduralHose[idxVertSecHose] = norm * RadProceduralHose;
                    NormsSectionProceduralHose[idxVertSecHose] = norm;
                    // Six vertices 60 degrees apart, starting from Vector2.up, at radius
                    // RadProceduralHose; each normal is the unit direction.
                    accAngle += 360.0f / ((float)NumVertsPerSection);
                }
            }

            mesh = new Mesh();
            proceduralHose.mesh = mesh;

            vertices = new Vector3[numSections * NumVertsPerSection];
            normals = new Vector3[numSections * NumVertsPerSection];
            // Ring 0 is the pod-side end: the template offset to hoseFixedSectionLocalPos without
            // rotation. It is written only here, so later fills keep it where it was created.
            for (int idxVertSecHose = NumVertsPerSection - 1; idxVertSecHose >= 0; idxVertSecHose--)
            {
                vertices[idxVertSecHose] = VertsSectionProceduralHose[idxVertSecHose] + hoseFixedSectionLocalPos;
                normals[idxVertSecHose] = NormsSectionProceduralHose[idxVertSecHose];
            }
            FillHoseSections(proceduralHose, vertices, normals);

            // Every vertex gets the same UV, so the whole hose samples one point of its texture.
            Vector2[] uv = new Vector2[numSections * NumVertsPerSection];
            for (int idxUV = uv.Length - 1; idxUV >= 0; idxUV--)
                uv[idxUV] = UVProceduralHose;

            // Each pair of neighbouring rings is joined by six quads of two triangles. Four
            // locators give 5 rings, 30 vertices and 4·6·6 = 144 indices.
            int numTris = (numSections - 1) * NumVertsPerSection * 6;
            int[] triangles = new int[numTris];
            int idxSection = 1, idxTri = 0, idxVert = 0;
            while (idxSection < numSections)
            {
                int initVert = idxVert;
                for (int idxVertSecHose = 0; idxVertSecHose < NumVertsPerSection - 1; idxVertSecHose++)
                {
                    triangles[idxTri] = idxVert;
                    triangles[idxTri + 1] = idxVert + NumVertsPerSection;
                    triangles[idxTri + 2] = idxVert + NumVertsPerSection + 1;

                    triangles[idxTri + 3] = idxVert;
                    triangles[idxTri + 4] = idxVert + NumVertsPerSection + 1;
                    triangles[idxTri + 5] = idxVert + 1;

                    idxVert++;
                    idxTri += 6;
                }

                // The closing quad joins the ring's last vertex to its first, wrapping the tube.
                triangles[idxTri] = idxVert;
                triangles[idxTri + 1] = idxVert + NumVertsPerSection;
                triangles[idxTri + 2] = initVert + NumVertsPerSection;

                triangles[idxTri + 3] = idxVert;
                triangles[idxTri + 4] = initVert + NumVertsPerSection;
                triangles[idxTri + 5] = initVert;

                idxSection++;
                idxTri += 6;
                idxVert++;
            }

            mesh.vertices = vertices;
            mesh.normals = normals;
            mesh.uv = uv;
            mesh.triangles = triangles;

            // pods can go outside their limits of movement - do not cull gigantic mesh
            mesh.bounds = new Bounds(Vector3.zero, Vector3.one * 200.0f);
        }
        else
        {
            mesh = proceduralHose.sharedMesh;
            // Vertices and normals are read, updated in place for rings 1 onward, then written
            // back.
            vertices = mesh.vertices;
            normals = mesh.normals;
            FillHoseSections(proceduralHose, vertices, normals);
            mesh.vertices = vertices;
            mesh.normals = normals;
        }
    }

    /// <summary>
    /// Ring s, from 1, takes the pose of locator s − 1. SectionProcHose is placed there, and its
    /// local-to-world matrix, brought into the hose's local space, transforms the template ring.
    /// </summary>
    private void FillHoseSections(MeshFilter proceduralHose, Vector3[] vertices, Vector3[] normals)
    {
        Transform proceduralHoseTr = proceduralHose.transform;
        Matrix4x4 proceduralHoseWorldToLocalMtx = proceduralHoseTr.worldToLocalMatrix;

        int idxSection = 1, idxVert = NumVertsPerSection;
        while (idxSection < numSections)
        {
            SectionProcHose.position = LocatorsSectionsProcHose[idxSection - 1].position;
            SectionProcHose.rotation = LocatorsSectionsProcHose[idxSection - 1].rotation;
            Matrix4x4 matrix = proceduralHoseWorldToLocalMtx * SectionProcHose.localToWorldMatrix;

            for (int idxVertSecHose = NumVertsPerSection - 1; idxVertSecHose >= 0; idxVertSecHose--)
            {
                vertices[idxVert + idxVertSecHose] = matrix.MultiplyPoint3x4(VertsSectionProceduralHose[idxVertSecHose]);
                normals[idxVert + idxVertSecHose] = matrix.MultiplyVector(NormsSectionProceduralHose[idxVertSecHose]);
            }

            idxSection++;
            idxVert += NumVertsPerSection;
        }
    }

    public void OnApplyDamageEffect(Damageable.DamageData dmgData)
    {
        // Full damage drops every pod. Partial damage removes only wrecked pods, looping backwards
        // so RemoveAt skips no entry.
        if (dmgData.DamageType == Damageable.DamageType.Full)
        {
            foreach (var pod in Pods)
                pod.DestroyProceduralHose();
            Pods.Clear();
            refuelStatus = FuelSystem.RefuelState.AirDestroyed;
        }
        else
        {
            for (int idxPod = Pods.Count - 1; idxPod >= 0; idxPod--)
            {
                if (Pods[idxPod].CheckWrecked())
                {
                    Pods[idxPod].DestroyProceduralHose();
                    Pods.RemoveAt(idxPod);
                }
            }
            if (Pods.Count == 0)
                refuelStatus = FuelSystem.RefuelState.AirDestroyed;
        }
    }

    /// <summary>
    /// Per-pod data set in the inspector; DroguePosX and FuelReceiver are filled at runtime.
    /// </summary>
    [System.Serializable]
    public sealed class RefuelingPod
    {
        public Transform Drogue;
        public MeshFilter ProceduralHose;

        //

        [HideInInspector]
        public float DroguePosX;
        [HideInInspector]
        public AircraftFuelSystem FuelReceiver;

        /// <summary>
        /// Restored when the drogue disconnects or stows; a connected drogue takes the receiver's
        /// body layer.
        /// </summary>
        private int defaultDrogueLayer;

        //

        public bool IsStowed { get { return !Drogue.gameObject.activeSelf; } }

        //

        public void Init(AircraftTanker airTanker)
        {
            // The authored local x fixes the pod's lateral place, and every position set through
            // this class keeps it.
            DroguePosX = Drogue.localPosition.x;
            defaultDrogueLayer = Drogue.gameObject.layer;
            Stow(airTanker);
        }

        public void DestroyProceduralHose()
        {
            if (ProceduralHose.sharedMesh != null)
                UnityEngine.Object.Destroy(ProceduralHose.sharedMesh);
        }

        public void Stow(AircraftTanker airTanker)
        {
            float stowedDroguesScaleXY = airTanker.StowedDroguesScaleXY;
            RefreshPosAndScale(airTanker.StowedDroguesPos,
                new Vector3(stowedDroguesScaleXY, stowedDroguesScaleXY, 1.0f));
            // Stowing resets layer and receiver and hides drogue and hose; IsStowed reads the
            // drogue's active state.
            Drogue.gameObject.layer = defaultDrogueLayer;
            Drogue.gameObject.SetActive(false);
            ProceduralHose.gameObject.SetActive(false);
            FuelReceiver = null;
        }

        public void UnStow()
        {
            Drogue.gameObject.SetActive(true);
            ProceduralHose.gameObject.SetActive(true);
        }

        public void RefreshPos(Vector3 pos)
        {
            // x comes from DroguePosX, so callers can pass one shared position for all pods.
            pos.x = DroguePosX;
            Drogue.localPosition = pos;
        }

        public void RefreshPosAndScale(Vector3 pos, Vector3 scale)
        {
            pos.x = DroguePosX;
            Drogue.localPosition = pos;
            Drogue.localScale = scale;
        }

        public bool RefreshConnection(AircraftTanker airTanker)
        {
            if (FuelReceiver != null)
            {
                // enemy could be self-destructed
                Transform targetProbe = FuelReceiver.ProbeTip;
                // The drogue is moved onto the probe before the limit check, so the check uses the
                // attached position. Out of limits it stays there, unrotated and with its default
                // layer.
                Drogue.position = targetProbe.position;

                if (IsWithinLimits(airTanker))
                {
                    Drogue.rotation = targetProbe.rotation;
                    Drogue.gameObject.layer = FuelReceiver.AircraftBodyLayer;
                    return true;
                }
                else
                {
                    FuelReceiver = null;
                    Drogue.localRotation = Quaternion.identity;
                    Drogue.gameObject.layer = defaultDrogueLayer;
                }
            }

            return false;
        }

        public bool IsWithinLimits(AircraftTanker airTanker)
        {
            // Example with stowed z 0, deployed z −10 and default limits: accepted when x is
            // within 14 of DroguePosX, y is between 20 below and 1 above the stowed y, and z is
            // between −30 and −1.6.
            Vector3 relPos = Drogue.localPosition;
            float difPos = (relPos.x - DroguePosX);
            if (difPos < -airTanker.LimitLateral || difPos > airTanker.LimitLateral)
                return false;
            difPos = relPos.y - airTanker.StowedDroguesPos.y;
            if (difPos < airTanker.LimitDown || difPos > 1.0f)
                return false;
            difPos = relPos.z - airTanker.DeployedDroguesPos.z;
            if (difPos < airTanker.LimitZ)
                return false;
            difPos = relPos.z - airTanker.StowedDroguesPos.z;
            if (difPos > -airTanker.DeployDroguesDistRescale)
                return false;
            return true;
        }

        public Vector3 GetStowedPos(AircraftTanker airTanker)
        {
            Vector3 pos = airTanker.StowedDroguesPos;
            pos.x = DroguePosX;
            return pos;
        }

        public Vector3 GetDeployedPos(AircraftTanker airTanker)
        {
            Vector3 pos = airTanker.DeployedDroguesPos;
            pos.x = DroguePosX;
            return pos;
        }

        public Vector3 GetHoseSectionPodSide(AircraftTanker airTanker)
        {
            Vector3 pos = airTanker.StowedDroguesPos;
            pos.x = DroguePosX;
            // Hose start point: the stowed position on this pod's x, shifted along z by
            // PodHoseSectionZOffset.
            pos.z += airTanker.PodHoseSectionZOffset;
            return pos;
        }

        public Vector3 GetHoseSectionDrogueSideWS(AircraftTanker airTanker)
        {
            // World-space hose end point, offset from the drogue along its forward axis.
            return Drogue.position + Drogue.forward * airTanker.DrogueHoseSectionZOffset;
        }

        public bool CheckWrecked()
        {
            // A pod counts as wrecked when the drogue's parent object is inactive or on the wrecks
            // layer.
            var parentOfDrogueObj = Drogue.parent.gameObject;
            return !parentOfDrogueObj.activeSelf || parentOfDrogueObj.layer == Useful.WrecksLayer;
        }
    }
}
