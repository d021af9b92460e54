/*
 * Stores one infraction as plain serializable data: the rule broken, its severity and an integer
 * status, with no behavior of its own.
 */
using UnityEngine;

/// <summary>
/// Lets Unity serialize the public fields of instances held by serialized objects.
/// </summary>
[System.Serializable]
public sealed class Infraction
{
    public enum Kind
    {
        /// <summary>
        /// Listed first, so a default Infraction, whose enum fields start at zero, reports no
        /// infraction.
        /// </summary>
        None,
        Overshoot_Runway,
        Scrape_Fuselage,
        Bump_Into_Object,
        Stall_Aircraft,
        Exceed_Taxiing_Speed,
        Exceed_Gear_Down_Speed,
        Exceed_Flaps_On_Speed,
        Exceed_Critical_Speed,
        Takeoff_Without_Flaps,
        Land_Without_Flaps,
        Takeoff_With_Ramp_Open,
        Run_Out_Of_Fuel,
        Endanger_Allied_Assets,
        Endanger_Civilian_Assets,
        Damage_Own_Aircraft,
        Damage_Own_Vehicle,
        Damage_Allied_Assets,
        Damage_Civilian_Assets,
        Damage_Cargo,
        Lose_Cargo,
        Land_Dangerously,
        Takeoff_Without_Permission,
        Land_Without_Permission,
        Fire_Without_Permission,
        Enter_Restricted_Area,
        Abandon_Aircraft_In_Flight,
        Disobey_Order,
        Destroy_Own_Aircraft,
        Destroy_Own_Vehicle,
        Destroy_Allied_Assets,
        Destroy_Civilian_Assets
    }

    public enum Severity
    {
        /// <summary>
        /// Underlying values rise from 0 to 2, so comparisons such as Severe &gt; Minor follow this
        /// order.
        /// </summary>
        Minor, Major, Severe
    }

    public Kind InfKind;
    public Severity InfSeverity;
    public int CrtStatus;
}
