// Stand-in for UnityEngine.Camera: keeps its settings, projects points with real perspective math; Render() draws nothing.
namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	public partial class Camera : Behaviour
	{
		public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, orthographicSize = 5f;
		public bool orthographic;
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public RenderTexture targetTexture;
		float fixedAspect;

		public static Camera main
		{
			get
			{
				foreach (var c in FindAll<Camera>())
					if (c.enabled && c.CompareTag("MainCamera")) return c;
				return null;
			}
		}

		public float aspect
		{
			get
			{
				if (fixedAspect > 0f) return fixedAspect;
				return targetTexture != null ? (float)targetTexture.width / targetTexture.height : (float)Screen.width / Screen.height;
			}
			set { fixedAspect = value; }
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float hy = orthographic ? orthographicSize : p.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector3(0.5f + 0.5f * p.x / (hy * aspect), 0.5f + 0.5f * p.y / hy, p.z);
		}

		/// <summary>
		/// Draws nothing, unlike Unity, which renders into targetTexture or the screen.
		/// </summary>
		public void Render() { }
	}
}
