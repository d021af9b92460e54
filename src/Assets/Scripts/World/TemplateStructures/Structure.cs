/*
 * Adds a signal light for each configured bulb, and does so only when the time-weather manager
 * reports low lighting. Each bulb's local location is converted to world space and offset by the
 * world container's negated origin.
 */
using System;
using UnityEngine;


public class Structure : ExplicitInitBehaviour {

  // ***********************************   Nested Classes   ***********************************

  [Serializable]
  public sealed class BulbLight {
    public Vector3 Location;
    public Color Color = Color.red;
    public Color BackColor = Color.red;
    /// <summary>
    /// Any value of zero or less makes ExplicitInit use BulbsDefaultSize instead.
    /// </summary>
    public float Size = -1f;
  }



  // ********************************   Instance Fields   ********************************

  [Space(5)]
  public BulbLight[] Bulbs;

  public float BulbsDefaultSize = 4f;



  public override void ExplicitInit() {
    if (!Useful.UseTimeWeatherMng.LowLighting)
      return;

    WorldContainer world = Useful.UseWorldContainer;
    Vector3 invOrigin = -world.Origin;
    foreach (BulbLight bulb in Bulbs) {
      world.AddSignalLight(base.transform.TransformPoint(bulb.Location) + invOrigin,
		           bulb.Size > 0f ? bulb.Size : BulbsDefaultSize,
                           bulb.Color, bulb.BackColor);
    }
  }

}  // Structure
