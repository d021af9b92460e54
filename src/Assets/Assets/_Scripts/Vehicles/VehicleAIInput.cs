using UnityEngine;
using System.Collections.Generic;

//For vehicle inputs that were processed by the AI system.
//!! The transforms for the chase-point calculation and AI pivot must be adjusted so that the pivot point is at the middle of the front axis.
[RequireComponent(typeof(VehiclePhysics))]
public class VehicleAIInput : MonoBehaviour
{
    public Transform PathPivotForward;
    public Transform PathPivotReverse;

    [Space(5)]
    [Range(1, 3)]
    public float MinDistThreshold = 1.2f;
    //[ (UI speed (km/h) , Deceleration (m/s2)) ]
    //!! IMPORTANT: the first element must be the minimum speed possible.
    //!! IMPORTANT: the speeds are entered in Km/h and converted to m/s (Km/h / 3.6) in Awake.
    //!!                  Look at #00 remark at the end of this file.
    //!! IMPORTANT 2: The last element MUST have speed = 0, because when dealing with the forecasted distance to reach a bend, if more distance is needed
    //!!                     to stop the vehicle, the algorithm searches backwards in this array, and it will never find the speed (0 m/s) in the Y coord if you
    //!!                     don't  add the missing element.
    [Space(5)]
    public Vector2[] SpeedDecel;
    //[ (radius of turn circle (m),
    //   vehicle speed (Km/h, converted to m/s in Awake),
    //   distance (from the center of the vehicle to the chase point) (m)) ]
    //!! IMPORTANT: First element must be {0.0f, Min UI speed in Km/h, MinDistThreshold }
    //!! IMPORTANT 2: #00 remark at the end of this file.
    [Space(5)]
    public Vector3[] TurnRadSpeedDist;
    [Space(5)]
    [Range(0.4f, 1.0f)]
    public float InReverseCentrifugalReduction = 0.65f;

    [Space(5)]
    public List<ChasePoint.RoutePoint> Route;

    [Space(5)]
    public bool DebugShowChasePoint;

    //***********

    private VehiclePhysics vehiclePhys;
    private ChasePoint chasePoint;
    private float minDistAhead;
    private int forwardReverse;
    private Transform debugChasePoint;

    void Awake ()
    {
        vehiclePhys = GetComponent<VehiclePhysics>();

        //Change Km/h of SpeedDecel to m/s
        for (int i = SpeedDecel.Length - 1; i >= 0; --i) { Vector2 vel = SpeedDecel[i];  vel.x *= (1.0f / 3.6f);  SpeedDecel[i] = vel; }

        //Change Km/h of the first element of TurnRadSpeedDist to m/s and take its forecast distance
        Vector3 crtVec = TurnRadSpeedDist[0];
        crtVec.y *= 1.0f / 3.6f;
        float minSpeed = crtVec.y;
        minDistAhead = crtVec.z;
        TurnRadSpeedDist[0] = crtVec;
        //Now all the rest forecast distances (from end til beginning)
        for (int i = TurnRadSpeedDist.Length - 1; i > 0; --i) {
            float radi = TurnRadSpeedDist[i].x;
            float speedMS = TurnRadSpeedDist[i].y * (1.0f / 3.6f); //Change from Km/h to m/s
            if (speedMS < minSpeed) {
                speedMS = Mathf.Max(minSpeed, Mathf.Sqrt(radi * vehiclePhys.LimitCentrifugalAcceleration));
            }
            float requiredDistance = TurnRadSpeedDist[i].z;
            if (requiredDistance < minDistAhead) {  //The user didn't put a value
                requiredDistance = Mathf.Max(minDistAhead, (speedMS * speedMS) / (-2.0f * Useful.GetOutputFromGraph(speedMS, SpeedDecel)));
            }
            TurnRadSpeedDist[i] = new Vector3(radi, speedMS, requiredDistance);
        }

        forwardReverse = +1; //true for forward
        chasePoint = new ChasePoint(Path.AgentType.Vehicle, gameObject, PathPivotForward, TurnRadSpeedDist, MinDistThreshold, Route);
    }

    void Start ()
    {
        //Create a debug point
        if (DebugShowChasePoint) {
            GameObject tempObj = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            Collider originalCollider = tempObj.GetComponent<Collider>();
            DestroyImmediate(originalCollider);
            debugChasePoint = tempObj.transform;
            debugChasePoint.localScale = Vector3.one * 2.0f;
        }
    }

    void OnDestroy ()
    {
        if (debugChasePoint != null) Destroy(debugChasePoint.gameObject);
    }

    //Higher level than path, can help create quests easier
    public void SetNewPath (int newPathId)
    {
        chasePoint.PathById = newPathId;
    }

    public void SetNewPath (Path path)
    {
        chasePoint.Path = path;
    }

    public void ResetRouteAndPath ()
    {
        chasePoint.ResetRouteAndPath(Route);
    }

    //Used for triggering events when passing waiting points
    public void SetRouteEventsReceiver (GameObject receiver)
    {
        chasePoint.Receiver = receiver;
    }

    //Used by the vehicles when they are waiting in some point (for example a traffic light) and then they must continue
    public void ResumeAfterWait ()
    {
        chasePoint.WaitingTime = 0.00001f;
    }

    void FixedUpdate ()
    {
        float dt = Time.fixedDeltaTime;
        if (dt <= 0.0f) return;

        //Update the chase point and drive the vehicle physics controller towards it.
        
        if (chasePoint.Path != null) {
            //Just in case the engine was off:
            if (vehiclePhys.CrtEngineState == VehiclePhysics.EngineState.OFF) {
                vehiclePhys.CrtEngineState = VehiclePhysics.EngineState.ON;
            }

            float speedAbs = Mathf.Abs(vehiclePhys.FwdAndBackSpeed);
            float deceleration = Useful.GetOutputFromGraph(speedAbs, SpeedDecel);
            float velAlignment = (forwardReverse > 0 ? 1.0f : InReverseCentrifugalReduction);
            Vector3 posTarget = chasePoint.Update(dt, speedAbs, deceleration, velAlignment);

            Vector3 planarFwd =  Useful.GetPlanarVector(transform.forward * forwardReverse, true);
            float directionSteer, magnitudeSteer, directionAngle;
            ComputeSteerParams(posTarget, planarFwd, out directionSteer, out magnitudeSteer, out directionAngle);

            float throttle, brakes;
            ComputeThrottleBrakes(speedAbs, deceleration, 1.0f - 0.5f * magnitudeSteer, directionAngle, out throttle, out brakes);
            vehiclePhys.Move(dt, directionSteer, throttle, brakes);

            chasePoint.VelAlignmentFactor = 1.0f - 0.8f * magnitudeSteer;

            DebugUpdate(posTarget);
        } else {
            vehiclePhys.Move(dt, 0.0f, 0.0f, 1.0f);
        }
    }

    private void ComputeSteerParams (Vector3 posTarget, Vector3 planarFwd, out float directionSteer, out float magnitudeSteer, out float directionAngle)
    {
        Vector3 dirToTarget = posTarget - (forwardReverse > 0 ? PathPivotForward.position : PathPivotReverse.position);

        if (dirToTarget.sqrMagnitude > MinDistThreshold) {
            Vector3 dirPlanareToTarget = Useful.GetPlanarVector(dirToTarget, true);

            //Find how much to steer
            Vector3 cross = Vector3.Cross(planarFwd, dirPlanareToTarget);
            directionSteer = (cross.y < 0.0f ? -1 : 1);

            //This angle will be usually between 0 and 180 degrees = 0 and PI rad
            directionAngle = Mathf.Acos(Mathf.Clamp(Vector3.Dot(planarFwd, dirPlanareToTarget), -1.0f, 1.0f));
            //Full steering is reached when the chase point is 90 degrees or more to the side of the vehicle
            magnitudeSteer = Mathf.Min((2.0f * directionAngle) / Mathf.PI, 1.0f);
            directionSteer *= (magnitudeSteer * forwardReverse);
        } else {
            directionSteer = magnitudeSteer = directionAngle = 0.0f;
        }
    }

    private void ComputeThrottleBrakes (float speedAbs, float deceleration, float velAlignmentFactor, float directionAngle,
                                        out float throttle, out float brakes)
    {
        float distToCrossToTarget = chasePoint.CurrentDistance;
        float wantedSpeed = chasePoint.FutureWantedSpeed * velAlignmentFactor;
        if (wantedSpeed <= 0.01f) {
            if (distToCrossToTarget < MinDistThreshold || 
                (distToCrossToTarget < (MinDistThreshold * 2.0f) && directionAngle >= (Mathf.PI * 0.5f))) {
                throttle = 0.0f;
                brakes = 1.0f;
                return;
            }
        }

        //The reduction for the brakes is very conservative, so the vehicle won't need to brake again once the chase
        //point is starting to drive faster over again.
        float absoluteDecel = deceleration * 0.8f;
        float maxEntryspeed = Mathf.Sqrt((wantedSpeed * wantedSpeed) - 2.0f * distToCrossToTarget * absoluteDecel);
        float speedLimitToSteer = vehiclePhys.GetSpeedLimitForSteer(directionAngle);
        float speedLimitSteerCrv = Mathf.Min(speedLimitToSteer, chasePoint.CurrentWantedSpeed * velAlignmentFactor);
        if (speedLimitSteerCrv < maxEntryspeed) {
            maxEntryspeed = speedLimitSteerCrv;
        }

        if (speedAbs >= maxEntryspeed) {
            throttle = 0.0f;
            brakes = Mathf.Min(1.0f, 0.8f * (speedAbs - maxEntryspeed));
        } else {
            throttle = Mathf.Min(1.0f, 1.5f * (maxEntryspeed - speedAbs)) * forwardReverse;
            brakes = 0.0f;
        }
    }

    public void OnForwardReverse (int val)
    {
        forwardReverse = val;
        chasePoint.ResetPathPivot(val > 0 ? PathPivotForward : PathPivotReverse);
    }

    private void DebugUpdate (Vector3 posTarget)
    {
        if (DebugShowChasePoint) {
            debugChasePoint.position = posTarget;
        }
    }
}
//00
/* **********************************IMPORTANT***************************************
 * This is the graph to convert from speed (in Km/h) to deceleration (in m/s2)        
 * Acceleration = -10 * SQRT( Max(0, (Speed[Km/h] - 10) * 79 ^ -1 ))                  
 * [ 0*, -0.0f ], [ 10, -0.0f ], [ 15, -0.9f ], [ 20, -1.3f ], [ 25, -1.6f ],          
 * [ 30, -1.9f ], [ 34,  -2.0f ], [ 45, -2.4f ], [ 55, -2.7f ], [ 64, -2.9f ],         
 * [ 73, -3.1f ],[ 81, -3.3f ], [ 89, -3.5f ], [ 100, -3.7f ], [ 110, -3.9f ],         
 * [ 125, -4.1f ], [ 149, -4.4f ], [ 150, -4.5f ], [ 260, -5.8f ]                      
 * * The 0 is the minimum speed                                                        
 * ************************************************************************************         
 */
