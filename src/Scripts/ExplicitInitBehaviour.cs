/*
 * Gives behaviours an explicit initialization entry point, plus a sort order for calling it in a
 * chosen sequence.
 */
using UnityEngine;

public abstract class ExplicitInitBehaviour : MonoBehaviour {
	public int InitializationOrder = 100;

	protected bool initialized;

	public abstract void ExplicitInit();

	/// <summary>
	/// Sorts by InitializationOrder in ascending order; equal values compare as 0.
	/// </summary>
	public static int ComparisonFunc(ExplicitInitBehaviour left, ExplicitInitBehaviour right) {
		return (left.InitializationOrder < right.InitializationOrder) ? -1 : ((left.InitializationOrder > right.InitializationOrder) ? 1 : 0);
	}
}
