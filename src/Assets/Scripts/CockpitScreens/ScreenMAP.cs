using UnityEngine;

public class ScreenMAP : ScreenCockpit
{
	public MapDisplay Map;
	
	override protected void ExecuteOnEnable()
	{
		// Ask the Map document to get current scene Map links etc.
		Map.ActivateDeactivate(true);
	}
	
	override protected void ExecuteOnDisable()
	{
		// We dont need map anymore.
		Map.ActivateDeactivate(false);
	}	
}
