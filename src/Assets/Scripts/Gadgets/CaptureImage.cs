using UnityEngine;
using System.IO;


//Capture the main camera's view into a square PNG image.

public class CaptureImage : MonoBehaviour
{
	public string FileName = "CapturedImage";
	public int Dim = 2048;		//image width and height
	public int Antialiasing = 4;	//0-1-2-4-8


	Camera renderCam;
	RenderTexture renderTex;
	Texture2D saveTex;


	void Start ()
	{
		var mainCam = Camera.main;

		//Create hidden temp camera with the settings of the ingame camera
		var go = new GameObject ("RenderCam", typeof(Camera));
		go.hideFlags = HideFlags.HideAndDontSave;
		go.transform.position = mainCam.transform.position;
		go.transform.rotation = mainCam.transform.rotation;
		var cam = go.GetComponent< Camera> ();
		cam.enabled = false;
		cam.orthographic = true;
		cam.orthographicSize = mainCam.orthographicSize;
		cam.clearFlags = mainCam.clearFlags;
		cam.cullingMask = mainCam.cullingMask;
		cam.nearClipPlane = mainCam.nearClipPlane;
		cam.farClipPlane = mainCam.farClipPlane;
		cam.aspect = 1;
		renderCam = cam;

		//Create new RenderTexture
		var tex = new RenderTexture (Dim, Dim, 24);
		tex.name = "RenderTex";
		tex.hideFlags = HideFlags.DontSave;
		tex.isPowerOfTwo = true;
		tex.antiAliasing = Antialiasing;
		tex.anisoLevel = 0;
		tex.generateMips = false;
		tex.filterMode = FilterMode.Point;
		tex.wrapMode = TextureWrapMode.Clamp;
		renderTex = tex;
		renderCam.targetTexture = tex;

		//Create saveTex
		saveTex = new Texture2D (Dim, Dim, TextureFormat.RGB24, false);
	}


	void Update ()
	{
		if (Input.GetButtonDown ("Utilitary")) {
			//Render the camera and generate a file
			renderCam.Render ();
			RenderTexture.active = renderTex;
			saveTex.ReadPixels (new Rect (0, 0, Dim, Dim), 0, 0, false);
			RenderTexture.active = null;
			var imgPNG = saveTex.EncodeToPNG ();
			File.WriteAllBytes (FileName + ".png", imgPNG);
			Debug.Log ("Image Captured");
		}
	}
}
