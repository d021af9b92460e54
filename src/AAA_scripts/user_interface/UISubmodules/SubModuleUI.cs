using UnityEngine;

public abstract class SubModuleUI : MonoBehaviour
{
	/*
	Assumptions:
	- Submodules are available to ModuleIndicators.
	- Respective submodule can be added to gameplay and programmed in editor (or created programmingly) based on desired availability in various control scenarios.
	- Think of these submodules as sort of external plugins, designed according to the behavior exposed by implementations of ModuleGameUI.
	*/

	/// <summary>
	/// Substitute the constructor for submodules. Called from module that wants to use this submodule.
	/// </summary>
	/// <param name='module'>Requesting module.</param>
	/// <param name='enable'>True - link and configure submodule; false - just release links if needed.</param>
	public abstract void SubLinkTo(ModuleGameUI module, bool enable = true);


	/// <summary>
	/// Updates the UI (overridable).
	/// </summary>
	public virtual void UpdateUI() {}
}
