// Stand-ins for the analytics and attribution services (Mixpanel, Unity Analytics, MAT) and the
// ad network: each call is recorded in ServiceLog and printed as one line.
using System;
using System.Collections.Generic;
using System.Linq;

public static class ServiceLog
{
	public static List<string> lines = new List<string>();

	internal static void Record(string line)
	{
		lines.Add(line);
		Console.WriteLine(line);
	}

	internal static string Format(IEnumerable<KeyValuePair<string, object>> props)
	{
		if (props == null)
			return "{}";
		return "{" + string.Join(", ", props.Select(p => p.Key + ": " + p.Value)) + "}";
	}
}

public static class Mixpanel
{
	public static string Token;
	public static string DistinctID;
	public static Dictionary<string, object> SuperProperties = new Dictionary<string, object>();

	public static void SendEvent(string name, Dictionary<string, object> props)
	{
		ServiceLog.Record("mixpanel: " + name + " " + ServiceLog.Format(props));
	}

	public static void SendUser(Dictionary<string, object> props)
	{
		ServiceLog.Record("mixpanel user: " + ServiceLog.Format(props));
	}
}

public static class MATBinding
{
	public static void Init(string advertiserId, string conversionKey)
	{
		ServiceLog.Record("mat: init " + advertiserId + " " + conversionKey);
	}

	public static void SetUserId(string id)
	{
		ServiceLog.Record("mat: user " + id);
	}

	public static void MeasureSession()
	{
		ServiceLog.Record("mat: measure session");
	}
}

namespace UnityEngine.Cloud.Analytics
{
	public static class UnityAnalytics
	{
		public static void SetUserId(string id)
		{
			ServiceLog.Record("unity analytics: user " + id);
		}

		public static void CustomEvent(string name, IDictionary<string, object> props)
		{
			ServiceLog.Record("unity analytics: " + name + " " + ServiceLog.Format(props));
		}
	}
}

namespace UnityEngine.Advertisements
{
	// An ad network that always has an ad ready.
	public static class Advertisement
	{
		public static bool isReady(string zoneId)
		{
			return true;
		}
	}
}
