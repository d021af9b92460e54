/*
 * Runs a training mission where the player must stay near another aircraft while it flies a route.
 * Setup reads five integers: own aircraft, other aircraft, maximum distance, route and minimum
 * percentage. Setup also puts a marker on the other aircraft. Each frame the marker shows distance
 * and speed, and progress along the route is estimated from the other aircraft's forward speed.
 * Param02Mission grows only on frames spent within range. When the estimated distance reaches the
 * route length, the mission ends as a success if the close fraction meets the minimum, and as a
 * failure otherwise. Destruction of the other aircraft ends it at once as a failure.
 */
using UnityEngine;

public class ModFollowTraining : ModTraining
{
    // ===============================
    // Private
    // ===============================
    private AircraftPhysics ownAircraft; 
    private AircraftPhysics otherAircraft;
    private float maxDistance;
    private Path route;
    /// <summary>
    /// Zero means the route length has not been computed yet, and Update fills it on first use.
    /// </summary>
    private float routeLength = 0;
    /// <summary>
    /// Distance the other aircraft is assumed to have flown, built up from its speed rather than
    /// measured on the path.
    /// </summary>
    private float routeTraveled;
    private float minPercentageNormalized;
    private MarkersDisplay markersDisplay;
    private MarkersDisplay.Marker marker;

    // ===============================
    // MonoBehaviour Functions
    // ===============================
    public override void PrepareBeforeMission(Mission mission, Mission.MsObj mo)
    {
        // Base setup runs first because it assigns gamePanel, which is used below for the marker
        // display.
        base.PrepareBeforeMission(mission, mo);

        //Grab my mod prop
        int idxParam =
            mo.FindParam(Mission.MsTypeParam.ModMissionData);

        if (idxParam >= 0)
        {
            //Store reference of missions elements
            Mission.MsParam param = mo.Params[idxParam];
            int[] prms = param.ParseMultipleIntValues();
            ownAircraft = mission.GetComponentOfMissionObject<AircraftPhysics>(prms[0]);
            otherAircraft = mission.GetComponentOfMissionObject<AircraftPhysics>(prms[1]);
            maxDistance = prms[2];
            route = mission.GetComponentOfMissionObject<Path>(prms[3]);
            // A percent turned into a fraction, e.g. 75 becomes 0.75.
            minPercentageNormalized = (float)prms[4] * 0.01f;

            markersDisplay = gamePanel.MarkDisplay;
            // AddMarker returns an id that is used to fetch the marker object, which is kept so
            // its label can be restyled each frame and removed later.
            marker = markersDisplay.GetMarker(
                markersDisplay.AddMarker(
                    otherAircraft, 1));
        }
        else //if not in mission disable
        {
            enabled = false;
        }
    }
    
    protected override void OnDestroy()
    {
        base.OnDestroy();

        // The marker is null if setup found no parameters or if Update already removed it.
        if (marker != null)
        {
            markersDisplay.RemoveMarker(marker.UniqueId);
            marker = null;
        }
    }

    // ===============================
    // Methods
    // ===============================
    private void Update()
    {
        //Force it to crash if the other aircraft is destroyed
        if (otherAircraft.IsMostlyDestroyed) {
            // The marker is removed before the mission ends so it does not stay on a wrecked
            // aircraft.
            if (marker != null) {
                markersDisplay.RemoveMarker(marker.UniqueId);
                marker = null;
            }
            mission.MissionsMng.OnMissionOver(false, "CAUSE: Aircraft destroyed", false);
            enabled = false;
            return;
        }

        //Initialize lazily
        if (routeLength == 0) {
            routeLength = route.CalculateTotalLength();
        }

        //Calculate distance
        float dist = Vector3.Distance(ownAircraft.Position, otherAircraft.Position);
        bool isClose = dist <= maxDistance;

        //Prepare marker label
        UILabel labelMarker = marker.Label;
        UIManager uiManager = Useful.UseUIManager;
        labelMarker.color = isClose ? uiManager.ImportantColor : uiManager.WarningColor;
        string strDist = string.Format("{0:F0} {1}", dist * Useful.GetDistanceConversion(), Useful.GetDistanceUnitString());
        labelMarker.text = string.Format("{0}\n[00FF00]{1:F0} {2}", strDist,
            otherAircraft.ForwardSpeed * Useful.GetSpeedConversion(), Useful.GetSpeedUnitString());

        //Calculate route progression
        MissionsManager missionMng = mission.MissionsMng;
        // For example, 100 m/s over a 0.02 s frame gives 2 m, which adds to the estimated progress
        // whether or not the player is close.
        float distDelta = otherAircraft.ForwardSpeed * Time.deltaTime;
        routeTraveled += distDelta;

        //Proceed
        if (isClose) {
            // With a 10000 m route, that 2 m adds 0.0002 to the close fraction, capped at 1.
            missionMng.Param02Mission = Mathf.Min(1.0f, missionMng.Param02Mission + (distDelta / routeLength));
        }
        if (routeTraveled >= routeLength) {
            missionMng.Param01Mission = 1.0f;
            if (missionMng.Param02Mission >= minPercentageNormalized) {
                mission.MissionsMng.OnMissionOver(true, "You managed to follow the other aircraft", true);
            } else {
                mission.MissionsMng.OnMissionOver(false, "CAUSE: Not flown close to the other aircraft for the minimum required length of the route", false);
            }
            enabled = false;
        } else {
            // Overall route progress for the mission UI, e.g. 2500 / 10000 = 0.25.
            missionMng.Param01Mission = routeTraveled / routeLength;
        }
    }

}
