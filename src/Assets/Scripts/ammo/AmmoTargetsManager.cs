/*
 * Simulates fired rounds without per-round GameObjects and draws all of them, plus mesh-based
 * blasts, through one combined mesh. Rounds and registered targets each sit in slot arrays whose
 * removed entries become null and are refilled later. When a round is fired, the targets it could
 * reach are written into the shared projTgtAssoc array as a zero-terminated run of (target index +
 * 1) values, and the round keeps the start of that run. Each LateUpdate moves the mesh, advances
 * the rounds, resolves hits against each round's candidates, spawns blasts, and frees finished
 * rounds along with their runs. Adding or removing rounds or blasts sets dirtyMesh, so the next
 * frame rebuilds the mesh instead of only shifting it.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public class AmmoTargetsManager : MonoBehaviour
{
    /// <summary>
    /// Lookups go by RoundType, and each round stores an index into this array, so the array must
    /// keep its order while rounds are in flight.
    /// </summary>
    [Space(5)]
    public AmmoData[] AmmoTypes;

    /// <summary>
    /// Only StationaryLayers limit a round's range when it is fired. Both masks together form the
    /// mask for raycasts during flight.
    /// </summary>
    [Space(5)]
    public LayerMask StationaryLayers;
    public LayerMask MovableLayers;

    [Space(5)]
    public MeshFilter RoundsMeshFilter;

    /// <summary>
    /// A target's slot index stays valid while it is registered because removal only nulls the
    /// slot. idxFirstEmptyTarget is the lowest free slot, or Count when no slot is free.
    /// </summary>
    private ArrayR<Target> targets;
    private int idxFirstEmptyTarget;

    /// <summary>
    /// Uses the same slot scheme as targets. The slot index is what FireProjectile returns and what
    /// RemProjectile takes.
    /// </summary>
    private ArrayR<Projectile> projectiles;
    private int idxFirstEmptyProjectile;
    /// <summary>
    /// Recounted each LateUpdate as the number of rounds still flying after their update.
    /// </summary>
    private int numActiveProjectiles;

    private ArrayR<BlastEffect> blasts;
    private int layersMask;

    /// <summary>
    /// A flat pool of candidate runs. A value of 0 marks an empty cell, which is why entries store
    /// index + 1. A run ends at its first 0 or at the array end. idxFirstEmptyProjTgtAssoc is where
    /// the search for free space begins.
    /// </summary>
    private ArrayR<int> projTgtAssoc;
    private int idxFirstEmptyProjTgtAssoc;

    /// <summary>
    /// Scratch buffer that FindPossibleTargets fills for the round being fired.
    /// </summary>
    private ArrayR<int> tempArray;

    private Mesh mesh;
    /// <summary>
    /// When false, UpdateMesh only translates the existing vertices. When true, it rebuilds
    /// vertices, UVs and triangles from scratch.
    /// </summary>
    private bool dirtyMesh;
    private ArrayR<Vector3> tempVerts;
    private ArrayR<Vector2> tempUVs;
    private ArrayR<int> tempIndices;

    public bool ActiveInGame = true;


    public int HitLayersMask { get { return layersMask; } }

    /// <summary>
    /// The manager registers itself even when inactive. Gun.Start reads this reference, and that
    /// works because Unity runs Awake on scene objects before any Start.
    /// </summary>
    private void Awake()
    {
        Useful.UseAmmoTargetsMng = this;

        if (ActiveInGame)
        {
            // Each AmmoData is initialized before UpdateMesh reads its geometry.
            foreach (AmmoData ammo in AmmoTypes)
                ammo.Init();

            targets = new ArrayR<Target>(16, 32);
            projectiles = new ArrayR<Projectile>(0, 128);
            blasts = new ArrayR<BlastEffect>(0, 32);
            projTgtAssoc = new ArrayR<int>(0, 512);
            tempArray = new ArrayR<int>(0, 16);

            tempVerts = new ArrayR<Vector3>(1024, 512);
            tempUVs = new ArrayR<Vector2>(1024, 512);
            tempIndices = new ArrayR<int>(2048, 1024);

            // Mask for in-flight raycasts in Projectile.Update.
            layersMask = StationaryLayers.value | MovableLayers.value;

            mesh = new Mesh();
            RoundsMeshFilter.mesh = mesh;

            dirtyMesh = true;
        }
        else
        {
            // Disabling keeps LateUpdate from touching the unallocated arrays. AddTarget,
            // RemTarget and ClearAll check ActiveInGame themselves.
            this.enabled = false;
        }
    }

    public void ClearAll()
    {
        if (ActiveInGame)
        {
            targets.Clear(true, true);

            projectiles.Clear(true, true);
            blasts.Clear(true, false);

            projTgtAssoc.Clear(true, true);

            // The free-space searches restart at the beginning of the cleared arrays.
            idxFirstEmptyTarget = idxFirstEmptyProjectile = idxFirstEmptyProjTgtAssoc = 0;

            dirtyMesh = true;

            tempVerts.Clear(true, true);
            tempUVs.Clear(true, true);
            tempIndices.Clear(true, true);
        }
    }

    private void LateUpdate()
    {
        float dt = Time.deltaTime;

        // The mesh step runs before the rounds move. In the translate-only case it shifts vertices
        // by the same Dir * Speed * dt that Projectile.Update then adds to Pos.
        UpdateMesh(dt);

        numActiveProjectiles = 0;

        for (int i = 0, ni = projectiles.Count; i < ni; i++)
        {
            Projectile projectile = projectiles[i];
            if (projectile == null) continue;

            // Returns null while the round keeps flying. Any RaycastHit returned means the round
            // is finished.
            var maybeHit = projectile.Update(dt, targets, projTgtAssoc, layersMask);

            // projectile has reached its limit
            if (maybeHit != null)
            {
                // A distance above 0 means either a real hit, or a round that used up a range
                // shortened at fire time. A distance of -1 means the round spent its full range,
                // and it vanishes without a blast.
                RaycastHit hit = maybeHit.Value;

                // check for hit
                if (hit.distance > 0f)
                {
                    FindAndApplyDamageOnTarget(projectile, maybeHit.Value);

                    // Dir is unit length, so the blast sits one unit back from the impact point,
                    // on the side the round came from.
                    Vector3 blastEffPos = maybeHit.Value.point - projectile.Dir;
                    AmmoData ammo = AmmoTypes[projectile.AmmoTypeIdx];

                    if (ammo.BlastParticlesPrefab != null)
                    {
                        // A particle prefab becomes its own object, parented under
                        // Useful.UseTempMissionTransform and destroyed after one system duration.
                        // Ammo without a prefab gets a mesh blast instead.
                        var gblastParticles = Instantiate(ammo.BlastParticlesPrefab);
                        gblastParticles.transform.position = blastEffPos;
                        gblastParticles.transform.parent = Useful.UseTempMissionTransform;
                        var parts = gblastParticles.GetComponent<ParticleSystem>();
                        parts.Play(true);
                        Destroy(gblastParticles, parts.duration);
                    }
                    else
                    {
                        blasts.Add(new BlastEffect(ammo, blastEffPos));
                    }
                }

                // remove this projectile
                RemProjectile(i);
            }
            else
            {
                numActiveProjectiles++;
            }
        }

        // Iterating from the end means removing entry i never moves an entry that is still to be
        // visited.
        for (int i = blasts.Count - 1; i >= 0; i--)
        {
            if (!blasts[i].Update(dt))
            {
                blasts.RemAt(i);
                // An expired blast removes vertices from the combined mesh, so the mesh must be
                // rebuilt.
                dirtyMesh = true;
            }
        }
    }

    #region Fire, Remove

    /// <summary>
    /// Returns null when no ammo type has this RoundType. If several match, the first one wins.
    /// </summary>
    public AmmoData GetAmmoData(RoundType roundType)
    {
        return Array.Find(AmmoTypes, (ammo) => { return ammo.RoundType == roundType; });
    }

    public int FireProjectile(RoundType roundType, Vector3 pos, Vector3 fwd, Vector3 velo, float maxRange, float dispersion)
    {
        int ammoIdx = Array.FindIndex(AmmoTypes, (ammo) => { return ammo.RoundType == roundType; });
        if (ammoIdx < 0)
        {
            Debug.LogWarningFormat("Ammo {0} not found", roundType.ToString());
            return -1;
        }

        // The round's velocity is the muzzle speed along fwd plus the shooter's velocity. For
        // example, fwd (0,0,1), ammo speed 800 and shooter velocity (0,0,100) give speed 900 and
        // direction (0,0,1).
        Vector3 dir = fwd * AmmoTypes[ammoIdx].Speed + velo;
        // Clamping to at least 1 keeps this division and the later DistLeft / Speed finite. Below
        // 1, dir is left shorter than unit length, and the Projectile constructor normalizes that
        // away.
        float speed = Mathf.Max(1f, dir.magnitude);
        dir /= speed;

        RaycastHit hitInfo;
        float range;
        // The stationary hit distance becomes the round's range. A hit here also leaves atMaxRange
        // false, so the round ends with a blast even if its final raycast misses.
        if (Physics.Raycast(pos, dir, out hitInfo, maxRange, StationaryLayers.value))
        {
            range = hitInfo.distance;
        }
        else
        {
            range = maxRange;
        }

        Projectile projectile = new Projectile(
            ammoIdx, pos, dir, fwd, speed, range, maxRange, dispersion, AmmoTypes[ammoIdx].DamageRadius);

        // Candidates come back in tempArray as index + 1 values. With no candidates, IdxTgtAssoc
        // stays -1 and the round only raycasts when its range runs out.
        int numTgts = projectile.FindPossibleTargets(targets, tempArray);
        if (numTgts > 0)
        {
            // Looks for numTgts + 1 consecutive zero cells: numTgts cells for the indices and one
            // zero left as the terminator. For example, with 2 targets and cells 5, 6 and 7 all
            // zero, cells 5 and 6 are written and cell 7 stays 0.
            int curConsecEmptyC = 0;
            int tgtAssChunkSt = idxFirstEmptyProjTgtAssoc;
            for (int i = tgtAssChunkSt; i < projTgtAssoc.Count; i++)
            {
                int t = projTgtAssoc[i];
                if (t == 0)
                {
                    if (++curConsecEmptyC > numTgts)
                    {
                        // write potential target indices
                        for (int j = 0; j < numTgts; j++)
                        {
                            projTgtAssoc[tgtAssChunkSt + j] = tempArray[j];
                        }

                        projectile.IdxTgtAssoc = tgtAssChunkSt;

                        // update the position of the next 'free' cell
                        if (tgtAssChunkSt == idxFirstEmptyProjTgtAssoc)
                        {
                            // If the run took the first free space, the search start moves past
                            // the new terminator to the first pair of adjacent zero cells. If
                            // there is no such pair, it moves to Count.
                            idxFirstEmptyProjTgtAssoc = projTgtAssoc.Count;

                            tgtAssChunkSt += numTgts + 1;
                            for (; tgtAssChunkSt < projTgtAssoc.Count - 1; tgtAssChunkSt++)
                            {
                                if (projTgtAssoc[tgtAssChunkSt] == 0 && projTgtAssoc[tgtAssChunkSt + 1] == 0)
                                {
                                    idxFirstEmptyProjTgtAssoc = tgtAssChunkSt;
                                    break;
                                }
                            }
                        }

                        break;
                    }
                }
                else
                {
                    // The extra i++ skips the cell right after a used one, leaving it for that
                    // run's terminator. The counted stretch restarts two cells past the used cell.
                    i++;
                    tgtAssChunkSt = i + 1;
                    curConsecEmptyC = 0;
                }
            }

            // no space left, just append the targets to the end of the list
            if (curConsecEmptyC <= numTgts)
            {
                // Reached when the scan hit the array end without enough zeros. A separator 0 is
                // appended, IdxTgtAssoc points just past it, and the indices follow. A later
                // append starts with its own 0, which terminates this run.
                projTgtAssoc.Add(0);
                projectile.IdxTgtAssoc = projTgtAssoc.Count;

                for (int i = 0; i < numTgts; i++)
                {
                    projTgtAssoc.Add(tempArray[i]);
                }

                idxFirstEmptyProjTgtAssoc = projTgtAssoc.Count;
            }
        }

        // The round fills the lowest free slot, and the index then scans ahead to the next null.
        // Otherwise the round is appended and the index becomes Count.
        int fillCountProj = projectiles.Count;
        int index = idxFirstEmptyProjectile;

        if (idxFirstEmptyProjectile < fillCountProj)
        {
            projectiles[idxFirstEmptyProjectile] = projectile;
            idxFirstEmptyProjectile++;

            while (idxFirstEmptyProjectile < fillCountProj)
            {
                if (projectiles[idxFirstEmptyProjectile] == null)
                    break;

                idxFirstEmptyProjectile++;
            }
        }
        else
        {
            projectiles.Add(projectile);
            idxFirstEmptyProjectile = fillCountProj + 1;
        }

        dirtyMesh = true;

        // The slot index of the new round. It is -1 only when the ammo type is missing.
        return index;
    }

    public void RemProjectile(int idxProjectile)
    {
        // Zeroes the round's run up to its terminating 0, or up to the array end, so the cells can
        // be reused. If this run lies before the free-space start, that start is pulled back to
        // it.
        int i = projectiles[idxProjectile].IdxTgtAssoc;
        if (i >= 0)
        {
            if (idxFirstEmptyProjTgtAssoc > i)
                idxFirstEmptyProjTgtAssoc = i;

            for (; i < projTgtAssoc.Count; i++)
            {
                if (projTgtAssoc[i] != 0)
                {
                    projTgtAssoc[i] = 0;
                }
                else
                {
                    break;
                }
            }
        }

        // Every loop over projectiles skips null slots. If this slot is lower than the free-slot
        // index, the index moves back to it.
        projectiles[idxProjectile] = null;

        if (idxFirstEmptyProjectile > idxProjectile)
            idxFirstEmptyProjectile = idxProjectile;

        dirtyMesh = true;
    }

    #endregion // Fire, Remove

    #region Damageable checks

    /// <summary>
    /// Only the round's candidate targets are checked. When the hit has a rigidbody, the target
    /// owning that Rigidbody takes the direct hit; otherwise the target whose Colliders contain the
    /// hit collider does. Every candidate still goes through ApplyDamageOnTarget for blast damage.
    /// A faked end-of-range hit has neither rigidbody nor collider and damages nothing.
    /// </summary>
    private void FindAndApplyDamageOnTarget(Projectile projectile, RaycastHit hitInfo)
    {
        int tgtStart = projectile.IdxTgtAssoc;
        if (tgtStart < 0) return;

        var collider = hitInfo.collider;
        Rigidbody rigid2 = hitInfo.rigidbody;
        if (rigid2 != null)
        {
            for (int i = tgtStart; i < projTgtAssoc.Count; i++)
            {
                int tgtIdx = projTgtAssoc[i] - 1;
                // A 0 cell ends the run, which gives -1 here.
                if (tgtIdx < 0) break;

                var target = targets[tgtIdx];
                if (target != null)
                {
                    ApplyDamageOnTarget(projectile, target, hitInfo.point, (target.Rigid == rigid2) ? collider : null);
                }
            }
        }
        else if (collider != null)
        {
            for (int i = tgtStart; i < projTgtAssoc.Count; i++)
            {
                int tgtIdx = projTgtAssoc[i] - 1;
                if (tgtIdx < 0) break;

                var target = targets[tgtIdx];
                if (target != null)
                {
                    bool isTargetCollider = target.Colliders.FindIndex((coll) => { return coll == collider; }) >= 0;

                    ApplyDamageOnTarget(projectile, target, hitInfo.point, (isTargetCollider) ? collider : null);
                }
            }
        }
    }

    private void ApplyDamageOnTarget(Projectile projectile, Target target, Vector3 hitPoint, Collider directHitCollider)
    {
        // A target with neither a Damageable nor a non-kinematic Rigidbody cannot take damage or
        // impulses. Past this check, a null dmgable means rigid can be used.
        if (target.Dmgable == null && (target.Rigid == null || target.Rigid.isKinematic))
            return;

        Damageable dmgable = target.Dmgable;
        Rigidbody rigid = target.Rigid;
        AmmoData ammo = AmmoTypes[projectile.AmmoTypeIdx];
        float damage = ammo.Damage;

        if (directHitCollider != null)
        {
            // A direct hit deals the full ammo damage plus an impulse along the flight direction.
            // Both go to the Damageable if there is one; otherwise the impulse is pushed into the
            // Rigidbody.
            Vector3 impartedImpulse = projectile.Dir * ammo.ImpartedBlastImpulse;

            if (dmgable != null)
            {
                dmgable.EvaluateProjectileDamage(directHitCollider, damage, impartedImpulse);
            }
            else
            {
                rigid.AddForce(impartedImpulse, ForceMode.Impulse);
            }
        }

        float blastRadius = ammo.DamageRadius;
        if (blastRadius > 0f)
        {
            // A coarse sphere test comes first: the blast must reach within target.Radius of the
            // target's position. Comparing squares avoids square roots.
            float sqrDistMax = blastRadius + target.Radius;
            sqrDistMax *= sqrDistMax;

            float sqrDist = (target.Position - hitPoint).sqrMagnitude;
            if (sqrDist < sqrDistMax)
            {
                // sqrDistMax now holds blastRadius squared for the per-collider falloff.
                sqrDistMax = blastRadius * blastRadius;

                foreach (var radialCollider in target.Colliders)
                {
                    // The directly hit collider already took full damage, so the blast does not
                    // hit it again.
                    if (radialCollider == directHitCollider)
                        continue;

                    float blastFactor = 0f;
                    Vector3 dirApplyForce = radialCollider.ClosestPointOnBounds(hitPoint) - hitPoint;

                    // The falloff is linear in squared distance from the hit point to the
                    // collider's bounds, clamped to 0..1. With blastRadius 10, a collider 5 away
                    // gets 1 - 25/100 = 0.75, and one 10 or more away gets 0.
                    blastFactor = 1f - Mathf.InverseLerp(0f, sqrDistMax, dirApplyForce.sqrMagnitude);

                    if (blastFactor > 0f)
                    {
                        // A factor of 0.99 or more means the bounds are within a tenth of the
                        // radius. That offset is too short to give a reliable direction, and it is
                        // zero when the hit point lies inside the bounds, so the flight direction
                        // is used instead.
                        dirApplyForce = (blastFactor < 0.99f) ? dirApplyForce.normalized : projectile.Dir;
                        Vector3 impartedImpulse = dirApplyForce * ammo.ImpartedBlastImpulse * blastFactor;

                        if (dmgable != null)
                        {
                            dmgable.EvaluateProjectileDamage(radialCollider, damage * blastFactor, impartedImpulse);
                        }
                        else
                        {
                            rigid.AddForce(impartedImpulse, ForceMode.Impulse);
                        }
                    }
                }
            }
        }
    }

    #endregion // Damageable checks

    #region Add, Rem targets

    /// <summary>
    /// Returns the slot index of the new target, or -1 when the manager is inactive or
    /// Target.MarkTarget yields null. Candidate runs store this index + 1.
    /// </summary>
    public int AddTarget(GameObject objTarget, float maxSpeedKmh)
    {
        if (ActiveInGame == false) return -1;

        Target target = Target.MarkTarget(objTarget, maxSpeedKmh);

        if (target != null)
        {
            int fillCount = targets.Count;

            if (idxFirstEmptyTarget < fillCount)
            {
                int idx = idxFirstEmptyTarget;

                targets[idx] = target;
                idxFirstEmptyTarget++;

                while (idxFirstEmptyTarget < fillCount)
                {
                    if (targets[idxFirstEmptyTarget] == null)
                        break;

                    idxFirstEmptyTarget++;
                }

                return idx;
            }
            else
            {
                targets.Add(target);
                idxFirstEmptyTarget = fillCount + 1;

                return fillCount;
            }
        }

        return -1;
    }

    /// <summary>
    /// Finds the slot by transform and does nothing when the object is not registered. Runs that
    /// still hold this index drop it when their round next finds the slot null.
    /// </summary>
    public void RemTarget(GameObject objTarget)
    {
        if (ActiveInGame == false) return;

        var trTarget = objTarget.transform;

        int idx = targets.FindByPredicate((tgt) => { return tgt.Trans == trTarget; });

        if (idx >= 0)
        {
            targets[idx] = null;

            if (idxFirstEmptyTarget > idx)
                idxFirstEmptyTarget = idx;
        }
    }

    /// <summary>
    /// Out-of-range indices are ignored, including -1 from a failed AddTarget.
    /// </summary>
    public void RemTarget(int idxTarget)
    {
        if (ActiveInGame == false) 
            return;

        if (idxTarget >= 0 && idxTarget < targets.Count)
        {
            targets[idxTarget] = null;

            if (idxFirstEmptyTarget > idxTarget)
                idxFirstEmptyTarget = idxTarget;
        }
    }

    #endregion // Add, Rem targets

    #region Others

    /// <summary>
    /// Subtracts deltaVector from every round and blast position. The mesh is then rebuilt next
    /// frame from the shifted positions.
    /// </summary>
    private void OnWorldRepositioned(Vector3 deltaVector)
    {
        for (int i = 0, n = projectiles.Count; i < n; i++)
        {
            Projectile projectile = projectiles[i];
            if (projectile == null) continue;

            projectile.Pos -= deltaVector;
        }
        foreach (BlastEffect blast in blasts)
        {
            blast.Pos -= deltaVector;
        }

        dirtyMesh = true;
    }

    #endregion // Others

    #region Rounds mesh

    /// <summary>
    /// A fixed box 20000 units wide on each axis, centred on the origin. It is assigned after the
    /// vertices are shifted in place.
    /// </summary>
    static readonly Bounds StandardBounds = new Bounds(Vector3.zero, Vector3.one * 20000f);

    /// <summary>
    /// Each live round, in slot order, contributes NumVertices vertices, followed by each blast's
    /// NumBlastVertices. The translate-only branch relies on this order. The order holds because
    /// adding or removing rounds or blasts sets dirtyMesh.
    /// </summary>
    private void UpdateMesh(float dt)
    {
        if (dirtyMesh)
        {
            tempVerts.ClearCount();
            tempUVs.ClearCount();
            tempIndices.ClearCount();

            // update the vertices
            int idxStartIndice = 0;

            for (int i = 0, n = projectiles.Count; i < n; i++)
            {
                Projectile projectile = projectiles[i];
                if (projectile == null) continue;

                Vector3 pos = projectile.Pos;
                Vector3 fwd = projectile.Fwd;
                Vector3 up = projectile.Up;
                Vector3 right = projectile.Right;
                AmmoData ammoData = AmmoTypes[projectile.AmmoTypeIdx];
                int numVertices = ammoData.NumVertices;

                for (int j = 0; j < numVertices; j++)
                {
                    Vector3 mVertex = ammoData.Vertices[j];
                    // Model vertices are in the round's own frame: x along Right, y along Up, and
                    // z along Fwd, which is the muzzle direction rather than the dispersed Dir.
                    tempVerts.Add(pos + fwd * mVertex.z + up * mVertex.y + right * mVertex.x);
                    tempUVs.Add(ammoData.UVs[j]);
                }

                for (int j = 0, nj = ammoData.NumIndices; j < nj; j++)
                {
                    // Model indices are 0-based, so each one is offset by the vertices already
                    // emitted.
                    tempIndices.Add(idxStartIndice + ammoData.Indices[j]);
                }
                idxStartIndice += numVertices;
            }

            foreach (BlastEffect blast in blasts)
            {
                Vector3 blastPos = blast.Pos;
                AmmoData ammoData = blast.AmmoData;
                int numVertices = ammoData.NumBlastVertices;
                // Blast geometry is stored in AmmoData after the round geometry, starting at
                // NumVertices and NumIndices. It is only translated, never rotated.
                int beginIndexVertices = ammoData.NumVertices;

                for (int j = 0; j < numVertices; j++)
                {
                    tempVerts.Add(blastPos + ammoData.Vertices[j + beginIndexVertices]);
                    tempUVs.Add(ammoData.UVs[j + beginIndexVertices]);
                }

                int numIndices = ammoData.NumBlastIndices;
                int beginIndexIndices = ammoData.NumIndices;
                for (int j = 0; j < numIndices; j++)
                {
                    // Blast indices count from the start of the model's vertex list, so
                    // subtracting NumVertices makes them relative to the blast's first vertex. For
                    // example, NumVertices 8, blast index 9 and offset 40 give 40 + 9 - 8 = 41.
                    tempIndices.Add(idxStartIndice + ammoData.Indices[j + beginIndexIndices] - beginIndexVertices);
                }
                idxStartIndice += numVertices;
            }

            mesh.Clear();
            mesh.vertices = tempVerts.GetData(true);
            mesh.uv = tempUVs.GetData(true);
            mesh.triangles = tempIndices.GetData(true);
        }
        else
        {
            // Each round's vertices move by the distance the round covers this frame. The blast
            // vertices that follow are left as they are.
            Vector3[] meshVerts = mesh.vertices;

            int idxStartVertices = 0;

            for (int i = 0, n = projectiles.Count; i < n; i++)
            {
                Projectile projectile = projectiles[i];
                if (projectile == null) continue;

                var distM = projectile.Dir * projectile.Speed * dt;

                AmmoData ammoData = AmmoTypes[projectile.AmmoTypeIdx];
                int numVertices = ammoData.NumVertices;

                for (int j = numVertices - 1; j >= 0; j--)
                {
                    meshVerts[idxStartVertices + j] += distM;
                }
                idxStartVertices += numVertices;
            }

            mesh.vertices = meshVerts;
            mesh.bounds = StandardBounds;
        }

        dirtyMesh = false;
    }

    #endregion // Rounds mesh

    #region Inner Classes

    /// <summary>
    /// One simulated round. It moves in a straight line at constant Speed, tracks its remaining
    /// distance, and holds the start of its candidate run in projTgtAssoc, or -1 when it has none.
    /// </summary>
    public sealed class Projectile
    {
        /// <summary>
        /// How far ahead of the current position the final raycast reaches. It is also the cap on
        /// how far back the raycast starts.
        /// </summary>
        const float RangeIntersections = 40f;

        public int AmmoTypeIdx;

        public Vector3 Pos;
        public Vector3 Dir;
        public Vector3 Fwd;
        public Vector3 Up;
        public Vector3 Right;

        public float Speed;
        /// <summary>
        /// The round is finished once this drops to 0 or below.
        /// </summary>
        public float DistLeft;
        float DamageRadius;

        public int IdxTgtAssoc;

        /// <summary>
        /// Counts down to the next refinement of the candidate list. A value of 0 forces a
        /// refinement next frame.
        /// </summary>
        float checkTimer;
        float distTraveled;

        /// <summary>
        /// True when no stationary hit shortened the range at fire time. Such a round ends without
        /// a blast if its final raycast misses.
        /// </summary>
        bool atMaxRange;

        public Projectile(int ammoTypeIdx, Vector3 pos, Vector3 dir, Vector3 fwd, float speed, float range, float maxRange, float dispersion, float damageRadius)
        {
            this.AmmoTypeIdx = ammoTypeIdx;

            this.Pos = pos;
            this.Fwd = fwd;
            this.Speed = speed;
            this.DistLeft = range;

            this.DamageRadius = damageRadius;

            // Right and Up form a frame around fwd. When fwd is nearly vertical, the cross product
            // with world up degenerates, so world right is used instead.
            this.Right = Vector3.Cross(fwd, Vector3.up);
            if (Right.sqrMagnitude > 0.001f)
            {
                Right.Normalize();
            }
            else
            {
                Right = Vector3.right;
            }
            this.Up = Vector3.Cross(Right, fwd);

            if (range >= maxRange)
            {
                atMaxRange = true;
            }
            else
            {
                // A shortened range scales the spread in proportion, which keeps the angle the
                // same. For example, maxRange 6000, range 1500 and dispersion 10 give 2.5 over
                // 1500, the same ratio as 10 over 6000.
                dispersion *= Mathf.InverseLerp(0f, maxRange, range);
            }

            // The spread is an offset at the end of the range: the aim point dir * range moves up
            // to ±dispersion along Up and Right, and Dir is the direction toward that point.
            this.Dir = dir * range + Up * Random.Range(-dispersion, dispersion) + Right * Random.Range(-dispersion, dispersion);
            this.Dir.Normalize();

            this.IdxTgtAssoc = -1;
            this.distTraveled = 0f;
        }

        /// <summary>
        /// Runs once at fire time over the whole remaining flight. It drops targets with MaxSpeed
        /// of 0 or less, targets wholly behind the round, and targets farther than DistLeft plus
        /// their radius plus DamageRadius.
        /// </summary>
        public int FindPossibleTargets(ArrayR<Target> targets, ArrayR<int> results)
        {
            results.ClearCount();

            float maxTime = DistLeft / Speed;

            for (int i = targets.Count - 1; i >= 0; i--)
            {
                if (targets[i] == null) continue;

                Target target = targets[i];
                if (target.MaxSpeed <= 0f) continue;

                Vector3 tgtPos = target.Position;
                Vector3 deltaPos = tgtPos - Pos;
                float tgtRadius = target.Radius;

                float distOnDir = Vector3.Dot(this.Dir, deltaPos);
                if (distOnDir + tgtRadius < 0f) continue; // target is behind the projectile

                float sqrDistPrTgt = deltaPos.sqrMagnitude;
                float dist = DistLeft + tgtRadius + DamageRadius;

                if (dist > 0f && sqrDistPrTgt > dist * dist) continue;

                float sqrTgtRadius = tgtRadius * tgtRadius;
                // A target is kept outright if its sphere already contains the round, or if the
                // flight line passes through that sphere.
                if (sqrDistPrTgt > sqrTgtRadius)
                {
                    deltaPos = tgtPos - (Pos + this.Dir * distOnDir);
                    sqrDistPrTgt = deltaPos.sqrMagnitude;
                    if (sqrDistPrTgt > sqrTgtRadius)
                    {
                        // Otherwise a target is kept only if its distance from the line is within
                        // GetLocusRadius (for the flight time maxTime and its velocity component
                        // toward the line) plus DamageRadius.
                        deltaPos.Normalize();
                        float relOnNormalVelo = Vector3.Dot(-deltaPos, target.Velocity);

                        float tgtRadiusAtMaxTime = target.GetLocusRadius(maxTime, relOnNormalVelo) + DamageRadius;
                        if (sqrDistPrTgt > tgtRadiusAtMaxTime * tgtRadiusAtMaxTime) continue;
                    }
                }

                // Stores index + 1 so that 0 can mark an empty cell. Targets are visited from the
                // highest index down, so the results come in descending order.
                results.Add(i + 1);
            }

            return results.Count;
        }

        /// <summary>
        /// Moves the round, prunes its candidate list on a timer, and decides whether to raycast.
        /// It returns null while the round flies, a real hit, or, at the end of range, a hit whose
        /// distance tells LateUpdate whether to spawn a blast.
        /// </summary>
        public RaycastHit? Update(float dt, ArrayR<Target> targets, ArrayR<int> tgtAssoc, int layerMask)
        {
            bool checkRaycast = false;

            float dist = Speed * dt;
            distTraveled += dist;
            Pos += Dir * dist;
            DistLeft -= dist;

            if (DistLeft > 0f)
            {
                #region Refine the round-targets list (and find if round is in collision distance inside)

                // A round without candidates only raycasts once its range runs out.
                if (IdxTgtAssoc < 0) return null;

                checkTimer -= dt;
                if (checkTimer > 0f) return null;

                float maxTime = DistLeft / Speed;
                // Refinement runs at most every 0.5 s, or sooner near the end of flight. Targets
                // checked below may cut the timer further.
                checkTimer = Mathf.Min(0.5f, maxTime);

                // Pruned entries are zeroed, and live entries after them shift left by numEmpty.
                // This keeps the run contiguous from IdxTgtAssoc.
                for (int i = IdxTgtAssoc, ni = tgtAssoc.Count, numEmpty = 0; i < ni; i++)
                {
                    int tgtIdx = tgtAssoc[i] - 1;
                    if (tgtIdx < 0) break;

                    Target target = targets[tgtIdx];
                    if (target == null)
                    {
                        numEmpty++;

                        tgtAssoc[i] = 0;
                        continue;
                    }

                    Vector3 tgtPos = target.Position;
                    Vector3 deltaPos = tgtPos - Pos;
                    float tgtRadius = target.Radius;

                    float distOnDir = Vector3.Dot(this.Dir, deltaPos);
                    // Adding dist allows for the step the round has just taken.
                    if (distOnDir + tgtRadius + dist < 0f)
                    {
                        numEmpty++;

                        tgtAssoc[i] = 0;
                        continue; // target is behind the projectile
                    }

                    float sqrDist = deltaPos.sqrMagnitude;
                    float maxDist = DistLeft + tgtRadius + DamageRadius;

                    if (maxDist > 0f && sqrDist > maxDist * maxDist)
                    {
                        numEmpty++;

                        tgtAssoc[i] = 0;
                        continue;
                    }

                    if (numEmpty > 0)
                    {
                        tgtAssoc[i - numEmpty] = tgtAssoc[i];
                        tgtAssoc[i] = 0;
                    }

                    // The target's centre is less than its radius ahead of the round. Raycasting
                    // therefore starts this frame, and the next refinement happens next frame.
                    if (distOnDir < tgtRadius)
                    {
                        checkTimer = 0f;
                        checkRaycast = true;
                    }
                    else if (checkTimer > 0f)
                    {
                        // Only reached while checkTimer is still above 0.
                        deltaPos = tgtPos - (Pos + this.Dir * distOnDir);
                        float sqrDistPrTgt = deltaPos.sqrMagnitude;

                        // The flight line passes through the target's sphere, so the target is
                        // rechecked every frame.
                        if (sqrDistPrTgt <= tgtRadius * tgtRadius)
                        {
                            checkTimer = 0f;
                        }
                        else
                        {
                            deltaPos.Normalize();
                            float relOnNormalVelo = Vector3.Dot(-deltaPos, target.Velocity);

                            float tgtRadiusAtMaxTime = target.GetLocusRadius(maxTime, relOnNormalVelo) + DamageRadius;
                            if (sqrDistPrTgt > tgtRadiusAtMaxTime * tgtRadiusAtMaxTime)
                            {
                                numEmpty++;

                                tgtAssoc[i] = 0;
                            }
                            else
                            {
                                // If the target could reach the line before the next check, that
                                // wait is halved. If it could reach the line within half the time,
                                // the wait is zeroed.
                                tgtRadiusAtMaxTime = target.GetLocusRadius(checkTimer, relOnNormalVelo);
                                if (sqrDistPrTgt < tgtRadiusAtMaxTime * tgtRadiusAtMaxTime)
                                {
                                    checkTimer *= 0.5f;

                                    tgtRadiusAtMaxTime = target.GetLocusRadius(checkTimer, relOnNormalVelo);
                                    if (sqrDistPrTgt < tgtRadiusAtMaxTime * tgtRadiusAtMaxTime)
                                    {
                                        checkTimer = 0f;
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion // Refine the round-targets list
            }
            else
            {
                // The range is used up, so a final raycast decides how the round ends.
                checkRaycast = true;
            }


            if (checkRaycast)
            {
                // The ray starts behind the round: at most 40 units and 70% of the distance
                // travelled, but at least this frame's step, so it never starts behind the spawn
                // point. It reaches 40 units ahead. For example, after travelling 10 in a step of
                // 10, the ray starts at the spawn point and is 50 long.
                var distOldPos = Mathf.Max(Mathf.Min(distTraveled * 0.7f, RangeIntersections), dist);

                var oldPos = Pos - Dir * distOldPos;

                RaycastHit hitInfo;
                if (Physics.Raycast(oldPos, Dir, out hitInfo, distOldPos + RangeIntersections, layerMask))
                {
                    return hitInfo;
                }
                else if (DistLeft <= 0f)
                {
                    if (!atMaxRange)
                    {
                        // The range was shortened at fire time but the ray missed. A hit is faked
                        // at the round's position with a positive distance, so a blast still
                        // appears.
                        hitInfo.point = Pos;
                        hitInfo.distance = distOldPos;
                    }
                    else
                    {
                        // A distance of -1 tells LateUpdate to drop the round without a blast.
                        hitInfo.distance = -1f;
                    }

                    return hitInfo;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// A mesh-drawn blast that lives for AmmoData.BlastEffectTime seconds. Update returns false
    /// once the timer has run out.
    /// </summary>
    public sealed class BlastEffect
    {
        public AmmoData AmmoData;

        public Vector3 Pos;
        public float Timer;

        public BlastEffect(AmmoData ammoData, Vector3 pos)
        {
            this.AmmoData = ammoData;
            this.Pos = pos;
            this.Timer = ammoData.BlastEffectTime;
        }

        public bool Update(float dt)
        {
            Timer -= dt;

            return (Timer > 0f);
        }
    }

    #endregion // Inner Classes
}
