/*
 * A segment between two path points. It carries an id, its endpoints and a list of typed
 * parameters whose values are stored as strings and parsed on demand. The constants define the
 * curved and straight end-length flags, the default relative end lengths, large caps that stand
 * for no turn and no speed limit, and angle thresholds.
 */
using System;
using UnityEngine;

public sealed partial class PathSegment : PathItem
{
    /// <summary>
    /// Sentinel values passed as endsLength to Create; any other value is read as an absolute end
    /// length.
    /// </summary>
    public const float CurvedFlag = -1f;
    public const float StraightFlag = 0f;
    public const float DefaultCurveRelLengths = 0.25f;
    public const float DefaultStraightRelLengths = 0.05f;
    public const float ExtremitiesMinLen = 0.1f;
    public const float ExtremitiesMinLen2 = 0.2f;
    public const float TurnRadiusLarge = 1000000f;
    public const float SpeedLimitLarge = 100000f;
    /// <summary>
    /// Meters per second, consistent with the 0.2777778 km/h factor in PrmsSpeedLimitMS: 80 and 400
    /// km/h.
    /// </summary>
    public const float TaxiwaySpeedLimitMS = 22.222223f;
    public const float ApproachSpeedLimitMS = 111.111115f;
    /// <summary>
    /// 179 and 170 degrees in radians; Awake uses them to blend the turn radius.
    /// </summary>
    private const float AngleRad179Deg = 3.1241393f;
    private const float AngleRad170Deg = 2.9670596f;

    public int SegmentId;
    public PathPoint PointStart;
    public PathPoint PointEnd;

    [Space(6f)] public Param[] Params;

    /// <summary>
    /// Comes from the start point, so PointStart must be set before this is read.
    /// </summary>
    public override Path PathParent { get { return PointStart.Path; } }

    public enum ParamKind
    {
        Street = 0,
        Taxiway = 16,
        Runway = 20,
        StartTakeOff = 28,
        Flight = 30,
        FinalApproach = 36,
        EntryApproach = 40,
        SpeedLimit = 100,
        ForwardReverse = 110,
        CrossRoadFlavour = 120,
        NoCollisionCheck = 181,
        ReachedCheckpoint = 180,
        ChangePath = 200,
        ExtendPath = 201,
        ResumePath = 208,
        RemovePath = 209,
        RestrictToAgent = 210,
        DontChooseAtStart = 250,
    }

    [Serializable]
    public struct Param
    {
        public ParamKind Kind;
        public string Value;
        public Param(ParamKind kind, string val = "")
        {
            Kind = kind;
            Value = val;
        }
        public int ParseValueInt()
        {
            return Useful.TryParseInt(Value);
        }
        public float ParseValueFloat()
        {
            return Useful.TryParseFloat(Value);
        }
    }
}
