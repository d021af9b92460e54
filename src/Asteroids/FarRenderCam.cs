/*
 * Renders distant layers with a hidden second camera into a 256x256 texture shown on this object's
 * plane, placed just inside the main camera's far clip. It switches on when the main camera's far
 * clip falls below EnableWhenBelowDist, stepping status through three calls, and switches off when
 * the clip rises again. Start builds the camera and texture, OnMainCamPosCalculated keeps the
 * plane placed and sized, and OnRenderObject renders the far camera once status is non-zero.
 */
using UnityEngine;

public class FarRenderCam : MonoBehaviour
{
	public LayerMask CullingMask;
	public CameraClearFlags ClearFlag = CameraClearFlags.Skybox;
	public FilterMode TexFilterMode = FilterMode.Bilinear;
	public float ThisCamClipPlaneNear = 10.0f;
	public float ThisCamClipPlaneFar = 50000.0f;
	public float EnableWhenBelowDist = 30000.0f;
	[Space(5.0f)]
	public GameObject[] FarObjectsToEnable;

	private Camera mainCamera;
	private Camera farCamera;
	private RenderTexture farRenderTex;
	private Renderer destPlane;
	private int status;


	private void Start()
	{
		mainCamera = GetComponentInParent<Camera>();
		destPlane = GetComponent<Renderer>();
		GameObject farGo = new GameObject("FarCamera", new System.Type[] { typeof(Camera) })
        {
            hideFlags = HideFlags.HideAndDontSave
        };
        Camera farCam = farGo.GetComponent<Camera>();
		// Disabled so it renders only through the explicit Render call in OnRenderObject.
		farCam.enabled = false;
		farCam.orthographic = false;
		farCam.clearFlags = ClearFlag;
		farCam.cullingMask = CullingMask.value;
		farCam.nearClipPlane = ThisCamClipPlaneNear;
		farCam.farClipPlane = ThisCamClipPlaneFar;
		farCam.fieldOfView = mainCamera.fieldOfView;
		farCam.aspect = mainCamera.aspect;
		RenderTexture farRendTexture = new RenderTexture(256, 256, 16)
        {
            name = "FarCameraTex",
            hideFlags = HideFlags.DontSave,
            isPowerOfTwo = true,
            antiAliasing = 1,
            anisoLevel = 0,
            generateMips = false,
            filterMode = TexFilterMode,
            wrapMode = TextureWrapMode.Clamp
        };
        farCam.targetTexture = farRendTexture;
		farCamera = farCam;
		farRenderTex = farRendTexture;
		destPlane.sharedMaterial.mainTexture = farRendTexture;
		status = 0;
		destPlane.enabled = false;
	}

	private void OnDestroy()
	{
		if (farCamera != null)
		{
			// Objects with these hide flags are not cleaned up with the scene, so they are
			// destroyed here.
			DestroyImmediate(farCamera.gameObject);
			farCamera = null;
		}
		if (farRenderTex != null)
		{
			DestroyImmediate(farRenderTex);
			farRenderTex = null;
		}
	}

	private void OnRenderObject()
	{
		// The shared flag skips nested calls raised while a texture render is running, including
		// this far camera's own.
		if (status == 0 || Useful.IsRenderingInTexture)
		{
			return;
		}
		Useful.IsRenderingInTexture = true;
		farCamera.transform.position = mainCamera.transform.position;
		farCamera.transform.rotation = mainCamera.transform.rotation;
		farCamera.Render();
		Useful.IsRenderingInTexture = false;
	}

	private void OnMainCamPosCalculated(Camera mainCam)
	{
		float clipPlaneFar = mainCam.farClipPlane;
		if (clipPlaneFar < EnableWhenBelowDist)
		{
			// Three calls: the first adjusts the dome to the far clip, the second shows the plane
			// and far objects, the third adjusts the dome with 0; status then stays at 3.
			if (status < 3)
			{
				if (status == 0)
				{
					Useful.UseTimeWeatherMng.InstantDomeModification(clipPlaneFar);
				}
				else if (status == 1)
				{
					destPlane.enabled = true;
					foreach (GameObject go in FarObjectsToEnable)
                    {
						go.SetActive(true);
                    }
				}
				else
				{
					Useful.UseTimeWeatherMng.InstantDomeModification(0.0f);
				}
				status++;
			}
			bool bUpdate;
			float fovMainCam = mainCam.fieldOfView;
			if (farCamera.fieldOfView != fovMainCam)
			{
				farCamera.fieldOfView = fovMainCam;
				bUpdate = true;
			}
			else
			{
				bUpdate = false;
			}
			// Example: far clip 5000 puts the plane at 4900; with FOV 60, height = 2 × 4900 × tan
			// 30° ≈ 5658, and with aspect 16:9 the width is about 10059, filling the view.
			clipPlaneFar -= 100.0f;
			Transform tr = destPlane.transform;
			if (tr.localPosition.z != clipPlaneFar || bUpdate)
			{
				Useful.ChangeTransformLocalPos(tr, Useful.ElemName.Z, clipPlaneFar);
				float height = 2.0f * clipPlaneFar * Mathf.Tan(fovMainCam * Mathf.Deg2Rad * 0.5f);
				float scaleZ = mainCam.aspect * height;
				Useful.ChangeTransformLocalScale(tr, Useful.ElemName.XY, scaleZ, height);
			}
		}
		else if (status != 0)
		{
			status = 0;
			destPlane.enabled = false;
			foreach (GameObject go in FarObjectsToEnable)
            {
				go.SetActive(false);
            }
        }
	}
}
