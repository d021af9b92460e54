/*
 * Spins ObjTrans around its local Y axis at AngularSpeed degrees per second; the default of 36
 * makes a full turn every 10 seconds.
 */
using UnityEngine;

public class Radar : MonoBehaviour
{
    public Transform ObjTrans;
    public float AngularSpeed = 36f;

    protected virtual void Start()
    {
        
    }
    protected virtual void Update()
    {
        ObjTrans.Rotate(new Vector3(0, AngularSpeed * Time.deltaTime, 0), Space.Self);
    }
}
