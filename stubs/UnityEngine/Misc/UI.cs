// Stand-in for the UnityEngine.UI namespace: src imports it (Controllable.cs, Cockpit.cs) but uses none of its types.
namespace UnityEngine.UI
{
	internal static class NamespaceAnchor { }
}
