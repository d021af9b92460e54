using UnityEngine;
using System;

/// <summary>Parameter representing one result of a high-level semantic action </summary>
/// <description>This helps the Rule Based System when working with actions</description>
[Serializable] // must be Serializable since it survives scene switch and even game exit
public sealed class FFParam
{
	/// <summary>The type of this parameter</summary>
	public FFParamType PType;

	/// <summary>Either the value of this parameter, or its coded encoding</summary>
	/// <description>This contains the value or the encoded value. Use "raw" string so as to be able
	/// to store both simple values and complex ones (such as collections, vectors, and other structs)</description>
	public string PValue;

	/// <summary>True if this parameter has a value</summary>
	public bool HasValue { get { return (PValue.Length > 0); } }

	/// <summary>Stores the type and the value</summary>
	public void Store(FFParamType pType, string pValue)
	{
		PType = pType;
		PValue = pValue;
	}

	/// <summary>Encodes the location into PValue</summary>
	public void StoreLocation(Vector3 pos, Vector3 eulers)
	{
		Mission.MsObj.EncodeLocation(out PValue, pos, eulers);
	}

	/// <summary>Encodes the location into PValue and its type</summary>
	public void StoreLocation(FFParamType locType, Vector3 pos, Vector3 eulers)
	{
		PType = locType;
		StoreLocation(pos, eulers);
	}

	/// <summary>Encode a color HSBG into PValue</summary>
	public void StoreColor(Vector4 colorHSBG)
	{
		PValue = string.Format("{0:F2} {1:F2} {2:F2} {3:F2}", colorHSBG.x, colorHSBG.y, colorHSBG.z, colorHSBG.w);
	}

}
