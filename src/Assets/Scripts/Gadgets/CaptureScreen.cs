using UnityEngine;
using System;


//Screenshot of the game scene.

//Limits
//- size is just magnification of the active camera's view rect
//- no anti-aliasing

public class CaptureScreen : MonoBehaviour
{
	public string FileName = "CapturedImage";
	public int SizeMagnifier = 1; //dimension times 1/2/3/4/.../10
	[Space (5)]
	public bool SuppressLights; //manually set from the start
	public Light MainLight, AuxLight;
	[Range(0, 1)] public float AmbientVal;


	int idx;


	void Start ()
	{
		if (SuppressLights == true) {
			if (MainLight != null) {
				MainLight.enabled = false; }
			if (AuxLight != null) {
				AuxLight.enabled = false; }
			if (AmbientVal == 0) {
				AmbientVal = RenderSettings.ambientLight.g; }
		}

	}


	float timer;

	void Update ()
	{
		if (SuppressLights == true) {
			if (AmbientVal != RenderSettings.ambientLight.g) {
				RenderSettings.ambientLight = new Color (AmbientVal, AmbientVal, AmbientVal); } }

		//On-Demand capture
		if (timer <= 0) {
			if (Input.GetButtonDown ("Utilitary") == true) {
				Time.timeScale = 0;
				timer = 1; }
		} else {
			if (timer == 1) {
				Application.CaptureScreenshot (String.Format ("{0}{1:00}.png", FileName, idx), SizeMagnifier);
				idx++;
			}
			timer -= Useful.RealDT;
			if (timer <= 0) {
				Time.timeScale = 1; }
		}

	}
}
