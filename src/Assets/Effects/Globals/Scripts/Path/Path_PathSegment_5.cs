/*
 * Holds a segment's cached lengths and its parameter list, and answers queries about them. The
 * private lengths are serialized but written only by ComputeGeometry. Start and End relative
 * lengths are the shares given to the end legs. Parameter queries scan Params in order, mostly act
 * on the first entry of the requested kind, and parse its string value each time.
 */
using System;
using UnityEngine;

public sealed partial class PathSegment : PathItem
{
    /// <summary>
    /// World-unit lengths: total is the start leg plus the middle plus the end leg. The middle is
    /// kept as a half length because positions are measured from the center.
    /// </summary>
    [SerializeField] [HideInInspector] private float totalLength;
    [SerializeField] [HideInInspector] private float startLength;
    [SerializeField] [HideInInspector] private float endLength;
    [SerializeField] [HideInInspector] private float midLengthHalf;

    public float TotalLength { get { return totalLength; } }
    public float StartLength { get { return startLength; } }
    public float EndLength { get { return endLength; } }
    public float MidLength { get { return midLengthHalf + midLengthHalf; } }
    public float MidLengthHalf { get { return midLengthHalf; } }

    /// <summary>
    /// Share of the point-to-point distance used by each end leg; ComputeGeometry caps absolute
    /// legs at 45%, the top of this range.
    /// </summary>
    [Range(0.05f, 0.45f)]
    public float StartRelLength = DefaultCurveRelLengths;
    [Range(0.05f, 0.45f)]
    public float EndRelLength = DefaultCurveRelLengths;

    /// <summary>
    /// For example, shares of 0.25 and 0.25 leave 0.5 for the middle.
    /// </summary>
    public float MidRelLength { get { return 1f - StartRelLength - EndRelLength; } }

    /// <summary>
    /// Written by Awake and read by GetTurnRadius.
    /// </summary>
    public float TurnRadStart { get; private set; }
    public float TurnRadEnd { get; private set; }

    /// <summary>
    /// Replaces Params with a copy of the given entries; an empty call clears the list.
    /// </summary>
    public void SetParams(params Param[] prms)
    {
        int prmCount = prms.Length;
        Array.Resize(ref Params, prmCount);
        Array.Copy(prms, Params, prmCount);
    }
    public void AppendModifyParams(Param prm, bool allowAppend = true)
    {
        // Replaces the first entry of the same kind, or appends when none exists and appending is
        // allowed.
        int prmIndex = Array.FindIndex(Params, p => p.Kind == prm.Kind);
        if (prmIndex < 0)
        {
            if (allowAppend)
            {
                int prmCount = Params.Length;
                Array.Resize(ref Params, prmCount + 1);
                Params[prmCount] = prm;
            }
        }
        else
        {
            Params[prmIndex] = prm;
        }
    }
    /// <summary>
    /// Copies another segment's list; Param is a struct, so the entries are copied rather than
    /// shared.
    /// </summary>
    public void PrmsCopyFromOther(PathSegment srcSegment)
    {
        int prmCount = srcSegment.Params.Length;
        Array.Resize(ref Params, prmCount);
        Array.Copy(srcSegment.Params, Params, prmCount);
    }

    public bool PrmsIsOfKind(ParamKind paramKind)
    {
        foreach (Param p in Params)
            if (p.Kind == paramKind)
                return true;
        return false;
    }
    public int PrmsIntValue(ParamKind paramKind)
    {
        foreach (Param p in Params)
            if (p.Kind == paramKind)
                return p.ParseValueInt();
        // A missing kind gives int.MinValue, and float.MinValue below, so absence differs from a
        // parsed 0.
        return int.MinValue;
    }
    public float PrmsFloatValue(ParamKind paramKind)
    {
        foreach (Param p in Params)
            if (p.Kind == paramKind)
                return p.ParseValueFloat();
        return float.MinValue;
    }

    /// <summary>
    /// Later entries override earlier ones. Flight sets its km/h value if it is positive,
    /// FinalApproach sets the approach limit past its start location, Taxiway sets the taxi limit,
    /// and Street sets its km/h value. The first SpeedLimit entry returns at once. 0.2777778
    /// converts km/h to m/s, so Street 50 gives about 13.9. With none of these kinds, the large
    /// constant means no limit.
    /// </summary>
    public float PrmsSpeedLimitMS(float relLocation)
    {
        float speedLimit = SpeedLimitLarge;
        foreach (Param p in Params)
        {
            if (p.Kind == ParamKind.Flight)
            {
                float cruiseMaxSpeedKmH = p.ParseValueFloat();
                if (cruiseMaxSpeedKmH > 0f)
                    speedLimit = cruiseMaxSpeedKmH * 0.2777778f;
            }
            else if (p.Kind == ParamKind.FinalApproach)
            {
                float approachStartRelLoc = p.ParseValueFloat();
                if (relLocation > approachStartRelLoc)
                    speedLimit = ApproachSpeedLimitMS;
            }
            else if (p.Kind == ParamKind.Taxiway)
            {
                speedLimit = TaxiwaySpeedLimitMS;
            }
            else if (p.Kind == ParamKind.Street)
            {
                speedLimit = p.ParseValueFloat() * 0.2777778f;
            }
            else if (p.Kind == ParamKind.SpeedLimit)
            {
                return p.ParseValueFloat() * 0.2777778f;
            }
        }
        return speedLimit;
    }

    public int PrmsForwardReverse()
    {
        foreach (Param p in Params)
            if (p.Kind == ParamKind.ForwardReverse)
                return p.ParseValueInt();
        // 0 when the parameter is absent.
        return 0;
    }

    /// <summary>
    /// Uses the first matching entry: true once the location passes its stored threshold.
    /// </summary>
    public bool PrmsStartTakeOff(float relLocation)
    {
        foreach (Param p in Params)
            if (p.Kind == ParamKind.StartTakeOff)
                return relLocation > p.ParseValueFloat();
        return false;
    }
    public bool PrmsFinalApproachLanding(float relLocation)
    {
        foreach (Param p in Params)
            if (p.Kind == ParamKind.FinalApproach)
                return relLocation > p.ParseValueFloat();
        return false;
    }

    public int PrmsChangePathId()
    {
        foreach (Param p in Params)
            if (p.Kind == ParamKind.ChangePath)
                return p.ParseValueInt();
        // -1 means no path change; below, 0 means the path is not extendable.
        return -1;
    }
    public float PrmsExtendableDist()
    {
        foreach (Param p in Params)
            if (p.Kind == ParamKind.ExtendPath)
                return p.ParseValueFloat();
        return 0f;
    }

    public bool PrmsCanChooseAtStart(Path.AgentType agentType)
    {
        foreach (Param p in Params)
            if (p.Kind == ParamKind.DontChooseAtStart)
            {
                int restrictUint = p.ParseValueInt();
                // Value 0 blocks every agent type, and a value equal to the agent's type blocks
                // that type.
                if (restrictUint == 0 || restrictUint == (int)agentType) return false;
            }
        return true;
    }
    public bool PrmsCanChoose(Path.AgentType agentType)
    {
        int agentUint = (int)agentType;
        // With no RestrictToAgent entries every agent may choose; with any such entry, only a
        // listed type may.
        bool any = true;
        foreach (Param p in Params)
            if (p.Kind == ParamKind.RestrictToAgent)
            {
                if (p.ParseValueInt() == agentUint)
                    return true;
                any = false;
            }
        return any;
    }
    public bool PrmsHasCrossRoadFlavour(string flavour)
    {
        // A null flavour accepts any segment; otherwise an exact CrossRoadFlavour match is
        // required.
        if (flavour == null)
            return true;
        foreach (Param p in Params)
            if (p.Kind == ParamKind.CrossRoadFlavour && p.Value == flavour)
                return true;
        return false;
    }
}
