/*
 * Darkens an object's materials while it passes through tagged occlusion trigger boxes and, when a
 * shadow prefab is set, rebuilds a projected ground shadow mesh every frame. OnTriggerEnter picks
 * an occluder and reads its levels from digits in the collider's name. UpdateOcclusion then turns
 * the object's position along that box into a 0..1 amount, and ApplyOcclusion converts level and
 * amount into light and ambient factors for each Occluded part. UpdateShadowMesh asks the height
 * grid for ground triangles along the limited light direction, flattens them into the light's
 * plane and fills up to four UV sets from the ShadowSlice transforms. The vertex, UV, color and
 * index buffers are static, so all instances reuse the same storage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class MatIllumOcc : MonoBehaviour
{
    /// <summary>
    /// Character positions in an occluder collider's name: the digit at index 4 gives the occlusion
    /// level and the digit at index 6 gives the ambient boost level.
    /// </summary>
    private const int IdxCharOccLevel = 4;
    private const int IdxCharBoostAmbLevel = 6;
    private const int IdxFirstCharCode = 7;

    [Space(5f)]
    public float MaxDistProj = 500f;
    public float RadiusProj = 50f;
    public float YOffsetMin = 0.05f;
    public float YOffsetMax = 10f;
    /// <summary>
    /// Slice s writes mesh channel uv, uv2, uv3 or uv4 in that order, matching the four static UV
    /// buffers.
    /// </summary>
    public ShadowSlice[] ShadowSlices;
    [Space(5f)]
    public GameObject PrefabShadowSurf;

    [Space(5f)]
    public float HalfLengthOcc;
    public float MaxRadiusOcc;
    /// <summary>
    /// Light factor reached at occlusion level 4 and beyond; the ambient factor reaches its value
    /// at level 9.
    /// </summary>
    public float FullOccLightStrength = 0.2f;
    public float FullOccAmbientStrength = 0.4f;
    /// <summary>
    /// When positive, this overrides the levels reported to children, and CheckUsableOccluder then
    /// ignores the occluder boxes of this object's own proxy collider.
    /// </summary>
    public int OwnLevelOcclusion;
    public int OwnLevelBoostAmbient;
    public List<Occluded> OccludedParts;

    private MeshFilter shadowMesh;
    private Renderer shadowRenderer;
    private Damageable damageable;
    private PhysSystem physSystem;

    private BoxCollider[] ownTriggerOcc;
    /// <summary>
    /// Current occlusion amount in 0..1; it scales both the material factors and the shadow's
    /// vertex alpha.
    /// </summary>
    private float crtOcclusion;
    private int levelOcclusion;
    private int levelBoostAmbient;
    private BoxCollider triggerOcc;
    /// <summary>
    /// Starts at -1 so the first shadow build sets the material color, unless the manager's count
    /// is also -1.
    /// </summary>
    private int lightModificationCount = -1;

    /// <summary>
    /// The shadow vertices are in world space and the mesh sits at the origin, so huge fixed bounds
    /// keep it from being culled by stale bounds.
    /// </summary>
    private static readonly Bounds StandardBounds = new Bounds(Vector3.zero, Vector3.one * 20000f);
    private static readonly string OcclusionTag = "Occ";

    /// <summary>
    /// Shared by every instance and allocated on the first Start that has a shadow prefab; each
    /// UpdateShadowMesh call clears and refills them before use.
    /// </summary>
    private static ArrayR<Vector3> verts;
    private static ArrayR<Vector2>[] uvs;
    private static ArrayR<Color> colors;
    private static ArrayR<int> indices;
    private static ArrayR<Vector2> vec2D;

    /// <summary>
    /// Own levels take precedence over levels received from a trigger whenever they are positive.
    /// </summary>
    public int LevelOcclusionOnChildren { get { return OwnLevelOcclusion > 0 ? OwnLevelOcclusion : levelOcclusion; } }
    public int LevelBoostAmbientOnChildren { get { return OwnLevelBoostAmbient > 0 ? OwnLevelBoostAmbient : levelBoostAmbient; } }

    private void Start()
    {
        // Shadow resources are created only with a prefab; without one, Update skips all shadow
        // work and only occlusion runs.
        if (PrefabShadowSurf != null)
        {
            GameObject goShadow = Instantiate(PrefabShadowSurf);
            goShadow.transform.parent = Useful.UseTempMissionTransform;
            shadowMesh = goShadow.GetComponent<MeshFilter>();
            shadowMesh.mesh = new Mesh();
            shadowRenderer = goShadow.GetComponent<Renderer>();

            damageable = GetComponent<Damageable>();
            physSystem = GetComponent<PhysSystem>();

            if (verts == null)
            {
                verts = new ArrayR<Vector3>(0, 64);
                uvs = new ArrayR<Vector2>[4];
                for (int s = 0; s < uvs.Length; s++)
                {
                    uvs[s] = new ArrayR<Vector2>(0, 64);
                }
                colors = new ArrayR<Color>(0, 64);
                indices = new ArrayR<int>(0, 128);
                vec2D = new ArrayR<Vector2>(0, 64);
            }
        }

        // Keeps the release distance from being shorter than the ramp, so the occluder is not
        // dropped before the ramp ends.
        if (MaxRadiusOcc < HalfLengthOcc)
        {
            MaxRadiusOcc = HalfLengthOcc;
        }
    }

    private void OnDestroy()
    {
        // The Mesh made in Start belongs to this component and is destroyed explicitly, together
        // with the shadow object that lives under the mission transform rather than under this
        // object.
        if (shadowMesh != null)
        {
            if (shadowMesh.sharedMesh != null)
            {
                Destroy(shadowMesh.sharedMesh);
            }
            Destroy(shadowMesh.gameObject);
            shadowMesh = null;
        }
    }

    private void Update()
    {
        // Occlusion is updated first, so it keeps running even without a shadow. Once the
        // Damageable is destroyed, though, disabling the component stops both.
        UpdateOcclusion();

        if (shadowMesh != null)
        {
            if (damageable != null && damageable.IsDestroyed)
            {
                shadowMesh.gameObject.SetActive(false);
                enabled = false;
                return;
            }

            UpdateShadowMesh();
        }
    }

    private void UpdateShadowMesh()
    {
        // The shadow is lifted further from the ground the higher the object is. For example, with
        // MaxDistProj 500 and GroundDist 250.5, InverseLerp(1, 500, 250.5) = 0.5, so yOffset =
        // Lerp(0.05, 10, 0.5) = 5.025.
        float yOffset;
        if (physSystem != null)
        {
            float lerpVal = Mathf.InverseLerp(1f, MaxDistProj, physSystem.GroundDist);
            yOffset = Mathf.Lerp(YOffsetMin, YOffsetMax, lerpVal);
        }
        else
        {
            yOffset = YOffsetMin;
        }

        TimeWeatherManager timeWeatherMng = Useful.UseTimeWeatherMng;
        Transform shadowBase = timeWeatherMng.LimitedLightDir;
        Vector3 shadowProjFwd = shadowBase.forward;
        // GetTriangles fills verts and indices; if it reports failure, the shadow object is hidden
        // for this frame.
        if (Useful.UseHeightGrid.GetTriangles(base.transform.position, shadowProjFwd, MaxDistProj, RadiusProj, yOffset, float.MinValue, verts, indices))
        {
            Vector3 shadowProjPos = shadowBase.position;
            shadowMesh.gameObject.SetActive(true);
            // Vertices are treated as world positions (see the InverseTransformPoint calls below),
            // so the shadow object is placed at the origin.
            shadowMesh.transform.position = Vector3.zero;

            int lightModCount = timeWeatherMng.LightModificationCount;
            // The material color is recomputed only when the manager's modification count changes.
            // Its alpha is 0.75 at full shadow strength and 0.375 at strength 0.5.
            if (lightModificationCount != lightModCount)
            {
                lightModificationCount = lightModCount;
                float darknessAlphaMul = Mathf.Lerp(0f, 0.75f, timeWeatherMng.MainLight.shadowStrength);
                Color shadowColor = Useful.ChangeColorElements(timeWeatherMng.GetAmbientLightColorScaled(0.2f), Useful.ColorElemName.A, darknessAlphaMul);
                shadowRenderer.sharedMaterial.color = shadowColor;
            }

            Mesh shadowSharedMesh = shadowMesh.sharedMesh;
            shadowSharedMesh.vertices = verts.GetDataCopy();
            // Full occlusion fades the shadow to alpha 0.1; no occlusion leaves it at 1.
            Color uvColor = new Color(1f, 1f, 1f, 1f - crtOcclusion * 0.9f);
            colors.ClearCount();
            vec2D.ClearCount();
            // Projects each vertex onto the light's local XY plane. ComputeShadowSliceUVs reads
            // vec2D, so it must be filled before the slice loop.
            foreach (Vector3 v in verts)
            {
                Vector3 vRlt = shadowBase.InverseTransformPoint(v);
                vec2D.Add(new Vector2(vRlt.x, vRlt.y));
                colors.Add(uvColor);
            }

            for (int s = 0; s < ShadowSlices.Length; s++)
            {
                ArrayR<Vector2> uvArr = uvs[s];
                uvArr.ClearCount();
                // A null slice, or one too edge-on to the light, gets zero UVs, which keeps each
                // UV array the same length as the vertex array.
                Transform shadowSlice = ShadowSlices[s].ChooseSliceTransform(shadowProjFwd, shadowProjPos);
                if (shadowSlice != null)
                {
                    Vector3 shadowRlt = shadowBase.InverseTransformPoint(shadowSlice.position);
                    Vector2 shadowSlicePos = new Vector2(shadowRlt.x, shadowRlt.y);
                    shadowRlt = shadowBase.InverseTransformDirection(shadowSlice.right);
                    // The slice axes are scaled by the transform's local scale, so a slice's quad
                    // of that size maps onto the 0..1 UV range.
                    Vector2 shadowSliceU = new Vector2(shadowRlt.x, shadowRlt.y) * shadowSlice.localScale.x;
                    shadowRlt = shadowBase.InverseTransformDirection(shadowSlice.up);
                    Vector2 shadowSliceV = new Vector2(shadowRlt.x, shadowRlt.y) * shadowSlice.localScale.y;
                    ComputeShadowSliceUVs(uvArr, shadowSliceU, shadowSliceV, shadowSlicePos);
                }
                else
                {
                    for (int v = verts.Count - 1; v >= 0; v--)
                    {
                        uvArr.Add(Vector2.zero);
                    }
                }

                Vector2[] uvCopy = uvArr.GetDataCopy();
                if (s == 0)
                {
                    shadowSharedMesh.uv = uvCopy;
                }
                else if (s == 1)
                {
                    shadowSharedMesh.uv2 = uvCopy;
                }
                else if (s == 2)
                {
                    shadowSharedMesh.uv3 = uvCopy;
                }
                else
                {
                    shadowSharedMesh.uv4 = uvCopy;
                }
            }

            shadowSharedMesh.colors = colors.GetDataCopy();
            shadowSharedMesh.triangles = indices.GetDataCopy();
            shadowSharedMesh.bounds = StandardBounds;
        }
        else
        {
            shadowMesh.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Expresses each vec2D point relative to center in the basis (uAxis, vAxis) and adds 0.5, so
    /// center maps to (0.5, 0.5) and center + 0.5*uAxis + 0.5*vAxis maps to (1, 1). One coefficient
    /// comes from a dot product with a vector perpendicular to the other axis. The second comes
    /// from back-substituting into whichever row (x or y) has the larger component. If both axes
    /// are nearly parallel, every factor becomes zero and each UV is (0.5, 0.5).
    /// </summary>
    private void ComputeShadowSliceUVs(ArrayR<Vector2> uvArr, Vector2 uAxis, Vector2 vAxis, Vector2 center)
    {
        float ax = uAxis.x;
        float bx = vAxis.x;
        float ay = uAxis.y;
        float by = vAxis.y;

        // The sign factor only flips the perpendicular; dividing by A or B later cancels it.
        float acx_sgn = Mathf.Sign(ax * ay);
        float ax_cx = ay * acx_sgn;
        float ay_cx = -ax * acx_sgn;

        float A = bx * ax_cx + by * ay_cx;

        float bdx_sgn = Mathf.Sign(bx * by);
        float bx_dx = by * bdx_sgn;
        float by_dx = -bx * bdx_sgn;

        float B = ax * bx_dx + ay * by_dx;

        bool swapped = false;
        float one_det_swp;
        float one_det;
        // Divides by whichever of A and B is larger in magnitude, to avoid a near-zero
        // denominator. In this branch u is the vAxis coefficient and k is the uAxis coefficient.
        if (Mathf.Abs(A) >= Mathf.Abs(B))
        {
            if (Mathf.Abs(A) > 1e-6f)
            {
                ax_cx /= A;
                ay_cx /= A;
                // Example: uAxis (2,0), vAxis (0,1), point (1,0.5). Here A = -2 and B = 2, so this
                // branch runs with ax_cx = 0, ay_cx = 1, swapped, and one_det_swp = 0.5. That
                // gives u = 0.5 and k = 0.5, so the UV is (1, 1).
                if (Mathf.Abs(ax) > Mathf.Abs(ay))
                {
                    if (Mathf.Abs(ax) > 1e-6f)
                    {
                        one_det_swp = 1 / ax;
                        one_det = bx * one_det_swp;
                        swapped = true;
                    }
                    else
                    {
                        one_det = one_det_swp = 0f;
                    }
                }
                else
                {
                    if (Mathf.Abs(ay) > 1e-6f)
                    {
                        one_det_swp = 1 / ay;
                        one_det = by * one_det_swp;
                    }
                    else
                    {
                        one_det = one_det_swp = 0f;
                    }
                }
            }
            else
            {
                float zVal = 0f;
                one_det = one_det_swp = zVal;
                ay_cx = ax_cx = zVal;
            }

            foreach (Vector2 v in vec2D)
            {
                float vx = v.x - center.x;
                float vy = v.y - center.y;
                float u = vx * ax_cx + vy * ay_cx;
                float k = (swapped ? vx : vy) * one_det_swp - one_det * u;
                uvArr.Add(new Vector2(k + 0.5f, u + 0.5f));
            }
        }
        else
        {
            // Mirror of the branch above: u is the uAxis coefficient and k is the vAxis
            // coefficient, so the output order is swapped back.
            if (Mathf.Abs(B) > 1e-6f)
            {
                bx_dx /= B;
                by_dx /= B;
                if (Mathf.Abs(bx) > Mathf.Abs(by))
                {
                    if (Mathf.Abs(bx) > 1e-6f)
                    {
                        one_det_swp = 1 / bx;
                        one_det = ax * one_det_swp;
                        swapped = true;
                    }
                    else
                    {
                        one_det = one_det_swp = 0f;
                    }
                }
                else
                {
                    if (Mathf.Abs(by) > 1e-6f)
                    {
                        one_det_swp = 1 / by;
                        one_det = ay * one_det_swp;
                    }
                    else
                    {
                        one_det = one_det_swp = 0f;
                    }
                }
            }
            else
            {
                float zVal = 0f;
                one_det = one_det_swp = zVal;
                by_dx = bx_dx = zVal;
            }

            foreach (Vector2 v in vec2D)
            {
                float vx = v.x - center.x;
                float vy = v.y - center.y;
                float u = vx * bx_dx + vy * by_dx;
                float k = (swapped ? vx : vy) * one_det_swp - one_det * u;
                uvArr.Add(new Vector2(u + 0.5f, k + 0.5f));
            }
        }
    }

    /// <summary>
    /// Livery calls touch only OccludedParts[0]. Replacing its material drops any occlusion copy,
    /// and occlusion is not reapplied until ApplyOcclusion next runs.
    /// </summary>
    public Material GetLiveryMaterial()
    {
        return OccludedParts[0].SharedMaterial;
    }

    public void SetNewLiveryMaterial(string nameLivery)
    {
        Material mat = Useful.UseMatManager.GetLiveryMaterial(nameLivery);
        if (mat != null)
        {
            OccludedParts[0].ReplaceSharedMaterial(mat);
        }
    }

    public void SetNewColoredMaterial(float[] hsbg)
    {
        Material mat = Useful.UseMatManager.GetColoredMaterial(OccludedParts[0].SharedMaterial, hsbg);
        if (mat != null)
        {
            OccludedParts[0].ReplaceSharedMaterial(mat);
        }
    }

    /// <summary>
    /// Sets the amount to either full or none without a trigger, and tries a common material first.
    /// </summary>
    public void SetOccluded(int levelOcclusion, int levelBoostAmbient = 0)
    {
        this.levelOcclusion = levelOcclusion;
        this.levelBoostAmbient = levelBoostAmbient;
        crtOcclusion = (levelOcclusion == 0) ? 0 : 1;
        ApplyOcclusion(true);
    }

    private void OnOutOfProxyParent()
    {
        SetOccluded(0, 0);
    }

    private void OnTriggerEnter(Collider collider)
    {
        // Re-entering the current occluder, or a collider that fails the tag and own-box checks,
        // is ignored.
        if (collider == triggerOcc || !CheckUsableOccluder(collider))
        {
            return;
        }
        int newOccLevel = (int)char.GetNumericValue(collider.name, IdxCharOccLevel);
        // A lower level number wins. For example, when occluded at level 3, entering a level-2 box
        // switches to it, while a level-5 box is ignored. The amount itself is recomputed by
        // UpdateOcclusion on a later frame.
        if (levelOcclusion == 0 || levelOcclusion >= newOccLevel)
        {
            levelOcclusion = newOccLevel;
            levelBoostAmbient = (int)char.GetNumericValue(collider.name, IdxCharBoostAmbLevel);
            triggerOcc = collider as BoxCollider;
        }
    }

    private bool CheckUsableOccluder(Collider collider)
    {
        if (collider.tag != OcclusionTag)
        {
            return false;
        }
        // With an own level, physSystem must exist. Its proxy occluders are copied once on the
        // first check and then excluded, so the object is not occluded by its own boxes.
        if (OwnLevelOcclusion > 0)
        {
            if (ownTriggerOcc == null)
            {
                BoxCollider[] myOccs = physSystem.ProxyColl.Occluders;
                ownTriggerOcc = new BoxCollider[myOccs.Length];
                myOccs.CopyTo(ownTriggerOcc, 0);
            }
            for (int i = 0; i < ownTriggerOcc.Length; i++)
            {
                if (ownTriggerOcc[i] == collider)
                {
                    return false;
                }
            }
        }
        return true;
    }

    private void ApplyOcclusion(bool tryUseCommonMat = false)
    {
        // Zero occlusion restores each part's shared material and destroys any per-part copies.
        if (crtOcclusion <= 0)
        {
            foreach (Occluded part in OccludedParts)
            {
                part.RemoveOccMaterial();
            }
            return;
        }

        // Example: level 2 with FullOccLightStrength 0.2 gives maxLightOcc = Lerp(1, 0.2, 0.5) =
        // 0.6, so at crtOcclusion 0.5 lightOcc is 0.8. The ambient maximum is Lerp(1, 0.4, 0.125)
        // = 0.925, so ambientOcc is 0.9625.
        float maxLightOcc = Mathf.Lerp(1f, FullOccLightStrength, Mathf.InverseLerp(0, 4, levelOcclusion));
        float lightOcc = Mathf.Lerp(1f, maxLightOcc, crtOcclusion);
        float maxAmbientOcc;
        if (levelBoostAmbient == 0)
        {
            maxAmbientOcc = Mathf.Lerp(1f, FullOccAmbientStrength, Mathf.InverseLerp(1, 9, levelOcclusion));
        }
        else
        {
            // A non-zero boost level is used directly as the ambient factor at full occlusion, so
            // 2 doubles the ambient light instead of dimming it.
            maxAmbientOcc = levelBoostAmbient;
        }
        float ambientOcc = Mathf.Lerp(1f, maxAmbientOcc, crtOcclusion);

        foreach (Occluded part in OccludedParts)
        {
            part.SetOcclusion(tryUseCommonMat, lightOcc, ambientOcc);
        }
    }

    private void UpdateOcclusion()
    {
        // With no occluder, or while immobilized, the last applied occlusion is kept unchanged.
        if (triggerOcc == null || (physSystem != null && physSystem.Mobility == PhysSystem.MobilityState.Immobilized))
        {
            return;
        }

        float crtOccBkp = crtOcclusion;
        float halfLengthTrigger = triggerOcc.size.z * .5f;
        Transform trans = triggerOcc.transform;
        // Signed distance of this object along the trigger's forward axis. Example: trigger depth
        // 10 and HalfLengthOcc 5 give maxLimit 10, so a distance of 0 yields 0.5, -10 yields 0 and
        // +10 yields 1.
        float posSrfRltToOcc = Vector3.Dot(trans.forward, transform.position - trans.position);
        float maxLimit = HalfLengthOcc + halfLengthTrigger;
        crtOcclusion = Mathf.InverseLerp(-maxLimit, maxLimit, posSrfRltToOcc);

        bool outOfReach = Mathf.Abs(posSrfRltToOcc) > MaxRadiusOcc + halfLengthTrigger;
        if (outOfReach)
        {
            // Leaving behind the box clears the levels. Leaving past its far side keeps them with
            // an amount of 1, so the object stays occluded after the occluder is dropped.
            if (crtOcclusion <= 0)
            {
                levelOcclusion = 0;
                levelBoostAmbient = 0;
            }
            triggerOcc = null;
            ApplyOcclusion(true);
        }
        else if (crtOcclusion != crtOccBkp)
        {
            // Material parameters are rewritten only when the amount changed since the last frame.
            ApplyOcclusion();
        }
    }

    [Serializable]
    public sealed class ShadowSlice
    {
        public Transform Trans;
        public Transform TransAux;
        public float DotMinLimit = 0.2f;

        /// <summary>
        /// Uses the transform that lies farther along the light direction from lightPos; when
        /// TransAux is set, Trans must be set too. Returns null when the chosen slice faces the
        /// light at no more than DotMinLimit (absolute dot of the light direction and its forward).
        /// </summary>
        public Transform ChooseSliceTransform(Vector3 lightDir, Vector3 lightPos)
        {
            Transform crtShadowSlice;
            if (TransAux != null)
            {
                float distTrans = Vector3.Dot(Trans.position - lightPos, lightDir);
                float distAux = Vector3.Dot(TransAux.position - lightPos, lightDir);
                if (distTrans > distAux)
                {
                    crtShadowSlice = Trans;
                }
                else
                {
                    crtShadowSlice = TransAux;
                }
            }
            else if (Trans != null)
            {
                crtShadowSlice = Trans;
            }
            else
            {
                return null;
            }

            float dot = Mathf.Abs(Vector3.Dot(lightDir, crtShadowSlice.forward));
            if (dot > DotMinLimit)
            {
                return crtShadowSlice;
            }
            return null;
        }
    }

    [Serializable]
    public sealed class Occluded
    {
        [HideInInspector]
        public Material OccMaterial;

        public Material SharedMaterial;
        public bool CanCreateCommonMaterial;
        public Renderer[] AffectedRenderers;

        /// <summary>
        /// With tryUseCommonMat, a material from the manager replaces any private copy on the
        /// renderers. Otherwise a private copy of SharedMaterial is created on first need and
        /// assigned to every affected renderer, and only that copy gets the occlusion values.
        /// </summary>
        public void SetOcclusion(bool tryUseCommonMat, float lightOcc, float ambientOcc)
        {
            Material occMaterial = null;
            if (tryUseCommonMat)
            {
                occMaterial = Useful.UseMatManager.GetOccludedMaterial(SharedMaterial, lightOcc, ambientOcc, CanCreateCommonMaterial);
                if (occMaterial != null)
                {
                    RemoveOccMaterial(occMaterial);
                }
            }

            if (OccMaterial == null && occMaterial == null)
            {
                OccMaterial = new Material(SharedMaterial);
                foreach (Renderer r in AffectedRenderers)
                {
                    r.sharedMaterial = OccMaterial;
                }
            }

            if (OccMaterial != null)
            {
                CommonMatManager.SetMaterialOcclusion(OccMaterial, SharedMaterial, lightOcc, ambientOcc);
            }
        }

        /// <summary>
        /// Points the renderers at the given material, or at SharedMaterial when none is given,
        /// then destroys the private copy.
        /// </summary>
        public void RemoveOccMaterial(Material resetToMaterial = null)
        {
            if (resetToMaterial == null)
            {
                resetToMaterial = SharedMaterial;
            }
            foreach (Renderer r in AffectedRenderers)
            {
                r.sharedMaterial = resetToMaterial;
            }
            if (OccMaterial != null)
            {
                Destroy(OccMaterial);
                OccMaterial = null;
            }
        }

        public void ReplaceSharedMaterial(Material newSharedMaterial)
        {
            SharedMaterial = newSharedMaterial;
            RemoveOccMaterial(newSharedMaterial);
        }

        public void EditorPopulateAffectedRenderers(MatIllumOcc matIllumOcc)
        {
            Renderer[] allRenderers = matIllumOcc.GetComponentsInChildren<Renderer>(true);
            int rendCount = allRenderers.Length;
            // Swap-removes renderers whose material differs from SharedMaterial, scanning
            // backwards so each swapped-in element has already been checked. The kept order is not
            // preserved.
            for (int i = rendCount - 1; i >= 0; i--)
            {
                if (allRenderers[i].sharedMaterial != SharedMaterial)
                {
                    allRenderers[i] = allRenderers[rendCount - 1];
                    rendCount -= 1;
                }
            }
            AffectedRenderers = new Renderer[rendCount];
            Array.Copy(allRenderers, AffectedRenderers, rendCount);
        }

        public void EditorRefreshAffectedRenderersMaterial()
        {
            foreach (Renderer r in AffectedRenderers)
            {
                r.sharedMaterial = SharedMaterial;
            }
        }
    }
}
