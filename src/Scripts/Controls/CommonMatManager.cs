using System.Collections.Generic;
using UnityEngine;

public class CommonMatManager : MonoBehaviour {
	#region nested types

	/// <summary>
	/// Contains a livery image for possibly multiple type theme-vehicles.
	/// Implemented as class because we cannot modify it when used as a struct list item.
	/// </summary>
	[System.Serializable]
	public sealed class Livery {
		public Material Mat;

		public Livery(Material mat) { Mat=mat; }
	}
	#endregion nested types


	/// <summary>
	/// Contains a list of liveries materials to assign to vehicles (jets, helicopters).
	/// </summary>
	public List<Livery> LiveriesMaterials;

	[Space(5)]
	/// <summary>
	/// Contains a list of colored materials generated for each vehicle.
	/// </summary>
	public List<Material> ColoredMaterials;

	[Space(5)]
	/// <summary>
	/// Contains a list of occlusion materials used for objects within missiles lockon.
	/// </summary>
	public List<Material> OccludedMaterials;

	public static int PropertyIdOccVector=int.MinValue;

	public static readonly string[] LiveriesFlavours = new string[] {
		"DEFAULT", "BASIC", "ELEGANT", "COLORFUL",
	};
	public static readonly string AlternativeLiveryFlavour = "ALTERNATE";

	private void Awake() {
		Useful.UseMatManager = this;
		PropertyIdOccVector = Shader.PropertyToID("_OccVector");
	}
	public void Clear() {
		LiveriesMaterials.Clear();

		// use a backwards for to easy remove items while we're iterating.
		for (var i = ColoredMaterials.Count-1; i>=0; --i) {
			Destroy(ColoredMaterials[i]);
		}
		ColoredMaterials.Clear();

		for (var i = OccludedMaterials.Count-1; i>=0; --i) {
			Destroy(OccludedMaterials[i]);
		}
		OccludedMaterials.Clear();
	}

	/// <summary>
	/// Gets the livery flavour name looking in the index.
	/// </summary>
	/// <returns>The livery name.</returns>
	public static string GetLiveryName(int idxLivery, int numLiveries) {
		if (idxLivery <= 0)
			return LiveriesFlavours[0];
		if (numLiveries > 2)
			// example: "BASIC",
			return LiveriesFlavours[idxLivery];
		return AlternativeLiveryFlavour;
	}

	/// <summary>
	/// Gets an existing or yet-to-create livery material.
	/// </summary>
	/// <returns>A material instance containing the desired effects for a participant plane.</returns>
	public Material GetLiveryMaterial(string nameLivery) {
		var livery = LiveriesMaterials.Find((l)=>l.Mat.name==nameLivery);
		if (livery == null) {
			var newMat = Resources.Load<Material>("Materials/"+nameLivery);
			if (newMat != null) {
				livery = new Livery(newMat);
				// add it for later bookkeeping
				LiveriesMaterials.Add(livery);
			}
		}
		return (livery!=null)? livery.Mat : null;
	}

	/// <summary>
	/// Gets a colored material based on a template by specifying the HSBG coefficients as retrieved
	/// from a vehicle prefab.
	/// </summary>
	public Material GetColoredMaterial(Material templateMat, float[] hsbg) {
		if (hsbg.Length < 4)
			return null;

		var newMat = new Material(templateMat);

		// calculate ALBEDO color
		Color rgbCol = Useful.HSLToRGB(hsbg[0], hsbg[1], hsbg[2]);
		newMat.SetColor("_MainColor", rgbCol);

		// tweak the shading amount of bands
		Vector4 occVec = templateMat.GetVector(PropertyIdOccVector);
		occVec.z = hsbg[3] * 0.5f;
		newMat.SetVector(PropertyIdOccVector, occVec);

		// add it for later bookkeeping
		ColoredMaterials.Add(newMat);

		return newMat;
	}

	/// <summary>
	/// Gets an occluded material that fades out the main light and ambient light, if found or if applicable created using optionally
	/// a template material with already-set lightOcc/ambientOcc variables.
	/// </summary>
	public Material GetOccludedMaterial(Material templateMat, float lightOcc, float ambientOcc, bool create) {
		var occMat = OccludedMaterials.Find((m)=>m.name==templateMat.name);
		if (occMat != null) {
			var occVec = occMat.GetVector(PropertyIdOccVector);
			if (occVec.x == lightOcc && occVec.y == ambientOcc)
				return occMat;
		}
		if (create) {
			occMat = new Material(templateMat);
			SetMaterialOcclusion(occMat, templateMat, lightOcc, ambientOcc);
			// add it for later bookkeeping
			OccludedMaterials.Add(occMat);
			return occMat;
		}
		return null;
	}

	public static void SetMaterialOcclusion(Material occMat, Material templateMat, float lightOcc, float ambientOcc) {
		var occVec = templateMat.GetVector(PropertyIdOccVector);
		occVec.x = lightOcc;
		occVec.y = ambientOcc;
		var fade = (lightOcc + Mathf.Clamp01(ambientOcc)) * 0.5f;
		occVec.z *= fade;
		occVec.w *= fade;
		occMat.SetVector(PropertyIdOccVector, occVec);
	}
} // CommonMatManager
