/*
 * When CaptureNow is set, renders six axis-aligned views from the main camera's position, one per
 * frame, through a hidden 90-degree square camera into a render texture, then reads each view back
 * and writes it as a PNG named FileName plus a face suffix. Start builds the camera, render
 * texture and read-back texture once; Update steps captureDir from 1 to 6, then clears it and
 * CaptureNow.
 */
using UnityEngine;
using System.IO;



public class CubeCamCapture : MonoBehaviour
{
	[Space (5)]
	public bool CaptureNow;
	public LayerMask CullingMask;
	public FilterMode TexFilter;
	public float NearClipPlane = 4;
	public float FarClipPlane = 40000;
	[Space (5)]
	public string FileName = "Cube";
	public int Dim = 512; // rec = 16+


	Camera cubeCam;
	RenderTexture cubeFaceTex;
	Texture2D saveTex;
	int captureDir;


	void Start ()
	{
		var go = new GameObject ("CubeCam", typeof(Camera));
		go.hideFlags = HideFlags.HideAndDontSave;

		var cubeCam = go.GetComponent< Camera> ();
		cubeCam.enabled = false;
		cubeCam.orthographic = false;
		cubeCam.clearFlags = CameraClearFlags.Depth;
		cubeCam.cullingMask = CullingMask.value;
		cubeCam.nearClipPlane = NearClipPlane;
		cubeCam.farClipPlane = FarClipPlane;
		// A 90-degree field of view with aspect 1 makes the six faces tile the full view around
		// the point.
		cubeCam.fieldOfView = 90;
		cubeCam.aspect = 1;
		this.cubeCam = cubeCam;

		var tex = new RenderTexture (Dim, Dim, 24);
		tex.name = "CubeFaceTex";
		tex.hideFlags = HideFlags.DontSave;
		tex.isPowerOfTwo = true;
		tex.antiAliasing = 1;
		tex.anisoLevel = 0;
		tex.generateMips = false;
		tex.filterMode = TexFilter;
		tex.wrapMode = TextureWrapMode.Clamp;
		cubeFaceTex = tex;
		cubeCam.targetTexture = tex;
		saveTex = new Texture2D (Dim, Dim, TextureFormat.RGB24, false);
	}


	void Update ()
	{
		if (CaptureNow == false) {
			return; }

		string faceName;
		Vector3 viewDir, camOrientation;
		// Pre-increment: the first frame yields 1 (+Z); the sixth reaches default (-Y), which ends
		// the run.
		switch (++captureDir) {
		case 1:
			viewDir = Vector3.forward;
			camOrientation = Vector3.up;
			faceName = "_pZ";
			break;
		case 2:
			viewDir = Vector3.right;
			camOrientation = Vector3.up;
			faceName = "_pX";
			break;
		case 3:
			viewDir = Vector3.back;
			camOrientation = Vector3.up;
			faceName = "_nZ";
			break;
		case 4:
			viewDir = Vector3.left;
			camOrientation = Vector3.up;
			faceName = "_nX";
			break;
		case 5:
			viewDir = Vector3.up;
			// The up and down views need a non-vertical up vector, because LookRotation cannot use
			// one parallel to the view direction.
			camOrientation = Vector3.back;
			faceName = "_pY";
			break;
		default:
			viewDir = Vector3.down;
			camOrientation = Vector3.forward;
			faceName = "_nY";
			CaptureNow = false;
			captureDir = 0;
			break;
		}

		// Position is re-read each frame, so faces come from different points if the main camera
		// moves mid-run.
		cubeCam.transform.position = Camera.main.transform.position;
		cubeCam.transform.rotation = Quaternion.LookRotation (viewDir, camOrientation);
		cubeCam.Render ();
		// ReadPixels copies from RenderTexture.active, so the face texture is made active first
		// and released afterwards.
		RenderTexture.active = cubeFaceTex;
		saveTex.ReadPixels (new Rect (0, 0, Dim, Dim), 0, 0, false);
		RenderTexture.active = null;
		var imgPNG = saveTex.EncodeToPNG ();
		File.WriteAllBytes (FileName + faceName + ".png", imgPNG);
	}
}
