// Stand-in for GoogleAnalyticsV3, an analytics service: LogEvent prints the event instead of sending it.
using UnityEngine;

public class GoogleAnalyticsV3 : MonoBehaviour
{
    public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value) =>
        Debug.Log($"Analytics: {eventCategory} {eventAction} {eventLabel} {value}");
}
