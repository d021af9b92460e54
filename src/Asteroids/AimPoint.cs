/*
 * Identifies an aim transform's kind and holds at most one marker registration with a
 * MarkersDisplay, MarkerUniqueId -1 meaning none.
 */
using UnityEngine;

public class AimPoint : MonoBehaviour
{
	public enum TypeAim
	{
		View,
		Weapon01,
		Weapon02,
		Weapon03,
		Weapon04,
		Weapon05,
		Orbit
	}

	public TypeAim TypeAimPoint = TypeAim.View;
	[HideInInspector]
	public int MarkerUniqueId = -1;

	public void AddMarker(MarkersDisplay markersDisplay)
	{
		if (MarkerUniqueId < 0 && markersDisplay != null)
		{
			MarkerUniqueId = markersDisplay.AddMarker(this, 0);
		}
	}

	public void RemMarker(MarkersDisplay markersDisplay)
	{
		if (MarkerUniqueId >= 0 && markersDisplay != null)
		{
			markersDisplay.RemoveMarker(MarkerUniqueId);
			// Resetting lets AddMarker register again.
			MarkerUniqueId = -1;
		}
	}
}
