using UnityEngine;

// The missions menus' parts: a level button's lock, holding its unlock cost, hidden with it once unlocked.
public static partial class Scene
{
	static GameObject Lock(Transform button, out UILabel cost, out UISprite wings)
	{
		GameObject lockGo = Obj("Lock", button);
		cost = Label("CostUnlock", lockGo.transform);
		wings = Add<UISprite>("WingsUnlock", lockGo.transform);
		return lockGo;
	}
}
