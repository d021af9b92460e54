/*
 * Keeps the list of active wreck parts under one temporary root object. New parts are added
 * through AddDamagedPart. Every UpdateInterval seconds, Update refreshes each part's status,
 * removes parts that are expired or have fallen below the map, and registers new parts as ammo
 * targets. FixedUpdateCallback, driven by the follow cameras, lets parts detach during physics
 * steps. Clear destroys the root along with every part and hit collider under it.
 */
using UnityEngine;

public class DamagedPartsManager : MonoBehaviour {
	public float PartsDefaultTimeAlive = 120f;
	public float PartsRandomAddedTimeAlive = 20f;
	public float UpdateInterval = 0.5f;
	public Transform WrecksParent;
	[Space(5)]
	public GameObject PrefabWreckHitCollider;

	private float dtPile;
	private ArrayR<DamagedPart> parts;

	/// <summary>
	/// Parts that fall 100 units below the world origin height count as lost.
	/// </summary>
	public float YBelowTheMap { get { return Useful.UseOriginY - 100f; } }



	// ----------------------------- UNITY MESSAGES -----------------------------

	private void Awake() {
		Useful.UseDamagedPartsMng = this;
		parts = new ArrayR<DamagedPart>(0);
	}

	private void Start() {
		Useful.UseFollowCams.AddFixedUpdateCallback(FixedUpdateCallback);
	}

	private void Update() {
		float dt = Time.deltaTime;
		// dtPile counts down to the next batch refresh and is reset to UpdateInterval after each
		// batch.
		dtPile -= dt;
		if (dtPile > 0f) {
			return;
		}
		float minY = YBelowTheMap;
		// Iterates backwards so that RemAt does not skip the following element.
		for (int i = parts.Count - 1; i >= 0; --i) {
			DamagedPart part = parts[i];
			// Every batch charges each part a full UpdateInterval, whatever time actually passed.
			int status = part.RefreshStatus(UpdateInterval, minY);
			if (status < 0) {
				Useful.UseAmmoTargetsMng.RemTarget(part.IdxTarget);
				part.IdxTarget = -1;
				part.gameObject.SetActive(false);
				parts.RemAt(i);
			} else if (status == 1) {
				// The returned index replaces -10, so a part is registered only once.
				part.IdxTarget = Useful.UseAmmoTargetsMng.AddTarget(part.gameObject, 0.1f);
			}
		}
		dtPile = UpdateInterval;
	}

	// called by the FollowCams
	public void FixedUpdateCallback() {
		for (int i = parts.Count - 1; i >= 0; --i) {
			parts[i].RefreshOnFixedUpdate();
		}
	}

	public void Clear() {
		if (WrecksParent != null) {
			// Parts and hit colliders all live under WrecksParent. Destroying it removes them, and
			// nulling it lets CreateWrecksParent build a fresh root later.
			parts.Clear(true);
			Destroy(WrecksParent.gameObject);
			WrecksParent = null;
		}
	}

	public DamagedPart AddDamagedPart(GameObject objPart) {
		DamagedPart part = objPart.AddComponent<DamagedPart>();
		part.TimeAlive = PartsDefaultTimeAlive;
		AddDamagedPart(part);
		return part;
	}

	public void AddDamagedPart(DamagedPart part) {
		CreateWrecksParent();
		parts.Add(part);
		// Offsets the timers by the time already elapsed in the current batch. With an interval of
		// 0.5 and dtPile at 0.2, the offset is 0.3; the next batch 0.2 seconds later subtracts
		// 0.5, a net 0.2 that matches real time.
		part.Register(WrecksParent, UpdateInterval - dtPile, Random.Range(0f, PartsRandomAddedTimeAlive));
	}

	public void CreateWreckHitCollider(Vector3 position, Vector3 forward) {
		CreateWrecksParent();
		GameObject goCollider = Instantiate(PrefabWreckHitCollider) as GameObject;
		Transform t = goCollider.transform;
		t.position = position;
		// The collider is placed at the given point and rotated toward the vector from
		// Useful.GetPlanarVector(forward), then parented under the wreck root so Clear removes it.
		t.rotation = Quaternion.LookRotation(Useful.GetPlanarVector(forward));
		t.parent = WrecksParent;
	}

	private void CreateWrecksParent() {
		if (WrecksParent == null) {
			GameObject go = new GameObject("WRECKS_TEMP_OBJECT");
			WrecksParent = go.transform;
			WrecksParent.transform.parent = this.transform;
			WrecksParent.transform.localPosition = Vector3.zero;
		}
	}
}
