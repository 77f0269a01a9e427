// Stand-in for the GameAnalytics SDK (the service is not here): keeps what it is sent in Sent, in order,
// and logs each with Debug.Log.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace GameAnalyticsSDK
{
	public static class GameAnalytics
	{
		// One build per platform set up; only Android is.
		public class Settings
		{
			public string[] Build = new string[1];
		}

		private static readonly List<string> sent = new List<string>();

		public static readonly Settings SettingsGA = new Settings();

		// The stand-in's own record of every event sent, e.g. "Design: Race:Won = 2".
		public static IReadOnlyList<string> Sent
		{
			get { return sent; }
		}

		/// <summary>
		/// Any event name is recorded here as given; the SDK checks an event's name and parameters
		/// and drops an event it finds invalid.
		/// </summary>
		public static void NewDesignEvent(string eventName)
		{
			Send("Design: " + eventName);
		}

		/// <summary>
		/// The receipt and signature are left out of the record here; the SDK sends them on for
		/// receipt validation.
		/// </summary>
		public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature)
		{
			Send("Business: " + currency + " " + amount + ", " + itemType + ", " + itemId + ", " + cartType);
		}

		public static void SetFacebookId(string facebookId)
		{
			Send("FacebookId: " + facebookId);
		}

		internal static void Send(string text)
		{
			sent.Add(text);
			Debug.Log("GameAnalytics " + text);
		}

		internal static string Number(float value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}
	}

	public static class GA_Design
	{
		public static void NewEvent(string eventName)
		{
			GameAnalytics.Send("Design: " + eventName);
		}

		public static void NewEvent(string eventName, float eventValue)
		{
			GameAnalytics.Send("Design: " + eventName + " = " + GameAnalytics.Number(eventValue));
		}
	}

	public static class GA_Resource
	{
		public enum GAResourceFlowType
		{
			GAResourceFlowTypeSource,
			GAResourceFlowTypeSink
		}

		public static void NewEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
		{
			string flow = flowType == GAResourceFlowType.GAResourceFlowTypeSource ? "Source" : "Sink";
			GameAnalytics.Send("Resource: " + flow + " " + currency + " " + GameAnalytics.Number(amount) + ", " + itemType + ", " + itemId);
		}
	}

	public static class GA_Progression
	{
		public enum GAProgressionStatus
		{
			GAProgressionStatusStart,
			GAProgressionStatusComplete,
			GAProgressionStatusFail
		}

		public static void NewEvent(GAProgressionStatus status, string progression01, string progression02, string progression03)
		{
			string text = status.ToString().Substring("GAProgressionStatus".Length);
			GameAnalytics.Send("Progression: " + text + " " + progression01 + ":" + progression02 + ":" + progression03);
		}
	}
}
