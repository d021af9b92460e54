/*
 * Holds a vehicle's camera pivots and switches the objects, cockpit and interior that depend on
 * whether the view is near, interior or outside. PrepareSwitchToNewCamPivot updates the HUDs on
 * every switch, then flips layers and interior visibility only when category or nearness changes.
 * isUnloaded makes the first switch after Awake or UnloadCamViews treat the previous pivot as an
 * outside, Undefined one, matching the state UnloadCamViews restores. ChangeHUDs reports whether
 * the near camera is needed.
 */
using System;
using UnityEngine;

public class CamViews : MonoBehaviour
{
	[Space(4.0f)]
	public CamPivot[] Pivots;
	[Space(4.0f)]
	public Cockpit Cockpit;
	public Interior Interior;
	public PhysSystem PhysSystem;
	[Space(4.0f)]
	public GameObject[] NearSetObjects;
	[Space(4.0f)]
	public bool IsSeatingCloseToEnv;

	private bool isUnloaded;

	/// <summary>
	/// NearSetObjects at or below this index also move their child renderers; -1 means none.
	/// </summary>
	public int IdxLastNearUseChildren = -1;


	private void Awake()
	{
		isUnloaded = true;
	}
	
	public CamPivot FindCamPivotByFlavour(CamPivot.Flavour flavour)
	{
		// First pivot with that flavour, or null.
		return Array.Find(Pivots, pivot => pivot.Flavo == flavour);
	}

	public int FindCamPivotIdxInGroup(CamPivot.Flavour flavour, CamPivot.Grouping group)
	{
		// Counts group members passed up to and including the match: groups [A, B, A] looking up
		// the third in A gives 1. Absent flavour gives -1.
		int idxInGroup = -1;
		foreach (CamPivot pivot in Pivots)
        {
			if (pivot.Group == group)
            {
				idxInGroup++;
            }
			if (pivot.Flavo == flavour)
            {
				return idxInGroup;
            }
        }
		return -1;
	}

	public int GetNumPivotsFromGroup(CamPivot.Grouping group)
	{
		int pivotCount = 0;
		for (int idxPivot = Pivots.Length - 1; idxPivot >= 0; idxPivot--)
        {
			if (Pivots[idxPivot].Group == group)
            {
				pivotCount++;
            }
        }
		return pivotCount;
	}

	public void UnloadCamViews(FollowCams cams)
	{
		cams.EnableDisableNearCamera(ChangeHUDs(null, cams.HUDItemsUI));
		ChangeNearObjects(setToNear: false);
		if (Cockpit)
		{
			Cockpit.PrepareForInsideView(false);
		}
		if (Interior)
		{
			Interior.ChangeInnerObjectsVisibility(false, 1);
		}
		isUnloaded = true;
	}

	public void PrepareSwitchToNewCamPivot(CamPivot nextPivot, CamPivot prevPivot, FollowCams cams)
	{
		bool wasNear = false;
		bool isNear = nextPivot.IsNear;
		CamPivot.Category prevCateg = CamPivot.Category.Undefined;
		CamPivot.Category nextCateg = nextPivot.Categ;
		// After an unload the previous pivot is ignored, so the full near and interior setup is
		// applied.
		if (isUnloaded)
		{
			isUnloaded = false;
		}
		else if (prevPivot != null)
		{
			prevCateg = prevPivot.Categ;
			wasNear = prevPivot.IsNear;
		}
		cams.EnableDisableNearCamera(ChangeHUDs(nextPivot, cams.HUDItemsUI));
		// HUDs were already set above, so this early return still updates them.
		if (nextCateg == prevCateg && isNear == wasNear)
		{
			return;
		}
		if (isNear)
		{
			if (!wasNear)
			{
				ChangeNearObjects(setToNear: true);
			}
		}
		else if (wasNear)
		{
			ChangeNearObjects(setToNear: false);
		}
		if (nextCateg == CamPivot.Category.Interior)
		{
			if (Cockpit)
			{
				Cockpit.PrepareForInsideView(true);
			}
			if (Interior)
			{
				Interior.ChangeInnerObjectsVisibility(true, 1);
			}
		}
		else if (prevCateg == CamPivot.Category.Interior)
		{
			if (Cockpit)
			{
				Cockpit.PrepareForInsideView(false);
			}
			if (Interior)
			{
				Interior.ChangeInnerObjectsVisibility(false, 1);
			}
		}
	}

	public void ChangeNearObjects(bool setToNear, bool onlyInterior = false)
	{
		int fromLayer, toLayer;
		if (setToNear)
		{
			fromLayer = 0;
			toLayer = Useful.NearRenderLayer;
		}
		else
		{
			fromLayer = Useful.NearRenderLayer;
			toLayer = 0;
		}
		// onlyInterior reads Interior's lists, so it needs an Interior.
		GameObject[] objectsTochange = onlyInterior ? Interior.InnerObjects : NearSetObjects;
		int idxLastUseChildren = onlyInterior ? Interior.IdxLastInnerUseChildren : IdxLastNearUseChildren;
		for (int idxChange = objectsTochange.Length - 1; idxChange >= 0; idxChange--)
        {
			GameObject obj = objectsTochange[idxChange];
			// Only objects on the source layer move, so repeated calls change nothing twice and
			// objects on other layers stay put; layer 0 is the default layer.
			if (obj.layer == fromLayer)
			{
				obj.layer = toLayer;
				// Children move only for entries at or below the index, and only those still on
				// the source layer.
				if (idxChange <= idxLastUseChildren)
                {
					Renderer[] attachedRends = obj.GetComponentsInChildren<Renderer>(includeInactive: true);
					foreach (Renderer rend in attachedRends)
                    {
						if (rend.gameObject.layer == fromLayer)
						{
							rend.gameObject.layer = toLayer;
						}
                    }
                }
            }
        }
	}

	private bool ChangeHUDs(CamPivot nextPivot, GameObject[] uiHUDs)
	{
		bool cockpitUseNearCam = false;
		if (Cockpit != null)
		{
			if (nextPivot != null)
			{
				if (nextPivot.Categ == CamPivot.Category.Interior)
				{
					if (nextPivot.Flavo == CamPivot.Flavour.Cockpit_Captain ||
					    nextPivot.Flavo == CamPivot.Flavour.Cockpit_Close_Captain)
					{
						Cockpit.SwitchHUDAndScreens(global::Cockpit.HUDPivot.Captain);
					}
					else if (nextPivot.Flavo == CamPivot.Flavour.Cockpit_Copilot ||
					         nextPivot.Flavo == CamPivot.Flavour.Cockpit_Close_Copilot)
					{
						Cockpit.SwitchHUDAndScreens(global::Cockpit.HUDPivot.Copilot);
					}
					else
					{
						Cockpit.SwitchHUDAndScreens(global::Cockpit.HUDPivot.OtherInterior);
					}
					cockpitUseNearCam = true;
				}
				else if (nextPivot.Flavo == CamPivot.Flavour.Front_HUD)
				{
					Cockpit.SwitchHUDAndScreens(global::Cockpit.HUDPivot.Outside);
					cockpitUseNearCam = true;
				}
				else
				{
					Cockpit.SwitchHUDAndScreens(global::Cockpit.HUDPivot.None);
				}
			}
			else
			{
				Cockpit.SwitchHUDAndScreens(global::Cockpit.HUDPivot.None);
			}
		}
		for (int idxHud = uiHUDs.Length - 1; idxHud >= 0; idxHud--)
        {
			// With no next pivot, as on unload, every UI HUD item is shown.
			uiHUDs[idxHud].SetActive(nextPivot == null || nextPivot.CanShowHUD(idxHud));
        }
		// Near camera needed for cockpit interior or front-HUD views, or any near pivot.
		return cockpitUseNearCam || (nextPivot != null && nextPivot.IsNear);
	}
}
