// Stand-in for the UnityEngine.Analytics namespace (src only imports it); analytics records nothing.
namespace UnityEngine.Analytics
{
	public static partial class Analytics
	{
	}
}
