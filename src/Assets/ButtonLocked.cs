/*
 * Holds an unlock identifier and the lock object shown for it.
 */
using UnityEngine;

public class ButtonLocked : MonoBehaviour
{
    public string UnlockId;
    public GameObject Lock;
}
