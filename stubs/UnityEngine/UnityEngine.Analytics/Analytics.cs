// Stand-in for Unity's Analytics (UnityEngine.Analytics): the analytics service is not rebuilt, so events are only logged and nothing is sent.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName)
        {
            Debug.Log("Analytics event " + customEventName + " (not sent)");
            return AnalyticsResult.AnalyticsDisabled;
        }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            string data = eventData == null ? "" : string.Join(", ", eventData.Select(p => p.Key + "=" + p.Value));
            Debug.Log("Analytics event " + customEventName + " {" + data + "} (not sent)");
            return AnalyticsResult.AnalyticsDisabled;
        }
    }
}
