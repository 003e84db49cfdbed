// Stand-in for the Flurry analytics plug-in: an analytics service, not rebuilt. It records the
// events the game logs and sends nothing.
using System.Collections.Generic;

public static class FlurryAndroid
{
	/// <summary>Every call, in order: "start", "log" or "end", the event name and its parameters.</summary>
	public static readonly List<(string call, string name, Dictionary<string, string> parameters)> events = new List<(string, string, Dictionary<string, string>)>();

	public static void onStartSession(string apiKey, bool initializeInAppPurchaseAnalytics, bool useHttps, bool enableTestAds)
	{
		events.Add(("start", apiKey, null));
	}

	public static void logEvent(string eventName, bool isTimed) { events.Add(("log", eventName, null)); }
	public static void logEvent(string eventName, Dictionary<string, string> parameters, bool isTimed) { events.Add(("log", eventName, parameters)); }
	public static void endTimedEvent(string eventName) { events.Add(("end", eventName, null)); }
}
