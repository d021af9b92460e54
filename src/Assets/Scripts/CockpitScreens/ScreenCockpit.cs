using UnityEngine;
using System.Text;

public class ScreenCockpit : MonoBehaviour
{
	protected PhysSystem physSystem;
	protected int initialized;
	protected static StringBuilder sb;
	
	virtual public void ExplicitInit(PhysSystem physSystem)
	{
		this.physSystem = physSystem;
		if(sb == null)
			sb = new StringBuilder(256);
		if(initialized == 0)
		{
			// Set flag that class was initialized from external caller.
			initialized = 1;
		}
		else if(initialized == -1)
		{
			// OnEnable called during the Awake.
			initialized = 2;
		}
	}
	
	virtual protected void ExecuteOnEnable()
	{}
	
	// OnEnable can potentially be invoked before Awake. Postpone its execution until after the init.
	void OnEnable()
	{
		if(initialized == 1)
		{
			ExecuteOnEnable();
		}
		else if(initialized == 0)
		{
			// The explicit initialization was not executed until now.
			// Postpone the OnEnable till the Awake is invoked.
			// Use of a special trigger value helps to differentiate
			// between Awake being finished and called execution.
			initialized = -1;
		}
	}
	
	void PostponedEnableAfterInit()
	{
		if(initialized == 2)
		{
			initialized = 1;
			ExecuteOnEnable();
		}
	}
	
	virtual protected void ExecuteOnDisable()
	{}
	
	void OnDisable()
	{
		if(initialized == 1)
		{
			ExecuteOnDisable();
		}
		else if(initialized == -1)
		{
			initialized = 0;
		}
	}

	public static ScreenCockpit CreateScreen(string screenPrefabName, Transform pivot, PhysSystem physSystem)
	{
		if(physSystem != null)
		{
			Object screenPrefab = Resources.Load(screenPrefabName);
			GameObject screen = (GameObject) Instantiate(screenPrefab);
			Transform screenTransform = screen.transform;
			screenTransform.parent = pivot;
			screenTransform.localPosition = Vector3.zero;
			screenTransform.localRotation = Quaternion.identity;
			screenTransform.localScale = Vector3.one;

			ScreenCockpit newScreen = screen.GetComponent<ScreenCockpit>();
			newScreen.ExplicitInit(physSystem);
			// Run OnEnable for the screen (as it can be executed before Awake, here user re-enables it again).
			newScreen.PostponedEnableAfterInit();
			
			return(newScreen);
		}
		return(null);
	}
}
