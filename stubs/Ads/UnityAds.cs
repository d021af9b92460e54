// Stand-in for the Unity Ads SDK: every zone is ready and every ad is watched to the end, unless Advertisement.FailRequests.
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public partial class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public partial class MetaData
	{
		readonly string category;
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public MetaData(string category) { this.category = category; }

		public void Set(string key, object value) { values[key] = value; }
	}

	public static partial class Advertisement
	{
		// Set to make no zone ready and every show fail ("no fill").
		public static bool FailRequests;

		public static bool isSupported { get { return true; } }
		public static bool isInitialized { get; private set; }

		public static void Initialize(string gameId) { isInitialized = true; }

		public static bool IsReady(string placementId) { return isInitialized && !FailRequests; }

		public static void SetMetaData(MetaData metaData) { }

		// The callback fires synchronously.
		public static void Show(string placementId, ShowOptions options)
		{
			ShowResult result = IsReady(placementId) ? ShowResult.Finished : ShowResult.Failed;
			if (options != null && options.resultCallback != null) options.resultCallback(result);
		}
	}
}
