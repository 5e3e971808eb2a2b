// Stand-in for Unity Analytics (UnityEngine.Analytics), written from what src/ calls: events are only logged.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok
    }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Debug.Log("analytics " + customEventName + " {" + string.Join(", ", eventData.Select(p => p.Key + ": " + p.Value)) + "}");
            return AnalyticsResult.Ok;
        }
    }

    public static class DataPrivacy
    {
        // There is no analytics service to ask: the failure callback gets the reason.
        public static void FetchPrivacyUrl(Action<string> success, Action<string> failure)
        {
            failure?.Invoke("no analytics service in this build");
        }
    }
}
